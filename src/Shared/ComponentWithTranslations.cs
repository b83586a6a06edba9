using CustomerPortal.Client.Service.TranslationProvider;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;

namespace CustomerPortal.Client.Shared;

/// <summary>
/// Base of every component that shows texts: Translation looks them up, and the component renders
/// again when another language has loaded. Store states it injects render it again when they
/// change.
/// </summary>
public abstract class ComponentWithTranslations : FluxorComponent
{
    [Inject] protected ITranslationService Translation { get; set; } = null!;

    protected override void OnInitialized()
    {
        Translation.LanguageChanged += OnLanguageChanged;
        base.OnInitialized();
    }

    private void OnLanguageChanged(object? sender, EventArgs e) => InvokeAsync(StateHasChanged);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Translation.LanguageChanged -= OnLanguageChanged;
        }

        base.Dispose(disposing);
    }
}
