/*
 * Code-behind for a MudBlazor dialog that edits one company's name, description, logo attachment,
 * projects and users. Edits to text, attachment, projects and the full user list change the
 * Company object in place and set IsNotSave. Nothing is sent for those edits until OnSubmit posts
 * the whole company and closes the dialog with the backend's answer. Deleting the company,
 * inviting a user and removing a user call the backend at once instead. Every confirmation goes
 * through Dialog.ConfirmAsync, and an action runs only when the result is not cancelled and its
 * Data is the boolean true.
 */
using Blazored.LocalStorage;
using CustomerPortal.Application.Shared;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Dto.Roles;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Shared;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using static CustomerPortal.Application.Shared.Enum.EditAreaTypes;

namespace CustomerPortal.Client.Components.Dialog.Company;

public partial class EditCompany : ComponentWithTranslations
{
    /// <summary>
    /// Most handlers dereference this with ! or with no check at all, so the dialog must be opened
    /// with a company.
    /// </summary>
    [Parameter]
    public CompanyDto? Company { get; set; }
    
    /// <summary>
    /// Supplied by the MudBlazor dialog host; Close and Cancel on it end this dialog and set the
    /// result the opener awaits.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = default!;

    [Inject] private IJSRuntime Js { get; set; } = default!;
    
    [Inject] private IDialogService Dialog { get; set; } = default!;

    private MudForm Ref { get; set; } = default!;

    [Inject] private IBackendService Backend { get; set; } = default!;
    public object Selected { get; set; } = 1;
    /// <summary>
    /// Becomes true on local edits and is never set back to false here, because a save also closes
    /// the dialog.
    /// </summary>
    private bool IsNotSave { get; set; }

    private async void OnCancel()
    {
        // With no pending edits, cancel closes at once without asking.
        if (!IsNotSave)
        {
            MudDialog?.Cancel();
        }
        else
        {
            var confirm = await Dialog.ConfirmAsync(new AlertDialogModel()
            {
                Type = DialogTypes.Warning,
                Title = "DIALOG.UNSAVED_CHANGES_TITLE",
                Body = "DIALOG.UNSAVED_CHANGES_BODY",
                Confirm = "PHRASES.SAVE_AND_CONTINUE",
                Cancel = "PHRASES.CONTINUE_WITHOUT_SAVING"
            });
            // Dismissing the warning leaves the editor open with its edits intact.
            if (confirm.Canceled)
            {
                return;
            }

            if (confirm.Data is bool result)
            {
                if (result)
                {
                    // OnSubmit closes the dialog itself once the backend has answered, so the
                    // caller gets the save response.
                    OnSubmit();
                    return;
                }
                // Uses Close rather than Cancel, so the opener gets a non-cancelled result that
                // carries no data.
                MudDialog?.Close();
            }
        }
    }

    private async void OnSubmit()
    {
        // Sends the entire company, including any attachment marked ShouldUpdate.
        var response = await Backend.UpdateCompanyInfo(Company!);
        MudDialog?.Close(DialogResult.Ok(response));
    }

    /// <summary>
    /// Replaces any earlier attachment with the uploaded file. ShouldUpdate marks the file's Base64
    /// content to be sent with the next save.
    /// </summary>
    private void AttachmentsChanged(UploadAttachmentInfoDto file)
    {
        var attachment = new AttachmentsDto()
        {
            FileName = file.Name,
            FileSize = file.Size,
            MimeType = file.ContentType,
            Base64 = file.Base64Content,
            ShouldUpdate = true
        };
        Company!.Attachment = attachment;
        IsNotSave = true;
        StateHasChanged();
    }

    private async void OnDelete()
    {
        // A null company makes the delete button do nothing.
        if (Company != null)
        {
            var confirm = await Dialog.ConfirmAsync(new AlertDialogModel()
            {
                Type = DialogTypes.Warning,
                Title = $"DIALOG.REMOVE_COMPANY_TITLE",
                Body = "DIALOG.REMOVE_COMPANY_BODY",
                Confirm = "GENERAL.DELETE"
            });
            if (confirm.Canceled)
            {
                return;
            }

            if (confirm.Data is bool result)
            {
                if (result)
                {
                    var response = await Backend.DeleteCompany(Company.Id);
                    // Closes with the delete response, so the opener can tell a deletion from an
                    // edit by the returned data.
                    MudDialog?.Close(DialogResult.Ok(response));
                }
            }
        }
    }

    /// <summary>
    /// Opens the invite dialog. When it returns a RegisterModelDto, the user is added locally first
    /// so the list updates at once, then the invite is sent and the list is reloaded from the
    /// server.
    /// </summary>
    private async void OpenDialog()
    {
        var options = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true };
        var parameters = new DialogParameters()
        {
            ["Company"] = Company
        };
        
        var reference = await Dialog.ShowAsync<InviteUser>("", parameters, options);
        var result = await reference.Result;
        
        if (result?.Data is RegisterModelDto newUser)
            {
                Company?.Users?.Add(new UserDTO()
                {
                    FirstName = newUser.FirstName,
                    LastName = newUser.LastName,
                    Email = newUser.Email,
                    Company = new CompanyDto()
                    {
                        Id = newUser.Company.Id
                    },
                    Role = new RoleDto()
                    {
                        Name = newUser.Role
                    }
                });
                // OrderBy on a bool puts false first, so inactive users lead and each group is
                // sorted by last name.
                Company.Users = Company.Users.OrderBy(x => x.IsActive).ThenBy(x => x.LastName).ToList();
                StateHasChanged();
                await Backend.InviteUser(newUser);
                // Reloads all companies and takes this one by Id. If it is not found, the locally
                // added entry stays.
                var response = await Backend.Companies();
                var company = response?.FirstOrDefault(x => x.Id == Company.Id);
                if (company != null)
                {
                    Company.Users = company.Users.OrderBy(x => x.IsActive).ThenBy(x => x.LastName).ToList();
                }
                StateHasChanged();
            }
            
    }

    /// <summary>
    /// Returns up to the first 200 matches. A null backend answer becomes an empty sequence, so the
    /// caller never gets null.
    /// </summary>
    private async Task<IEnumerable<ProjectDTO>> ProjectSearch(string search)
    {
        var projects = await Backend.SearchFilteredProjects(new PagedProjectDto()
        {
            Search = search,
            SkipCount = 0,
            TakeCount = 200
        });
        return projects ?? Array.Empty<ProjectDTO>();
    }

    private void AddProject(ProjectDTO project)
    {
        if (Company == null)
        {
            return;
        }

        IsNotSave = true;
        // This is true only when Projects exists and holds no project with the same Key. A null
        // Projects gives null, which is not false, so nothing is added.
        var canAddProject = Company.Projects?.Any(x => x.Key == project.Key) == false;
        if (canAddProject)
        {
            Company.Projects?.Add(project);
            StateHasChanged();
        }
       
    }

    private void ChangeAttachment()
    {
        // Unlike ClearAttachment, this empties the logo without setting IsNotSave.
        Company!.Attachment = null;
        StateHasChanged();
    }
    

    private async void RemoveFromCompany(UserDTO user)
    {
        var confirm = await Dialog.ConfirmAsync(new AlertDialogModel()
        {
            Type = DialogTypes.Warning,
            Title = $"DIALOG.REMOVE_USER_TITLE",
            Body = $"DIALOG.REMOVE_USER_BODY",
            Confirm = "GENERAL.REMOVE"
        });
        if (confirm.Canceled)
        {
            return;
        }
            
        if (confirm.Data is bool result)
        {
            if (result)
            {
                // Removing a user is sent to the backend at once and does not set IsNotSave. The
                // list is replaced by the server's result, sorted with inactive users first; a
                // refusal without a list keeps the current one.
                var response = await Backend.RemoveUserFromCompany(Company.Id, user);
                if (response?.ResultList is null) return;
                Company.Users = response.ResultList.OrderBy(x => x.IsActive).ToList();
                StateHasChanged();
            }
        }
    }
    
    /// <summary>
    /// Removal is local only. Every project sharing the Id is dropped, and the backend sees the
    /// change on the next save.
    /// </summary>
    private async void RemoveProject(ProjectDTO project)
    {
        var confirm = await Dialog.ConfirmAsync(new AlertDialogModel()
        {
            Type = DialogTypes.Warning,
            Title = $"DIALOG.REMOVE_PROJECT_TITLE",
            Body = $"DIALOG.REMOVE_PROJECT_BODY",
            Confirm = "GENERAL.REMOVE"
        });
        if (confirm.Canceled)
        {
            return;
        }
            
        if (confirm.Data is bool result)
        {
            if (result)
            {
                Company!.Projects?.RemoveAll(x => x.Id == project.Id);
                IsNotSave = true;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Item1 is the new text and Item2 names the field. For example, ("Acme", "Title") sets Name to
    /// "Acme". Any other field name still sets IsNotSave and re-renders, but changes nothing.
    /// </summary>
    private void TextValueChanged((string, string) values)
    {


        if (Company != null)
        {
            IsNotSave = true;
            switch (values.Item2)
            {
                case "Title":
                    {
                        Company.Name = values.Item1;
                        break;
                    }
                case "Description":
                    {
                        Company.Description = values.Item1;
                        break;
                    }
            }
        }

        StateHasChanged();
    }

    private async void ShowAllUsers()
    {
        var options = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true };
        // Passes a sorted copy, so the child dialog cannot reorder the company's own list.
        var parameters = new DialogParameters()
        {
            ["Users"] = Company.Users.OrderBy(x => x.IsActive).ThenBy(x => x.LastName).ToList(),
            ["CompanyId"] = Company.Id
        };
        var reference = await Dialog.ShowAsync<CompanyUsers>("", parameters, options);
        var result = await reference.Result;

        // Returns when the result is null or cancelled; only an explicit false for Canceled goes
        // on.
        if (result?.Canceled is not false)
            return;
        
        // The returned users replace the whole list, and the change waits for the next save.
        if (result.Data is IEnumerable<UserDTO> companyUsers)
        {
            Company.Users = companyUsers.ToList();
            IsNotSave = true;
        }
        StateHasChanged();


    }

    /// <summary>
    /// Lets code outside the dialog ask whether local edits are pending.
    /// </summary>
    public bool CheckUnsavedChanged()
    {
        return IsNotSave;
    }

    private void ClearAttachment()
    {
        // Removes the logo and counts it as an unsaved change, so cancelling afterwards triggers
        // the save prompt.
        Company.Attachment = null;
        IsNotSave = true;
        StateHasChanged();
    }
}
