/*
 * Shows a company's users in a dialog and lets the user remove them, each removal after a
 * confirmation. Removals change only a local copy of the list and set a flag that the dialog has
 * unsaved changes. Submitting closes the dialog and returns the edited list as the dialog result.
 * Cancelling with unsaved changes first asks whether to save and continue or continue without
 * saving.
 */
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Service.Backend;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using CustomerPortal.Application.Shared.Enum;
using MudBlazor;

namespace CustomerPortal.Client.Components.Dialog.Company;

public partial class CompanyUsers : ComponentBase
{
    [Inject]
    private IDialogService Dialog { get; set; } = null!;

    [Inject]
    private IBackendService Backend { get; set; } = null!;

    [CascadingParameter]
    MudDialogInstance MudDialog { get; set; } = null!;
    [Parameter]
    public IEnumerable<UserDTO> Users { get; set; } = new List<UserDTO>();

    [Parameter]
    public int CompanyId { get; set; } = 0;

    /// <summary>
    /// Set after any confirmed removal, so that cancelling asks before the changes are dropped.
    /// </summary>
    private bool IsNotSave { get; set; } = false;

    private async void OnCancel()
    {
        if (!IsNotSave)
        {
            MudDialog?.Close();
        }
        else
        {
            DialogResult dialog = await Dialog.ConfirmAsync(new AlertDialogModel  { Type = DialogTypes.Warning, Title="DIALOG.UNSAVED_CHANGES_TITLE", Body = "DIALOG.UNSAVED_CHANGES_BODY", Confirm = "PHRASES.SAVE_AND_CONTINUE", Cancel="PHRASES.CONTINUE_WITHOUT_SAVING"}); ;

            if (dialog.Canceled)
            {
                return;
            }

            // If the confirmation returns data that is not a bool, nothing happens and this dialog
            // stays open.
            if (dialog.Data is bool result)
            {
                if (result)
                {
                    OnSubmit();
                }
                
                MudDialog?.Close();
            }
        }
    }

    private void OnSubmit()
    {
        MudDialog?.Close(DialogResult.Ok(Users));
    }

    private async Task RemoveFromCompany(UserDTO user)
    {
        DialogResult dialog = await Dialog.ConfirmAsync(
            new AlertDialogModel
            {
                Type = DialogTypes.Warning,
                Title="DIALOG.REMOVE_USER_TITLE",
                Body = "DIALOG.REMOVE_USER_BODY",
                Confirm = "GENERAL.REMOVE"
            });

        if (dialog.Canceled)
        {
            return;
        }

        if (dialog.Data is bool result)
        {
            if (result)
            {
                // Users is an IEnumerable, so it is copied to a list before removing, and Users is
                // reassigned. Matching is by Id, so every entry with that Id goes: Ids 1, 2, 2
                // minus user 2 leave 1.
                List<UserDTO> users = Users.ToList();
                users.RemoveAll(x => x.Id == user.Id);

                Users = users;
                IsNotSave = true;
                StateHasChanged();
            }
        }
    }
}
