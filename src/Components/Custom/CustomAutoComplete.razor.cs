/*
 * Wraps MudAutocomplete<T> with an optional heading, fixed CSS classes and a translated
 * empty-result message. Most parameters are handed to the inner autocomplete on every render. The
 * wrapper keeps no selection state of its own: Value and Text come from the parent, and changes go
 * back through ValueChanged and TextChanged. The search delegate is adapted to the signature the
 * inner component calls. A reference to the rendered inner autocomplete is stored in Ref.
 */
using System.Linq.Expressions;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;

namespace CustomerPortal.Client.Components.Custom;

/// <summary>
/// Inherits ComponentWithTranslations for the Translation lookup used in the default no-results
/// text.
/// </summary>
public class CustomAutoComplete<T>: ComponentWithTranslations 
{
    /// <summary>
    /// Assigned by the reference capture at the end of BuildRenderTree whenever the inner
    /// autocomplete is rendered.
    /// </summary>
    [Parameter] public MudAutocomplete<T> Ref { get; set; }
    [Parameter] public T Value { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public int MinCharacters { get; set; }
    [Parameter] public EventCallback<FocusEventArgs> OnFocusIn { get; set; }
    [Parameter] public EventCallback<FocusEventArgs> OnFocusOut { get; set; }
    /// <summary>
    /// Called with the typed text only; the cancellation token MudAutocomplete supplies is dropped
    /// by the wrapper at sequence 28.
    /// </summary>
    [Parameter] public Func<string, Task<IEnumerable<T>>> SearchFunc { get; set; }
    [Parameter] public bool DisableUnderLine { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClearButtonClick { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public EventCallback<T> ValueChanged { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public RenderFragment<T> ItemTemplate { get; set; }
    [Parameter] public RenderFragment<T> NoItemsTemplate { get; set; }
    [Parameter] public string Id { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool Immediate { get; set; }
    [Parameter] public bool ResetValueOnEmptyText { get; set; }
    [Parameter] public Expression<Func<T>> For { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool Clearable { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string ErrorText { get; set; }
    [Parameter] public int? MaxItems { get; set; }
    [Parameter] public string RequiredError { get; set; }
    [Parameter] public string Class { get; set; }
    [Parameter] public string OpenIcon { get; set; }
    /// <summary>
    /// Rebuilt on each access; for example, Class "wide" yields "customAutoComplete wide".
    /// </summary>
    private string Classes => new CssBuilder().AddClass("customAutoComplete").AddClass(Class).Build();
    [Parameter] public string ListClass { get; set; }
    /// <summary>
    /// Always carries customAutoCompleteListClass and appends ListClass, the same way Classes does.
    /// </summary>
    private string ListClasses => new CssBuilder().AddClass("customAutoCompleteListClass").AddClass(ListClass).Build();
    [Parameter] public string Style { get; set; }
    private string Styles => new StyleBuilder().AddStyle(Style).Build();
    [Parameter] public Variant Variant { get; set; } = Variant.Outlined;
    [Parameter] public Margin Margin { get; set; } = Margin.Dense;
    [Parameter] public bool Dense { get; set; } = true;
    [Parameter] public bool CoerceText { get; set; } = true;
    [Parameter] public bool CoerceValue { get; set; } = true;
    [Parameter] public Func<T, string> ToStringFunc { get; set; }
    [Parameter] public Adornment Adornment { get; set; } = Adornment.End;
    [Parameter] public string AdornmentIcon { get; set; } = Icons.Material.Filled.Search;
    [Parameter] public Origin AnchorOrigin { get; set; } = Origin.BottomCenter;
    [Parameter] public string CloseIcon { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        // The heading renders only when Title has non-whitespace text. Its sequence numbers 1 to 5
        // are skipped otherwise, and the numbers after them stay stable.
        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenComponent<MudText>(1);
            builder.AddAttribute(2, "Class", "mb-2");
            builder.AddAttribute(3, "Typo", Typo.h5);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(5, Title);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudAutocomplete<T>>(6);
        // Immediate is always true, so Value and Text change on every keystroke rather than when
        // the field loses focus.
        builder.AddAttribute(7, "Immediate", true);
        builder.AddAttribute(8, "Value", Value);
        // Changes are only forwarded, so the parent must feed the new value back into Value or the
        // selection reverts on the next render.
        builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<T>(this, ValueChanged));
        builder.AddAttribute(10, "ToStringFunc", ToStringFunc);
        builder.AddAttribute(11, "AnchorOrigin", AnchorOrigin);
        builder.AddAttribute(12, "AdornmentIcon", AdornmentIcon);
        builder.AddAttribute(13, "MaxItems", MaxItems);
        builder.AddAttribute(14, "ListClass", ListClasses);
        builder.AddAttribute(15, "id", Id);
        // OnClearButtonClick serves both here and at sequence 25, so a click on the adornment icon
        // raises the same callback as the clear button.
        builder.AddAttribute(16, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearButtonClick));
        builder.AddAttribute(17, "Class", Classes);
        builder.AddAttribute(18, "Adornment", Adornment);
        builder.AddAttribute(19, "PopoverClass", "CustomPopOver");
        builder.AddAttribute(20, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusIn));
        builder.AddAttribute(21, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
        builder.AddAttribute(22, "OpenChanged", EventCallback.Factory.Create<bool>(this, IsOpenChanged));
        builder.AddAttribute(23, "Style", Styles);
        // Inverted so the default false of DisableUnderLine keeps the underline on.
        builder.AddAttribute(24, "Underline", !DisableUnderLine);
        builder.AddAttribute(25, "OnClearButtonClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearButtonClick));
        builder.AddAttribute(26, "CoerceText", CoerceText);
        builder.AddAttribute(27, "CoerceValue", CoerceValue);
        // Adapts the one-argument SearchFunc to the two-argument delegate the inner component
        // calls; the token is ignored.
        builder.AddAttribute(28, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<T>>>((text, _) => SearchFunc(text)));
        builder.AddAttribute(29, "Disabled", Disabled);
        builder.AddAttribute(30, "Text", Text);
        builder.AddAttribute(31, "Clearable", Clearable);
        builder.AddAttribute(32, "MinCharacters", MinCharacters);
        builder.AddAttribute(33, "ResetValueOnEmptyText", ResetValueOnEmptyText);
        builder.AddAttribute(34, "TextChanged", EventCallback.Factory.Create<string>(this, TextChanged));
        builder.AddAttribute(35, "Variant", Variant);
        builder.AddAttribute(36, "Margin", Margin);
        builder.AddAttribute(37, "Dense", Dense);
        builder.AddAttribute(38, "Placeholder", Placeholder);
        builder.AddAttribute(39, "CloseIcon", CloseIcon);
        // Without an ItemTemplate none is passed on, so each entry shows its ToStringFunc text.
        builder.AddAttribute(40, "ItemTemplate", ItemTemplate == null ? null : (RenderFragment<T>)(item => itemBuilder =>
        {
            if (ItemTemplate != null)
            {
                itemBuilder.AddContent(41, ItemTemplate(item));
            }
        }));
        // A no-results fragment is always supplied: the caller's template inside a pa-1 div, or
        // else a translated heading.
        builder.AddAttribute(42, "NoItemsTemplate", (RenderFragment)(noItemsBuilder =>
        {
            noItemsBuilder.OpenElement(43, "div");
            noItemsBuilder.AddAttribute(44, "class", "pa-1");
            if (NoItemsTemplate != null)
            {
                // The empty-result slot has no item to pass, so the template gets the default.
                noItemsBuilder.AddContent(45, NoItemsTemplate(default!));
            }
            else
            {
                noItemsBuilder.OpenComponent<MudText>(46);
                noItemsBuilder.AddAttribute(47, "Typo", Typo.h5);
                noItemsBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    // Looks up the PLACEHOLDER.NO_HIT entry through the inherited Translation
                    // indexer at render time.
                    textBuilder.AddContent(49, Translation["PLACEHOLDER.NO_HIT"]);
                }));
                noItemsBuilder.CloseComponent();
            }
            noItemsBuilder.CloseElement();
        }));
        // Runs after the inner autocomplete is created and stores the live instance in Ref, so
        // parent code can reach its methods.
        builder.AddComponentReferenceCapture(50, reference => Ref = (MudAutocomplete<T>)reference);
        builder.CloseComponent();

        // Closes the outer div that groups the heading and the autocomplete.
        builder.CloseElement();
    }
}
