using Microsoft.AspNetCore.Components;

namespace CustomerPortal.Client.Components.Dialog.Issue;

/// <summary>
/// Placeholder for the issue detail dialog, shown while an issue loads. Its fixed 950px by 1014px
/// box keeps the dialog from resizing when the real content replaces it, so keep those numbers in
/// step with the loaded layout.
/// </summary>
public class IssueSkeleton : ComponentBase
{
    /// <summary>
    /// Sequence numbers must stay constant and unique per call site, because Blazor diffs render
    /// trees by them; renumbering or reusing one makes the renderer rebuild or mismatch frames
    /// instead of updating them.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "height: 950px; width: 1014px;");
        // Every OpenElement and OpenComponent needs a matching Close in nesting order; an
        // unbalanced builder throws when the render tree is built.
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "d-flex gap-10 flex-column");
        // Header row: the title bar sits at the left and the round avatar at the far right, pushed
        // apart by justify-space-between.
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "d-flex justify-space-between");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(6);
        __builder.AddAttribute(7, "Width", "40%");
        __builder.CloseComponent();
        // Whitespace markup frames keep the rendered spacing the same as the source markup and
        // take their own sequence numbers.
        __builder.AddMarkupContent(8, "\n            ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(9);
        // Circle skeleton has equal 40px height and width so it stays round; a mismatch would draw
        // an ellipse.
        __builder.AddAttribute(10, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Circle));
        __builder.AddAttribute(11, "Animation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Animation>(MudBlazor.Animation.Wave));
        __builder.AddAttribute(12, "Height", "40px");
        __builder.AddAttribute(13, "Width", "40px");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\n        ");
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "d-flex");
        // flex: 1 lets the main column take all width left over after the 350px side column, so
        // its 95% widths are relative to that remainder.
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "d-flex flex-column gap-4");
        __builder.AddAttribute(19, "style", "flex: 1");
        // Main content blocks alternate 80px, 200px, 100px, 200px and 100px, about 680px of bars
        // plus four 16px gaps from gap-4.
        __builder.OpenComponent<MudBlazor.MudSkeleton>(20);
        __builder.AddAttribute(21, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Rectangle));
        __builder.AddAttribute(22, "Width", "95%");
        __builder.AddAttribute(23, "Height", "80px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(24, "\n                ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(25);
        __builder.AddAttribute(26, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Rectangle));
        __builder.AddAttribute(27, "Width", "95%");
        __builder.AddAttribute(28, "Height", "200px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(29, "\n                ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(30);
        __builder.AddAttribute(31, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Rectangle));
        __builder.AddAttribute(32, "Width", "95%");
        __builder.AddAttribute(33, "Height", "100px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(34, "\n                ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(35);
        __builder.AddAttribute(36, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Rectangle));
        __builder.AddAttribute(37, "Width", "95%");
        __builder.AddAttribute(38, "Height", "200px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(39, "\n                ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(40);
        __builder.AddAttribute(41, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Rectangle));
        __builder.AddAttribute(42, "Width", "95%");
        __builder.AddAttribute(43, "Height", "100px");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\n            ");
        // Side column of field placeholders, grouped 3, 2 and 2 with gap-10 between groups; each
        // bar is a fixed 350px wide.
        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "d-flex flex-column gap-10");
        __builder.OpenElement(47, "div");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(48);
        __builder.AddAttribute(49, "Width", "350px");
        __builder.AddAttribute(50, "Height", "50px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(51, "\n                    ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(52);
        __builder.AddAttribute(53, "Width", "350px");
        __builder.AddAttribute(54, "Height", "50px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(55, "\n                    ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(56);
        __builder.AddAttribute(57, "Width", "350px");
        __builder.AddAttribute(58, "Height", "50px");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(59, "\n\n                ");
        __builder.OpenElement(60, "div");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(61);
        __builder.AddAttribute(62, "Width", "350px");
        __builder.AddAttribute(63, "Height", "50px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(64, "\n                    ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(65);
        __builder.AddAttribute(66, "Width", "350px");
        __builder.AddAttribute(67, "Height", "50px");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(68, "\n                ");
        __builder.OpenElement(69, "div");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(70);
        __builder.AddAttribute(71, "Width", "350px");
        __builder.AddAttribute(72, "Height", "50px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(73, "\n                    ");
        __builder.OpenComponent<MudBlazor.MudSkeleton>(74);
        __builder.AddAttribute(75, "Width", "350px");
        __builder.AddAttribute(76, "Height", "50px");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
