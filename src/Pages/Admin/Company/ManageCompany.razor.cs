/*
 * Admin page for viewing and editing companies: a server-paged table lists search results, and a
 * single selected company is edited in place with its name, description, logo and users. Field
 * edits set IsNotSave, OnSubmit clears it after a successful save, and BeforeLeaving reads it to
 * hold or allow navigation. Dialogs for editing, creating and inviting return response objects,
 * and their handlers then reload the table or replace the shown company data. The interceptor
 * event is registered on initialization and released in Dispose, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Dto.Paged;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Roles;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Dialog.Company;
using CustomerPortal.Client.Components.Layout;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Service;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using MudBlazor;

namespace CustomerPortal.Client.Pages.Admin.Company {
    [Route("/Admin/Companies")]
    [Authorize(Roles = "SuperAdmin, Admin")]
    public partial class ManageCompany: ComponentWithTranslations {
        /// <summary>
        /// Inline SVG markup passed to InitSnackbar so success and warning snackbars carry their
        /// icons.
        /// </summary>
        private const string SuccessSnackbarSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 28 28\"><g id=\"Group_481\" data-name=\"Group 481\" transform=\"translate(-1398 -339)\"><circle id=\"Ellipse_187\" data-name=\"Ellipse 187\" cx=\"14\" cy=\"14\" r=\"14\" transform=\"translate(1398 339)\" fill=\"#74b645\"/><path id=\"Path_943\" data-name=\"Path 943\" d=\"M272.787,326.409l-7.966,7.966a1,1,0,0,1-1.409,0l-1.018-1.018-2.964-2.965a1,1,0,0,1,1.409-1.409l3.28,3.276L271.38,325c.025-.025.05-.047.076-.069s.042-.032.064-.048a.971.971,0,0,1,.282-.134c.027-.008.056-.015.083-.021a1,1,0,0,1,.266-.018l.047,0,.02,0a.98.98,0,0,1,.112.022c.021.005.042.011.063.018l.049.017a.979.979,0,0,1,.349.226,1,1,0,0,1,0,1.409\" transform=\"translate(1145.892 24.091)\" fill=\"#f2f9ec\" stroke=\"#f2f9ec\" stroke-linecap=\"round\" stroke-width=\"1\"/></g></svg>";
        private const string WarningSnackbarSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 28 29\"><g id=\"Group_502\" data-name=\"Group 502\" transform=\"translate(-1630 -506)\"><circle id=\"Ellipse_189\" data-name=\"Ellipse 189\" cx=\"14\" cy=\"14\" r=\"14\" transform=\"translate(1630 506)\" fill=\"#ffb442\"/><text id=\"_\" data-name=\"!\" transform=\"translate(1644 528)\" fill=\"#fafafa\" font-size=\"20\" font-family=\"Poppins-Bold, Poppins\" font-weight=\"700\"><tspan x=\"-3\" y=\"0\">!</tspan></text></g></svg>";
        private const string AddSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 448 512\"><!--!Font Awesome Free 6.5.1 by @fontawesome - https://fontawesome.com License - https://fontawesome.com/license/free Copyright 2024 Fonticons, Inc.--><path d=\"M256 80c0-17.7-14.3-32-32-32s-32 14.3-32 32V224H48c-17.7 0-32 14.3-32 32s14.3 32 32 32H192V432c0 17.7 14.3 32 32 32s32-14.3 32-32V288H400c17.7 0 32-14.3 32-32s-14.3-32-32-32H256V80z\"/></svg>";
        private const string EditSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\"  viewBox=\"0 0 19.801 19.629\"><g id=\"Icon_feather-edit\" data-name=\"Icon feather-edit\" transform=\"translate(1 1)\"><path id=\"Path_136\" data-name=\"Path 136\" d=\"M10.885,6H4.752A1.752,1.752,0,0,0,3,7.752V20.018A1.752,1.752,0,0,0,4.752,21.77H17.018a1.752,1.752,0,0,0,1.752-1.752V13.885\" transform=\"translate(-3 -4.141)\" fill=\"none\" stroke=\"#0b3938\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_137\" data-name=\"Path 137\" d=\"M21.2,3.362a1.859,1.859,0,1,1,2.628,2.628L15.5,14.314,12,15.19l.876-3.5Z\" transform=\"translate(-6.743 -2.818)\" fill=\"none\" stroke=\"#0b3938\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/></g></svg>";

        [Inject] private HttpInterceptorService Interceptor { get; set; } = default!;
        [Inject] private IJSInProcessRuntime Js { get; set; } = default!;
        [Inject] private IBackendService Backend { get; set; } = default!;
        [Inject] private IDialogService Dialog { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;

        /// <summary>
        /// Reference to the rendered table; every ReloadServerData call goes through it, and the
        /// null-conditional calls skip the reload before the table has rendered.
        /// </summary>
        private MudTable<CompanyDto>? Ref { get; set; } 

        /// <summary>
        /// Current search text, read by FetchCompanies on each table reload; FillInput sets it and
        /// ClearText resets it to empty.
        /// </summary>
        private string _searchString = string.Empty;
    
        private IEnumerable<CompanyDto>? Companies { get; set; } = default!;
        /// <summary>
        /// The company edited on the page; LoadCompany sets it only when exactly one company comes
        /// back, so it can stay null and the change handlers guard for that.
        /// </summary>
        private CompanyDto? Company { get; set; } = default!;
        /// <summary>
        /// Dirty flag for unsaved edits; set by the name, description and logo handlers, cleared
        /// only by a successful OnSubmit, and read by BeforeLeaving.
        /// </summary>
        private bool IsNotSave { get; set; }

        /// <summary>
        /// Companies is first fetched here and then fetched again by LoadCompany, which also
        /// chooses the edited company.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            Interceptor.RegisterEvent();
            
            Companies = await Backend.Companies();
            await LoadCompany();
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Saves the edited company and replaces the page data with the server's returned list; on
        /// a failed response nothing changes, IsNotSave stays true and no snackbar appears.
        /// </summary>
        private async Task OnSubmit() {
            ResponseResult<CompanyDto>? result = await Backend.UpdateCompanyInfo(Company!);
            
            if(result is { ReturnState: true }){
                Companies = result.ResultList?.ToList();

                // An empty returned list exits before IsNotSave is cleared, so BeforeLeaving still
                // treats the edits as unsaved.
                if (Companies?.Any() is not true) {
                    return;
                }
                
                Company = Companies?.FirstOrDefault()!;
                // OrderBy on a bool puts false before true, so inactive users are listed first,
                // e.g. [active A, inactive B] becomes [B, A].
                Company.Users = Company.Users!.OrderBy(x => x.IsActive).ToList();
                IsNotSave = false;
                
                StateHasChanged();
                Snackbar.InitSnackbar($"{result.ReturnMessage}", Severity.Success, SuccessSnackbarSvg, 3000);
            }
        }

        /// <summary>
        /// async void so it can be bound directly as the row-click handler; it opens the edit
        /// dialog for the clicked company and acts on the dialog's result.
        /// </summary>
        private async void RowClick(CompanyDto company){
            DialogOptions dialogOptions = new(){ MaxWidth = MaxWidth.ExtraSmall, FullWidth = true };
            // Dialog parameters are keyed by the dialog component's property name, so renaming
            // that property through nameof keeps this binding in step.
            DialogParameters parameters = new() { [nameof(Components.Dialog.Company.EditCompany.Company)] = company};
            
            IDialogReference dialog = await Dialog.ShowAsync<EditCompany>("", parameters, dialogOptions);
            
            DialogResult result = await dialog.Result;

            // Both a cancelled dialog and a result that is not a company response still reload the
            // table, so any change made inside the dialog is shown.
            if (result.Canceled){
                Ref?.ReloadServerData();
                return;
            }

            if (result.Data is not ResponseResult<CompanyDto> res) {
                Ref?.ReloadServerData();
                return;
            }
            
            if(res.ReturnState) {
                Snackbar.InitSnackbar($"{res.ReturnMessage}", Severity.Success, SuccessSnackbarSvg, 3000);
                
                // On success the server's list replaces Companies before the table reloads; on
                // failure only a warning snackbar is shown and the table is not reloaded.
                Companies = res.ResultList;                
                Ref?.ReloadServerData();
            }
            else {
                Snackbar.InitSnackbar($"{res.ReturnMessage}", Severity.Warning, WarningSnackbarSvg, 3000);
            }
        }
        
        /// <summary>
        /// Releases the interceptor event registered in OnInitializedAsync before the base disposal
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing){
            Interceptor.DisposeEvent();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens the invite dialog for the current company; a RegisterModelDto result is added to
        /// the shown user list at once, before the server call, so the new user appears
        /// immediately.
        /// </summary>
        private async void OpenDialog(){
            DialogOptions dialogOptions = new(){ MaxWidth = MaxWidth.Medium, FullWidth = true };
            DialogParameters parameters = new() { [nameof(InviteUser.Company)] = Company};
            
            IDialogReference dialog = await Dialog.ShowAsync<InviteUser>("", parameters, dialogOptions);

            DialogResult result = await dialog.Result;

            if (result.Data is RegisterModelDto invitedUser){
                Company.Users?.Add(new UserDTO{
                    FirstName = invitedUser.FirstName,
                    LastName = invitedUser.LastName,
                    Email = invitedUser.Email,
                    Company = new CompanyDto {
                        Id = invitedUser.Company.Id
                    },
                    Role = new RoleDto() {
                        Name = invitedUser.Role
                    }
                });
                
                StateHasChanged();
                
                // The invite request is awaited before the refetch below, which decides the final
                // user list.
                await Backend.InviteUser(invitedUser);
                
                IEnumerable<CompanyDto>? refreshedCompanies = await Backend.Companies();
                
                if (refreshedCompanies != null) {
                    refreshedCompanies = refreshedCompanies.ToList();

                    // The refetched users replace the shown list only when exactly one company
                    // comes back; with several, the locally added entry stays as built above.
                    if (refreshedCompanies.Count() == 1) {
                        Company.Users = refreshedCompanies.First().Users;
                    }
                }
                
                StateHasChanged();
            }
        }

        /// <summary>
        /// Fetches all companies and materializes them so Count and First do not enumerate the
        /// source twice; with zero or several companies, Company keeps its previous value.
        /// </summary>
        private async Task LoadCompany() {
            Companies = await Backend.Companies();
            
            if (Companies != null) {
                Companies = Companies.ToList();
            
                if (Companies.Count() == 1) {
                    Company = Companies.First();
                }
            }
        }

        /// <summary>
        /// Server-data callback for the table: builds a search request from the current text and
        /// the table's page index, taking up to 50 items per call.
        /// </summary>
        private async Task<TableData<CompanyDto>> FetchCompanies(TableState arg, CancellationToken token) {
            SearchDto paged = new()
            { 
                Search = _searchString,
                SkipCount = arg.Page, 
                TakeCount = 50
                
            };

            IEnumerable<CompanyDto>? search = await Backend.CompanySearch(paged);
                
            // TotalItems is the number of items returned by this call, e.g. 50 when a full batch
            // comes back.
            int count = search.Count();
            return new TableData<CompanyDto>(){
                Items = search,
                TotalItems = count
            };
        }

        /// <summary>
        /// Stores the typed text and reloads at once, so each change triggers a server search.
        /// </summary>
        private void FillInput(string text){
            _searchString = text;
            
            Ref?.ReloadServerData();
        }

        /// <summary>
        /// Reruns the table query with the search text already stored.
        /// </summary>
        private void InitializeSearch(){
            Ref?.ReloadServerData();
        }
        
        /// <summary>
        /// Asks for confirmation, then removes the user from the current company and shows the user
        /// list the server returns.
        /// </summary>
        private async void RemoveFromCompany(UserDTO user){
            
            DialogResult? result = await Dialog.ConfirmAsync(
                new AlertDialogModel
                {
                    Type = DialogTypes.Warning,
                    Title = "DIALOG.REMOVE_USER_TITLE",
                    Body = $"DIALOG.REMOVE_USER_BODY",
                    Confirm = "GENERAL.DELETE",
                });

            // Closing the dialog ends here with nothing sent.
            if (result.Canceled) {
                return;
            }
            
            // Proceeds only when the dialog returns the boolean true. A response without a list
            // leaves the displayed user list as it was.
            if (result.Data is bool and true) {
                
                // Company is dereferenced without a null check, so this relies on a company having
                // been chosen by LoadCompany.
                ResponseResult<UserDTO>? response = await Backend.RemoveUserFromCompany(Company.Id, user);

                if(response?.ResultList is null) {
                    return;
                }
                
                Company.Users = response.ResultList?.ToList();
                
                StateHasChanged();
            }
        }

        /// <summary>
        /// Writes the new name into Company and marks the page dirty; nothing is saved until
        /// OnSubmit.
        /// </summary>
        private void NameChanged(string value){
            if (Company == null) {
                return;
            }
            
            Company.Name = value;
            IsNotSave = true;
            
            StateHasChanged();
        }
        
        /// <summary>
        /// Same pattern as NameChanged, for the description.
        /// </summary>
        private void DescriptionChanged(string value){
            if (Company == null) {
                return;
            }
            
            Company.Description = value;
            IsNotSave = true;
            
            StateHasChanged();
        }

        /// <summary>
        /// Opens the create dialog, which can also be closed with Escape; only a company response
        /// as the result reloads the table, and any other result is ignored.
        /// </summary>
        private async void OpenCreateCompany() {
            DialogOptions dialogOptions = new(){ MaxWidth = MaxWidth.Small, FullWidth = true, CloseOnEscapeKey = true};
            
            IDialogReference dialog = await Dialog.ShowAsync<CreateCompany>("", dialogOptions);

            DialogResult result = await dialog.Result;

            if (result.Canceled) {
                return;
            }

            // The pattern matches on type alone, so the table reloads whether or not ReturnState
            // reports success.
            switch (result.Data) {
                case ResponseResult<CompanyDto>:
                     Ref?.ReloadServerData();
                     break;
            }
        }

        /// <summary>
        /// Removes the logo from the edited company without setting IsNotSave, unlike
        /// ClearAttachment.
        /// </summary>
        private void ChangeAttachment() {
            Company!.Attachment = null;
            StateHasChanged();
        }
        
        /// <summary>
        /// Maps an uploaded file into a logo attachment flagged with ShouldUpdate and marks the
        /// page dirty; the logo is sent only when OnSubmit saves the company.
        /// </summary>
        private void AttachmentsChanged(UploadAttachmentInfoDto file){
            AttachmentsDto logo = new()
            {
                FileName = file.Name,
                FileSize = file.Size,
                MimeType = file.ContentType,
                Base64 = file.Base64Content,
                ShouldUpdate = true
            };

            Company.Attachment = logo;
            IsNotSave = true;
                
            StateHasChanged();
        }
        
        /// <summary>
        /// Runs before every internal navigation while the admin view is shown. It only prompts
        /// when there are unsaved edits. Closing the dialog (Canceled) keeps the user on the page.
        /// Confirming saves first, and navigation goes ahead only once the save succeeded. Choosing
        /// the cancel button lets navigation go ahead with the edits discarded.
        /// </summary>
        private async Task BeforeLeaving(LocationChangingContext locationChangingContext){
            
            // With no unsaved edits the method returns at once and navigation goes ahead without a
            // prompt.
            if(IsNotSave) {
                DialogResult? result = await Dialog.ConfirmAsync(
                    new AlertDialogModel
                    {
                        Type = DialogTypes.Warning,
                        Title = "DIALOG.UNSAVED_CHANGES_TITLE",
                        Body = "DIALOG.UNSAVED_CHANGES_BODY",
                        Confirm = "PHRASES.SAVE_AND_CONTINUE",
                        Cancel = "PHRASES.CONTINUE_WITHOUT_SAVING"
                    });
        
                // Canceled and the confirm branch below are checked independently; a cancelled
                // result skips the save.
                if (result.Canceled) {
                    locationChangingContext.PreventNavigation();
                }

                if (result.Data is bool and true) {
                    // The save is awaited; a refused save keeps the user on the page with the
                    // edits.
                    await OnSubmit();
                    if (IsNotSave) {
                        locationChangingContext.PreventNavigation();
                    }
                }
            }
        }
        
        /// <summary>
        /// Empties the search text and reloads the table, so all companies are listed again.
        /// </summary>
        private void ClearText(){
            Js.InvokeVoidAsync("console.log", "test");
            
            _searchString = string.Empty;
            Ref?.ReloadServerData();
        }

        /// <summary>
        /// Removes the logo and marks the page dirty, so the removal is prompted for on leaving and
        /// saved by OnSubmit.
        /// </summary>
        private void ClearAttachment(){
            Company!.Attachment = null;
            
            IsNotSave = true;
            StateHasChanged();
        }
    }

}
