/*
 * Renders a MudSelect<T> from code under an optional h5 heading, forwarding the caller's
 * parameters and adding fixed portal classes for the field and its dropdown. A choice made in the
 * select is written to Value before the parent's ValueChanged runs, so the wrapper shows the new
 * choice even if the parent does not re-render. The options are the MudSelectItem children the
 * caller passes as ChildContent.
 */
using System.Linq.Expressions;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MudBlazor.Utilities;

namespace CustomerPortal.Client.Components.Custom;

/// <summary>
/// Wrapper that forwards its parameters to a MudSelect with the portal's CSS class and an optional
/// title; the options come as MudSelectItem children.
/// </summary>
public class CustomSelect<T> : ComponentWithTranslations
{
    /// <summary>
    /// Forms a two-way binding pair with ValueChanged; default! hides the null warning for a
    /// reference T until the parent supplies a value.
    /// </summary>
    [Parameter] public T Value { get; set; } = default!;
    [Parameter] public EventCallback<T> ValueChanged { get; set; }
    [Parameter] public Expression<Func<T>>? For { get; set; }
    [Parameter] public Func<T, string>? ToStringFunc { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool Clearable { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool Required { get; set; }
    /// <summary>
    /// Passed to MudSelect as given, without a translation lookup.
    /// </summary>
    [Parameter] public string RequiredError { get; set; } = "Required";
    [Parameter] public string? ErrorText { get; set; }
    [Parameter] public Origin AnchorOrigin { get; set; } = Origin.BottomCenter;
    [Parameter] public Margin Margin { get; set; } = Margin.Dense;
    [Parameter] public Variant Variant { get; set; } = Variant.Outlined;
    [Parameter] public bool Dense { get; set; } = true;
    [Parameter] public string? Style { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null or whitespace Title renders no heading. The sequence numbers stay the same either
        // way, which Blazor's render diffing depends on.
        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenComponent<MudText>(1);
            builder.AddAttribute(2, "Class", "mb-2");
            builder.AddAttribute(3, "Typo", Typo.h5);
            // The title is shown as given, not looked up as a translation key.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, Title)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudSelect<T>>(6);
        builder.AddAttribute(7, "Value", Value);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<T>(this, OnValueChanged));
        // For is added only when set, so MudSelect keeps its own default rather than receiving
        // null; with For set, validation messages come from the bound model field.
        if (For != null)
        {
            builder.AddAttribute(9, "For", For);
        }
        builder.AddAttribute(10, "ToStringFunc", ToStringFunc);
        builder.AddAttribute(11, "Placeholder", Placeholder);
        builder.AddAttribute(12, "Clearable", Clearable);
        builder.AddAttribute(13, "Disabled", Disabled);
        builder.AddAttribute(14, "Required", Required);
        builder.AddAttribute(15, "RequiredError", RequiredError);
        builder.AddAttribute(16, "ErrorText", ErrorText);
        builder.AddAttribute(17, "AnchorOrigin", AnchorOrigin);
        builder.AddAttribute(18, "Margin", Margin);
        builder.AddAttribute(19, "Variant", Variant);
        builder.AddAttribute(20, "Dense", Dense);
        builder.AddAttribute(21, "Style", Style);
        builder.AddAttribute(22, "Class", "customSelect");
        // Styles the dropdown list, which MudBlazor renders in a popover outside this div, so the
        // customSelect class cannot reach it.
        builder.AddAttribute(23, "PopoverClass", "CustomPopOver");
        builder.AddAttribute(24, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Storing the value before notifying the parent keeps the next render consistent even when the
    /// parent ignores the event.
    /// </summary>
    private Task OnValueChanged(T value)
    {
        Value = value;
        return ValueChanged.InvokeAsync(value);
    }
}
