/*
 * Renders a MudButton from code, passes each parameter through, and puts the customButton class
 * before any class the caller adds. The label is ChildComponent when given; otherwise Text goes
 * through the Translation lookup inherited from ComponentWithTranslations.
 */
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MudBlazor.Utilities;

namespace CustomerPortal.Client.Components.Custom;

/// <summary>
/// A MudButton with the portal's CSS class. It shows ChildComponent when given, else Text looked
/// up as a translation key (a text that is no key shows as it is).
/// </summary>
public class CustomButton : ComponentWithTranslations
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public RenderFragment? ChildComponent { get; set; }
    [Parameter] public string? StartIcon { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }
    [Parameter] public Variant Variant { get; set; } = Variant.Filled;
    [Parameter] public Color Color { get; set; } = Color.Primary;
    [Parameter] public bool FullWidth { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "id", Id);
        // Wraps the parameterless OnClick in the mouse-event callback that MudButton expects, with
        // this component as the receiver of the event.
        builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        builder.AddAttribute(3, "Variant", Variant);
        builder.AddAttribute(4, "Color", Color);
        builder.AddAttribute(5, "FullWidth", FullWidth);
        builder.AddAttribute(6, "Disabled", Disabled);
        builder.AddAttribute(7, "StartIcon", StartIcon);
        // The caller's Class is appended after "customButton" rather than replacing it.
        builder.AddAttribute(8, "Class", new CssBuilder("customButton").AddClass(Class).Build());
        builder.AddAttribute(9, "Style", Style);
        // A null Text is looked up as an empty key. Sequence number 11 lives inside the nested
        // fragment, so it cannot clash with the outer numbers.
        builder.AddAttribute(10, "ChildContent", ChildComponent ?? (text => text.AddContent(11, Translation[Text ?? ""])));
        builder.CloseComponent();
    }
}
