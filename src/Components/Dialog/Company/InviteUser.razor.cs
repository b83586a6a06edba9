/*
 * Collects a new user's details for a company in a dialog, asks the backend whether the email
 * already exists there, and either closes with the filled RegisterModelDto as the result or shows
 * a warning and stays open. The Company parameter is copied into the model once at initialization,
 * so the caller gets it back with the result.
 */
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.ComponentModel.DataAnnotations;
using CustomerPortal.Application.Shared.Enum;

namespace CustomerPortal.Client.Components.Dialog.Company;

public partial class InviteUser : ComponentWithTranslations
{
    private string? _selected;

    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    private CustomTextField<string> FirstnameRef { get; set; }
    private CustomTextField<string> SurnameRef { get; set; }
    private CustomTextField<string> EmailRef { get; set; }
    private MudForm Form { get; set; }

    private bool Success { get; set; }

    [Inject] private IDialogService Dialog { get; set; }
    [Inject] private IBackendService Backend { get; set; }
    [Parameter] public CompanyDto Company { get; set; }

    public IEnumerable<CompanyDto> Companies { get; set; } = new List<CompanyDto>();
    public RegisterModelDto RegisterModel { get; set; } = new();

    protected override async Task OnInitializedAsync()
    {
        // This runs only once, so later changes to the Company parameter do not reach the model.
        RegisterModel.Company = Company;

        await base.OnInitializedAsync();
    }

    private void OnCancel()
    {
        MudDialog?.Cancel();
    }

    private async Task OnSubmit()
    {
        // Validation runs first so that IsValid reflects the current field values; with no form
        // bound, nothing is submitted.
        Form?.Validate();

        if (Form?.IsValid == true)
        {
            var check = await Backend.CheckIfUserExistInCompany(RegisterModel.Email ?? "");

            // A null response or a ReturnState of false or null counts as "not registered", so the
            // dialog closes.
            if (check?.ReturnState != true)
            {
                // The role is the selected chip's Value, a role name; with no chip selected it
                // falls back to "Customer".
                RegisterModel.Role = _selected ?? "Customer";
                
                MudDialog?.Close(DialogResult.Ok(RegisterModel));
                return;
            }

            // The warning's result is ignored and the dialog stays open, so the user can change
            // the email and submit again.
            await Dialog.ConfirmAsync(
                new AlertDialogModel
                {
                    Type = DialogTypes.Warning,
                    Body = "PHRASES.EMAIL_ALREADY_REGISTERED",
                    Confirm = "GENERAL.CONTINUE",
                    Arguments = new[] { RegisterModel.Email ?? "" }
                });
        }
    }
}
