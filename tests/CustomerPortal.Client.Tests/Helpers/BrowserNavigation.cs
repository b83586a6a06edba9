using Bunit;
using Microsoft.AspNetCore.Components;

namespace CustomerPortal.Client.Tests.Helpers;

/// <summary>
/// Navigates as the browser does: the new address and its LocationChanged event arrive after the
/// code that asked for it has run on, not in the middle of it.
/// </summary>
public sealed class BrowserNavigation : NavigationManager
{
    private readonly BunitContext _ctx;

    public BrowserNavigation(BunitContext ctx)
    {
        _ctx = ctx;
        Initialize("http://localhost/", "http://localhost/");
    }

    protected override void SetNavigationLockState(bool value)
    {
    }

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        var target = ToAbsoluteUri(uri).ToString();
        _ = _ctx.Renderer.Dispatcher.InvokeAsync(async () =>
        {
            await Task.Yield();
            if (!await NotifyLocationChangingAsync(target, options.HistoryEntryState, false))
            {
                return;
            }
            Uri = target;
            NotifyLocationChanged(false);
        });
    }
}
