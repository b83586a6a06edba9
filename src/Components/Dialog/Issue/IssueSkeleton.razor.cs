/*
 * Draws a fixed-size loading placeholder built only from MudSkeleton shapes, with no parameters,
 * state or data. BuildRenderTree emits one nested tree: a header row with a bar and a
 * wave-animated circle, then a body row. The body row's left column stacks five rectangles, and
 * its right column holds three groups of 350px bars. Each Open call must be matched by a Close in
 * reverse order, or the tree nests wrongly.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace CustomerPortal.Client.Components.Dialog.Issue;

public class IssueSkeleton : ComponentBase
{
    /// <summary>
    /// Each frame carries a hard-coded sequence number that rises through the method. The renderer
    /// uses these numbers to match frames between renders, so added frames need fresh, increasing
    /// numbers rather than reused or computed ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Fixing both dimensions gives the placeholder a set area, whatever size the skeletons
        // inside take.
        builder.AddAttribute(1, "style", "height: 950px; width: 1014px;");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex gap-10 flex-column");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-space-between");
        // Attribute names such as "Width" are matched to MudSkeleton parameters by string, so a
        // misspelling still compiles and only shows up at render time.
        builder.OpenComponent<MudSkeleton>(6);
        builder.AddAttribute(7, "Width", "40%");
        builder.CloseComponent();
        // In a flex container, whitespace-only text between items creates no boxes, so these
        // whitespace nodes don't shift the layout.
        builder.AddMarkupContent(8, "\n            ");
        builder.OpenComponent<MudSkeleton>(9);
        builder.AddAttribute(10, "SkeletonType", SkeletonType.Circle);
        builder.AddAttribute(11, "Animation", Animation.Wave);
        builder.AddAttribute(12, "Height", "40px");
        builder.AddAttribute(13, "Width", "40px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n        ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "d-flex flex-column gap-4");
        // flex: 1 lets this column take the row width left after the right column's 350px bars,
        // and each rectangle then spans 95% of that share. The rectangle heights add up to
        // 80+200+100+200+100 = 680px before gaps.
        builder.AddAttribute(19, "style", "flex: 1");
        builder.OpenComponent<MudSkeleton>(20);
        builder.AddAttribute(21, "SkeletonType", SkeletonType.Rectangle);
        builder.AddAttribute(22, "Width", "95%");
        builder.AddAttribute(23, "Height", "80px");
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\n                ");
        builder.OpenComponent<MudSkeleton>(25);
        builder.AddAttribute(26, "SkeletonType", SkeletonType.Rectangle);
        builder.AddAttribute(27, "Width", "95%");
        builder.AddAttribute(28, "Height", "200px");
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\n                ");
        builder.OpenComponent<MudSkeleton>(30);
        builder.AddAttribute(31, "SkeletonType", SkeletonType.Rectangle);
        builder.AddAttribute(32, "Width", "95%");
        builder.AddAttribute(33, "Height", "100px");
        builder.CloseComponent();
        builder.AddMarkupContent(34, "\n                ");
        builder.OpenComponent<MudSkeleton>(35);
        builder.AddAttribute(36, "SkeletonType", SkeletonType.Rectangle);
        builder.AddAttribute(37, "Width", "95%");
        builder.AddAttribute(38, "Height", "200px");
        builder.CloseComponent();
        builder.AddMarkupContent(39, "\n                ");
        builder.OpenComponent<MudSkeleton>(40);
        builder.AddAttribute(41, "SkeletonType", SkeletonType.Rectangle);
        builder.AddAttribute(42, "Width", "95%");
        builder.AddAttribute(43, "Height", "100px");
        builder.CloseComponent();
        // Closes the left column, so the next div becomes the body row's second child.
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n            ");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "d-flex flex-column gap-10");
        // Three plain divs group the bars 3, 2 and 2. The gap-10 on the parent spaces the groups,
        // not the bars inside a group.
        builder.OpenElement(47, "div");
        builder.OpenComponent<MudSkeleton>(48);
        builder.AddAttribute(49, "Width", "350px");
        builder.AddAttribute(50, "Height", "50px");
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\n                    ");
        builder.OpenComponent<MudSkeleton>(52);
        builder.AddAttribute(53, "Width", "350px");
        builder.AddAttribute(54, "Height", "50px");
        builder.CloseComponent();
        builder.AddMarkupContent(55, "\n                    ");
        builder.OpenComponent<MudSkeleton>(56);
        builder.AddAttribute(57, "Width", "350px");
        builder.AddAttribute(58, "Height", "50px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n\n                ");
        builder.OpenElement(60, "div");
        builder.OpenComponent<MudSkeleton>(61);
        builder.AddAttribute(62, "Width", "350px");
        builder.AddAttribute(63, "Height", "50px");
        builder.CloseComponent();
        builder.AddMarkupContent(64, "\n                    ");
        builder.OpenComponent<MudSkeleton>(65);
        builder.AddAttribute(66, "Width", "350px");
        builder.AddAttribute(67, "Height", "50px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n                ");
        builder.OpenElement(69, "div");
        builder.OpenComponent<MudSkeleton>(70);
        builder.AddAttribute(71, "Width", "350px");
        builder.AddAttribute(72, "Height", "50px");
        builder.CloseComponent();
        builder.AddMarkupContent(73, "\n                    ");
        builder.OpenComponent<MudSkeleton>(74);
        builder.AddAttribute(75, "Width", "350px");
        builder.AddAttribute(76, "Height", "50px");
        builder.CloseComponent();
        builder.CloseElement();
        // Unwinds the right column, body row, flex column and outer box, in that order; removing
        // any one of these Close calls leaves an element unclosed.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
