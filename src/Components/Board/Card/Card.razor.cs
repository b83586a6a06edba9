/*
 * Renders one issue as a clickable MudCard by building the render tree by hand. The summary goes
 * in a title block. A footer holds the issue-type icon and key on the left and assignee and
 * reporter avatars on the right. Every value is read from the Issue parameter each time the tree
 * is built, so a new Issue shows on the next render. A click anywhere on the card raises the
 * parent's OnClick callback.
 */
using CustomerPortal.Application.Shared.Dto;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Client.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace CustomerPortal.Client.Components.Board.Card
{
    public class Card : ComponentBase
    {
        /// <summary>
        /// Raised with no argument; the card's onclick handler adapts it to the MouseEventArgs
        /// shape.
        /// </summary>
        [Parameter] public EventCallback OnClick { get; set; }

        /// <summary>
        /// Defaults to an empty IssuesDto, so the IssueType and Key reads below have an instance to
        /// work on even before the parent sets the parameter.
        /// </summary>
        [Parameter]
        public IssuesDto Issue { get; set; } = new IssuesDto();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed per call site so the diff can match frames between
            // renders; reuse or reorder them and updates may hit the wrong element.
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Class", "card");
            // The factory wraps the parameterless OnClick as an EventCallback<MouseEventArgs>,
            // with this component as receiver, so the card's click fires it.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenElement(4, "div");
                cardBuilder.AddAttribute(5, "class", "card-title");
                cardBuilder.OpenComponent<MudText>(6);
                cardBuilder.AddAttribute(7, "Typo", Typo.h6);
                cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(9, Issue.Summary);
                }));
                cardBuilder.CloseComponent();
                cardBuilder.CloseElement();
                // A literal whitespace node between the title block and the footer.
                cardBuilder.AddMarkupContent(10, "\n            ");

                cardBuilder.OpenElement(11, "div");
                cardBuilder.AddAttribute(12, "class", "card-footer");

                cardBuilder.OpenElement(13, "div");
                cardBuilder.AddAttribute(14, "class", "d-flex align-center");
                cardBuilder.OpenElement(15, "img");
                cardBuilder.AddAttribute(16, "height", "15");
                cardBuilder.AddAttribute(17, "width", "15");
                // When IssueType is null, src, alt and title get null, and Blazor leaves a
                // null-valued attribute off the element.
                cardBuilder.AddAttribute(18, "src", Issue.IssueType?.IconUrl);
                cardBuilder.AddAttribute(19, "alt", Issue.IssueType?.Name);
                cardBuilder.AddAttribute(20, "title", Issue.IssueType?.Name);
                cardBuilder.CloseElement();
                cardBuilder.AddMarkupContent(21, "\n                    ");
                cardBuilder.OpenComponent<MudText>(22);
                cardBuilder.AddAttribute(23, "Typo", Typo.h6);
                cardBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    // Key is read through the JiraDataResourceDto type, so the explicit cast must
                    // succeed for the issue's runtime type or rendering throws.
                    textBuilder.AddContent(25, ((JiraDataResourceDto)Issue).Key);
                }));
                cardBuilder.CloseComponent();
                cardBuilder.CloseElement();
                cardBuilder.AddMarkupContent(26, "\n                ");

                cardBuilder.OpenElement(27, "div");
                cardBuilder.AddAttribute(28, "class", "d-flex justify-end align-center");
                cardBuilder.OpenComponent<MudAvatarGroup>(29);
                cardBuilder.AddAttribute(30, "MaxSize", Size.Small);
                cardBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(avatarBuilder =>
                {
                    // Assignee comes first and Reporter second, each as a small shared Avatar.
                    avatarBuilder.OpenComponent<Avatar>(32);
                    avatarBuilder.AddAttribute(33, "User", Issue.Assignee);
                    avatarBuilder.AddAttribute(34, "Size", Size.Small);
                    avatarBuilder.CloseComponent();
                    avatarBuilder.AddMarkupContent(35, "\n                    ");
                    avatarBuilder.OpenComponent<Avatar>(36);
                    avatarBuilder.AddAttribute(37, "User", Issue.Reporter);
                    avatarBuilder.AddAttribute(38, "Size", Size.Small);
                    avatarBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
                // Closes the right-aligned avatar div opened with sequence 27.
                cardBuilder.CloseElement();

                // Closes the card-footer div opened with sequence 11, which wraps both the
                // icon-and-key div and the avatar div.
                cardBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
