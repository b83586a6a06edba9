/*
 * Renders a MudTextField<T> from code under an optional heading, forwarding the caller's
 * parameters and adding the customTextField class, a dense margin and two event hooks. Edits come
 * back through OnValueChanged, which stores the value and then calls the parent's ValueChanged, so
 * Value and ValueChanged bind as they would on the inner field. A click on the adornment icon
 * raises OnClearButtonClick, and releasing Enter raises KeyEvent. Ref is null until the first
 * render has captured the inner field.
 */
using System.Linq.Expressions;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;

namespace CustomerPortal.Client.Components.Custom;

/// <summary>
/// Wrapper that forwards its parameters to a MudTextField with the portal's CSS class and an
/// optional title above it. Ref is the inner field once rendered, so callers can read its errors.
/// </summary>
public class CustomTextField<T> : ComponentWithTranslations
{
    /// <summary>
    /// Set by the reference capture while rendering, so it is null during initialization and usable
    /// from the first after-render on. The private setter keeps callers from replacing it.
    /// </summary>
    public MudTextField<T>? Ref { get; private set; }
    [Parameter] public T Value { get; set; } = default!;
    [Parameter] public EventCallback<T> ValueChanged { get; set; }
    [Parameter] public Expression<Func<T>>? For { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? TitleClass { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public Adornment Adornment { get; set; } = Adornment.None;
    [Parameter] public string? AdornmentIcon { get; set; }
    [Parameter] public bool OnlyValidateIfDirty { get; set; }
    [Parameter] public bool AutoFocus { get; set; }
    /// <summary>
    /// Passed straight to MudTextField, which accepts a validation function or a validation
    /// attribute here.
    /// </summary>
    [Parameter] public object? Validation { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public string RequiredError { get; set; } = "Required";
    [Parameter] public bool Immediate { get; set; }
    [Parameter] public bool Error { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool FullWidth { get; set; }
    [Parameter] public InputType InputType { get; set; } = InputType.Text;
    /// <summary>
    /// The cap is 524288 characters unless the caller sets one. With Lines above 1, MudTextField
    /// renders a multi-line text area.
    /// </summary>
    [Parameter] public int MaxLength { get; set; } = 524288;
    [Parameter] public int Lines { get; set; } = 1;
    [Parameter] public Variant Variant { get; set; } = Variant.Outlined;
    /// <summary>
    /// Raised by a click on the adornment, such as the clear icon of a search field.
    /// </summary>
    [Parameter] public EventCallback OnClearButtonClick { get; set; }
    /// <summary>
    /// Raised when Enter is released in the field.
    /// </summary>
    [Parameter] public EventCallback KeyEvent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenComponent<MudText>(1);
            // TitleClass is appended to the mb-2 spacing class, so callers add to the heading's
            // style rather than replace it.
            builder.AddAttribute(2, "Class", new CssBuilder("mb-2").AddClass(TitleClass).Build());
            builder.AddAttribute(3, "Typo", Typo.h5);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, Title)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTextField<T>>(6);
        builder.AddAttribute(7, "Value", Value);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<T>(this, OnValueChanged));
        if (For != null)
        {
            builder.AddAttribute(9, "For", For);
        }
        builder.AddAttribute(10, "Placeholder", Placeholder);
        builder.AddAttribute(11, "Class", new CssBuilder("customTextField").AddClass(Class).Build());
        builder.AddAttribute(12, "Adornment", Adornment);
        builder.AddAttribute(13, "AdornmentIcon", AdornmentIcon);
        // The parameterless OnClearButtonClick is wrapped as a mouse-event callback. It fires for
        // whatever icon the adornment shows, not only a clear icon.
        builder.AddAttribute(14, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearButtonClick));
        builder.AddAttribute(15, "OnlyValidateIfDirty", OnlyValidateIfDirty);
        builder.AddAttribute(16, "AutoFocus", AutoFocus);
        builder.AddAttribute(17, "Validation", Validation);
        builder.AddAttribute(18, "Required", Required);
        builder.AddAttribute(19, "RequiredError", RequiredError);
        builder.AddAttribute(20, "Immediate", Immediate);
        builder.AddAttribute(21, "Error", Error);
        builder.AddAttribute(22, "Disabled", Disabled);
        builder.AddAttribute(23, "FullWidth", FullWidth);
        builder.AddAttribute(24, "InputType", InputType);
        builder.AddAttribute(25, "MaxLength", MaxLength);
        builder.AddAttribute(26, "Lines", Lines);
        builder.AddAttribute(27, "Variant", Variant);
        // Margin is always Dense here, whereas CustomSelect lets the caller set it.
        builder.AddAttribute(28, "Margin", Margin.Dense);
        // Every key release reaches OnKeyUp, which reacts only to Enter.
        builder.AddAttribute(29, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
        // Runs on each render, so Ref follows the inner field the field currently shows.
        builder.AddComponentReferenceCapture(30, reference => Ref = (MudTextField<T>)reference);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private Task OnValueChanged(T value)
    {
        Value = value;
        return ValueChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Compares the DOM key name exactly; both the main Enter key and the keypad Enter report
    /// "Enter", so either one raises KeyEvent.
    /// </summary>
    private Task OnKeyUp(KeyboardEventArgs args) => args.Key == "Enter" ? KeyEvent.InvokeAsync() : Task.CompletedTask;
}
