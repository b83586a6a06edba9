/*
 * Carries a company as the client shows it, with its logo, users and projects, and the smaller set
 * of fields sent to register one. The registration's logo arrives as an upload, not as a stored
 * file.
 */
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Project;

namespace CustomerPortal.Application.Shared.Dto.Company;

public class CompanyDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public AttachmentsDto? Attachment { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new company can be filled without a null check, though the
    /// setter still accepts null.
    /// </summary>
    public List<UserDTO>? Users { get; set; } = new();
    public List<ProjectDTO>? Projects { get; set; } = new();
}

public class RegisterCompanyDto
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public UploadAttachmentInfoDto? Attachment { get; set; }
}
