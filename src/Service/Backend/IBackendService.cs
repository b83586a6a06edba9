/*
 * Declares the client's calls to the portal server, covering projects, issues, attachments,
 * companies, comments and accounts, so pages and state code depend on this interface rather than
 * on HttpClient. Lookups return a nullable item or a nullable list, which callers must check. Most
 * changes return a ResponseResult whose ReturnState and ReturnMessage report the outcome and whose
 * Result carries the changed item.
 */
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Comment;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Paged;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Dto.Roles;
using CustomerPortal.Application.Shared.Result;

namespace CustomerPortal.Client.Service.Backend;

/// <summary>
/// The portal server's calls, as BackendService makes them.
/// </summary>
public interface IBackendService
{
    Task<IEnumerable<ProjectDTO>?> SearchProjects(PagedProjectDto input);
    Task<IEnumerable<ProjectDTO>?> SearchFilteredProjects(PagedProjectDto input);
    Task<IEnumerable<ProjectDTO>?> SearchAssignedProjects(PagedProjectDto input);
    Task<IEnumerable<ProjectDTO>?> GetProjects();
    Task<IEnumerable<ProjectVersionDto>?> GetProjectVersions(string projectKey);
    Task<IEnumerable<IssuesDto>?> GetProjectEpics(string projectKey);
    Task<ProjectDTO?> GetProject(string projectKey);
    Task<IEnumerable<GroupingPossibilitiesDto>?> GroupingPossibilities(string projectKey);
    Task<IEnumerable<ProjectStatusDto>?> ProjectStatuses(string projectId);
    Task<ResponseResult<IssuesDto>> UpdateIssue(IssuesDto issue);
    Task<ResponseResult<IssuesDto>> TransitionTo(string issueKey, string transitionId);
    Task<ResponseResult<IssuesDto>> CreateIssue(CreateIssueDto createIssue);
    /// <summary>
    /// Takes the project key and a set of version strings, not a paged DTO, so this call returns
    /// the board's issues unpaged.
    /// </summary>
    Task<IEnumerable<IssuesDto>?> GetIssuesForProject(string projectKey, IEnumerable<string> incomingVersions);
    Task<IssuesDto?> GetIssue(string issueKey);
    Task<IEnumerable<IssueTypeDto>?> GetIssueTypes(string projectKey);
    Task<bool> IsUserAllowedToSeeIssue(string issueKey);
    /// <summary>
    /// Skip and take come as separate arguments, unlike the project and user searches, which wrap
    /// them in a DTO.
    /// </summary>
    Task<IEnumerable<IssuesDto>?> SearchIssues(string search, int skip, int take, string projectKey);
    Task<IEnumerable<PriorityDto>?> GetPriorities();
    /// <summary>
    /// Called once per FileChunk; its result carries text rather than an issue.
    /// </summary>
    Task<ResponseResult<string>> UploadFileChunk(FileChunk fileChunk);
    /// <summary>
    /// variant is plain text, so the compiler cannot catch a wrong value.
    /// </summary>
    Task<ResponseResult<IssuesDto>> UpdateIssueUsers(UserDTO user, string issueKey, string variant);
    /// <summary>
    /// Adding or removing attachments returns the issue's attachment list, so the caller can
    /// replace its copy rather than patch it.
    /// </summary>
    Task<IEnumerable<AttachmentsDto>?> AddAttachments(string issueKey, IEnumerable<UploadAttachmentInfoDto> attachmentInfo);
    Task<IssuesDto?> UpdateDescription(string issueKey, string content);
    Task<IEnumerable<AttachmentsDto>?> RemoveAttachment(string issueKey, int attachmentId);
    Task<DownloadAttachmentDto?> DownloadAttachment(string issueKey, int attachmentId);
    Task<IEnumerable<AttachmentsDto>?> GetIssueAttachments(string issueKey);
    Task<ResponseResult<CompanyDto>> RegisterCompany(RegisterCompanyDto company);
    Task<IEnumerable<CompanyDto>?> CompanySearch(SearchDto searchDto);
    Task<CompanyDto?> RefreshCompany(int companyId);
    /// <summary>
    /// Returns a plain ResponseResult, so the answer lies in ReturnState and ReturnMessage alone.
    /// </summary>
    Task<ResponseResult> CheckIfUserExistInCompany(string email);
    Task<IEnumerable<CompanyDto>?> Companies();
    Task<CompanyDto?> GetCompany(int companyId);
    Task<ResponseResult<UserDTO>> RemoveUserFromCompany(int companyId, UserDTO user);
    Task<ResponseResult<CompanyDto>> UpdateCompanyInfo(CompanyDto company);
    Task<ResponseResult<UserDTO>> UpdateCompanyUser(UserDTO editCustomer);
    /// <summary>
    /// Companies are addressed by numeric id, while projects and issues use string ids and keys.
    /// </summary>
    Task<ResponseResult<CompanyDto>> DeleteCompany(int id);
    Task<ResponseResult<ProjectDTO>> RemoveCompanyProject(string projectId, int companyId);
    /// <summary>
    /// Each comment change returns the issue's comment list, so the view can replace its list in
    /// one step.
    /// </summary>
    Task<IEnumerable<CommentDto>?> CreateComment(CreateCommentDto comment);
    Task<IEnumerable<CommentDto>?> RemoveComment(string issueKey, string commentId);
    Task<IEnumerable<CommentDto>?> UpdateComment(string key, CommentDto comment);
    Task<IEnumerable<CommentDto>?> GetIssueComments(string issueKey);
    Task<bool> IsActive();
    /// <summary>
    /// Login returns both tokens in an AuthResponseDto; on failure ReturnMessage carries the
    /// translation key.
    /// </summary>
    Task<AuthResponseDto> Login(LoginModelDTO userForAuthentication);
    /// <summary>
    /// RefreshToken returns only the new token as text, unlike Login.
    /// </summary>
    Task<string> RefreshToken();
    Task Logout();
    Task<UserDTO?> GetMe();
    Task<ResponseResult<UserDTO>> ActivateAndAssignUser(UserDTO user);
    Task<ResponseResult> ResetPassword(ResetDto reset);
    Task<ResponseResult> RegisterUser(RegisterUser resetPassword);
    Task<ResponseResult> InviteUser(RegisterModelDto user);
    Task<IEnumerable<UserDTO>?> SearchUsers(PagedUserDto pagedUserDto);
    Task<IEnumerable<UserDTO>?> InactiveUsers();
    Task<IEnumerable<RoleDto>?> GetRoles();
}
