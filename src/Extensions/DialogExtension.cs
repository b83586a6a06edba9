/*
 * Shows an AlertDialog built from the given model through MudBlazor's dialog service, then waits
 * until the user closes it and returns the dialog's result.
 */
using CustomerPortal.Client.Components.Dialog;
using CustomerPortal.Client.Models;
using MudBlazor;

namespace CustomerPortal.Client.Extensions;

public static class DialogExtension
{
    public static async Task<DialogResult> ConfirmAsync(this IDialogService dialogService, AlertDialogModel dialogModel, DialogOptions? options = null)
    {
        // Without caller options, the dialog gets a close button and an extra-small maximum width.
        options ??= new DialogOptions {
            CloseButton = true,
            MaxWidth = MaxWidth.ExtraSmall
        };
        var parameters = new DialogParameters<AlertDialog> {
            { x => x.DialogModel, dialogModel }
        };
        var dialog = await dialogService.ShowAsync<AlertDialog>("", parameters, options).ConfigureAwait(false);
        var result = await dialog.Result.ConfigureAwait(false);

        return result;
    }
}
