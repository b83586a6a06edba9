/*
 * Collects company registration data and an optional attachment in a dialog, then registers the
 * company through the backend. The form must validate before the backend call. The dialog closes
 * with the backend response wrapped in an Ok result, whether or not registration succeeded, so the
 * caller must check the response itself.
 */
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace CustomerPortal.Client.Components.Dialog.Company;

public partial class CreateCompany : ComponentWithTranslations
{
    [CascadingParameter]
    MudDialogInstance MudDialog { get; set; } = null!;

    private Custom.CustomTextField<string>? CompanyNameRef { get; set; }

    [Inject]
    private IBackendService Backend { get; set; } = null!;

    private RegisterCompanyDto RegisterCompany { get; } = new RegisterCompanyDto();

    private MudForm Ref { get; set; } = null!;

    /// <summary>
    /// Set from the last upload. ChangeAttachment clears only the DTO's attachment and leaves this
    /// copy as it is.
    /// </summary>
    private AttachmentsDto TempAttachment { get; set; } = null!;

    private void OnCancel()
    {
        MudDialog?.Close();
    }

    private void AttachmentsChanged(UploadAttachmentInfoDto file)
    {
        RegisterCompany.Attachment = file;

        TempAttachment = new AttachmentsDto
        {
            FileName = file.Name,
            FileSize = file.Size,
            MimeType = file.ContentType,
            Base64 = file.Base64Content,
            ShouldUpdate = true,
        };

        StateHasChanged();
    }

    private async void OnSubmit()
    {
        Ref?.Validate();

        // The comparison with true also stops submission when Ref is null.
        if (Ref?.IsValid != true)
        {
            return;
        }

        ResponseResult<CompanyDto> result = await Backend.RegisterCompany(RegisterCompany);

        MudDialog?.Close(DialogResult.Ok(result));
    }

    private void ChangeAttachment()
    {
        RegisterCompany.Attachment = null;

        StateHasChanged();
    }
}
