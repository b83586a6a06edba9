/*
 * Shows a MudBlazor snackbar with the given severity and icon after rewriting the service's shared
 * snackbar configuration on every call.
 */
using MudBlazor;

namespace CustomerPortal.Client.Extensions;

public static class SnackbarExtension
{
    public static void InitSnackbar(this ISnackbar snackbar, string message, Severity severity = Severity.Success, string customIcon = Icons.Material.Filled.Check, int VisibleDuration = 3000)
    {
        // VisibleDuration is in milliseconds, 3000 by default.
        snackbar.Configuration.VisibleStateDuration = VisibleDuration;
        snackbar.Configuration.PreventDuplicates = false;
        snackbar.Configuration.NewestOnTop = true;
        snackbar.Configuration.ShowCloseIcon = false;
        snackbar.Add(message, severity, conf =>
        {
          conf.Icon = customIcon;
        });
    }
}
