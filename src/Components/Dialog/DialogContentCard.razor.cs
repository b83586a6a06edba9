/*
 * Wraps optional header and body fragments in a MudPaper. The paper, the header div and the body
 * div each take their own class and style from the Wrapper, Header and Body values of the Class
 * and Style parameters.
 */
using CustomerPortal.Client.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static CustomerPortal.Client.Extensions.HtmlElementProperties;

namespace CustomerPortal.Client.Components.Dialog;

public class DialogContentCard : ComponentBase
{
    [Parameter] public RenderFragment CardHeader { get; set; }
    [Parameter] public RenderFragment CardBody { get; set; }

    [Parameter] public CssClass Class { get; set; }
    [Parameter] public Style Style { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudPaper>(0);
        builder.AddAttribute(1, "Class", Class.Wrapper);
        builder.AddAttribute(2, "Style", Style.Wrapper);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            // Each section renders only when its fragment is set, so a card with neither fragment
            // is an empty paper; the header always comes before the body.
            if (CardHeader != null)
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", Class.Header);
                content.AddAttribute(6, "style", Style.Header);
                content.AddContent(7, CardHeader);
                content.CloseElement();
            }

            if (CardBody != null)
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", Class.Body);
                content.AddAttribute(10, "style", Style.Body);
                content.AddContent(11, CardBody);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
