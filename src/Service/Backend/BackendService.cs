using CustomerPortal.Client.Authorization;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Dto.Comment;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Paged;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Dto.Roles;
using CustomerPortal.Application.Shared.Dto.Token;
using CustomerPortal.Application.Shared.Result;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Blazored.LocalStorage;
using MudBlazor;

namespace CustomerPortal.Client.Service.Backend;

/// <summary>
/// Typed client for the portal server. Every call goes through the shared HttpClient, whose bearer
/// header is set by Login and RefreshToken and cleared by Logout. Failures are reported to the user
/// through the snackbar, and the caller gets a default value instead of an exception.
/// </summary>
public class BackendService : IBackendService
{
    private readonly AuthenticationStateProvider _authenticationStateProvider;
    private readonly HttpClient _httpClient;
    private readonly ILocalStorageService _localStorage;
    private readonly NavigationManager _navigation;
    private readonly ISnackbar _snackbar;

    /// <summary>
    /// All dependencies come from DI. The authentication state provider must be an
    /// ApiAuthenticationStateProvider, because Login and Logout cast it to that type.
    /// </summary>
    public BackendService(HttpClient httpClient, AuthenticationStateProvider authenticationStateProvider, ILocalStorageService localStorage, ISnackbar snackbar, NavigationManager navigation)
    {
        _httpClient = httpClient;
        _authenticationStateProvider = authenticationStateProvider;
        _localStorage = localStorage;
        _snackbar = snackbar;
        _navigation = navigation;
    }

    #region Http Implementations

    /// <summary>
    /// Http implementation for the DeleteAsync.
    /// </summary>
    /// <param name="url">Url to delete to.</param>
    /// <typeparam name="T">The type to delete.</typeparam>
    /// <returns>A task.</returns>
    private async Task<T> DeleteFromJsonAsync<T>(string url)
    {
        try
        {
            var response = await _httpClient.DeleteAsync(url).ConfigureAwait(false);
            return await ParseHttpResponse<T>(response).ConfigureAwait(false);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Redirect sends the browser to the login flow. The default value returned afterwards
            // means callers see null, or false for bool results, rather than an exception.
            exception.Redirect();
            return default!;
        }
    }

    /// <summary>
    /// Http implementation for the GetFromJsonAsync.
    /// </summary>
    /// <param name="url">Url to request.</param>
    /// <typeparam name="T">The object to be received.</typeparam>
    /// <returns>A task.</returns>
    private async Task<T> GetFromJsonAsync<T>(string url)
    {
        try
        {
            var response = await _httpClient.GetAsync(url).ConfigureAwait(false);
            return await ParseHttpResponse<T>(response).ConfigureAwait(false);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            exception.Redirect();
            return default!;
        }
    }

    /// <summary>
    /// Http implementation for the PostAsJsonAsync.
    /// </summary>
    /// <param name="url">Url to post to.</param>
    /// <param name="input">Object to post.</param>
    /// <typeparam name="T">The object to be received.</typeparam>
    /// <returns>A task.</returns>
    private async Task<T> PostAndReceiveJsonAsync<T>(string url, object input)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, input).ConfigureAwait(false);
            return await ParseHttpResponse<T>(response).ConfigureAwait(false);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            exception.Redirect();
            return default!;
        }
    }

    /// <summary>
    /// Http implementation for the PutAsJsonAsync.
    /// </summary>
    /// <param name="url">Url to put to.</param>
    /// <param name="input">Object to put.</param>
    /// <typeparam name="T">The object to be received.</typeparam>
    /// <returns>A task.</returns>
    private async Task<T> PutAndReceiveJsonAsync<T>(string url, object input)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync(url, input).ConfigureAwait(false);
            return await ParseHttpResponse<T>(response).ConfigureAwait(false);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            exception.Redirect();
            return default!;
        }
    }

    /// <summary>
    /// Parses the response from a http request.
    /// </summary>
    /// <param name="response">The http response message.</param>
    /// <typeparam name="T">The object to be received.</typeparam>
    /// <returns>A task.</returns>
    private async Task<T> ParseHttpResponse<T>(HttpResponseMessage response)
    {
        // A success status is read straight into T. A body of JSON null still gives null here,
        // despite the null-forgiving operator, so callers must check.
        if (response.IsSuccessStatusCode)
        {
            return (await response.Content.ReadFromJsonAsync<T>().ConfigureAwait(false))!;
        }

        await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        // Check and Handle Http Errors
        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            var errors = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // These settings change the shared snackbar configuration, so any message shown later
            // also gets the long duration and top-center position.
            _snackbar.Configuration.VisibleStateDuration = 100000;
            _snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            // For 403 the raw response text is shown as an error. For 400 the same text is shown
            // as a warning.
            _snackbar.Add(errors, Severity.Error);
        }
        else if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            var errors = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            _snackbar.Configuration.VisibleStateDuration = 100000;
            _snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            _snackbar.Add(errors, Severity.Warning);
        }
        else if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // On 401 no message is shown; the body is read as T instead. This is how RefreshToken
            // gets an AuthResponseDto back from a rejected refresh. A 401 body that is empty or
            // not JSON for T gives the default value.
            try
            {
                return (await response.Content.ReadFromJsonAsync<T>().ConfigureAwait(false))!;
            }
            catch (JsonException)
            {
                return default!;
            }
        }
        else
        {
            // Any other failure shows only a generic message, and the response body is not
            // displayed.
            _snackbar.Configuration.VisibleStateDuration = 100000;
            _snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            _snackbar.Add("ERROR!", Severity.Error);
        }
        // Every unsuccessful path except 401 ends here. Reference types come back as null and bool
        // as false, so IsActive and IsUserAllowedToSeeIssue report false on any server error.
        return default!;
    }
    #endregion

    #region Projects Http requests

    /// <summary>
    /// Http request for project search.
    /// </summary>
    /// <param name="input">The query input.</param>
    /// <returns>A list of projects.</returns>
    public async Task<IEnumerable<ProjectDTO>?> SearchProjects(PagedProjectDto input)
    {
        // Skip and Take use the invariant culture so numbers never carry locale separators. For
        // example, SkipCount 20 and TakeCount 10 give "...?Search=&Skip=20&Take=10". A null search
        // is sent as an empty value, not left out.
        var queryStrings = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Search"] = input.Search ?? "",
            ["Skip"] = input.SkipCount.ToString(CultureInfo.InvariantCulture),
            ["Take"] = input.TakeCount.ToString(CultureInfo.InvariantCulture)
        };
        return await GetFromJsonAsync<IEnumerable<ProjectDTO>>(QueryHelpers
                .AddQueryString("Project/SearchProjects", queryStrings))
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<ProjectDTO>?> SearchFilteredProjects(PagedProjectDto input)
    {
        var queryStrings = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Search"] = input.Search ?? "",
            ["Skip"] = input.SkipCount.ToString(CultureInfo.InvariantCulture),
            ["Take"] = input.TakeCount.ToString(CultureInfo.InvariantCulture)
        };
        return await GetFromJsonAsync<IEnumerable<ProjectDTO>>(QueryHelpers
                .AddQueryString("Project/SearchFilteredProjects", queryStrings))
            .ConfigureAwait(false);
    }
    public async Task<IEnumerable<ProjectDTO>?> SearchAssignedProjects(PagedProjectDto input)
    {
        var queryStrings = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Search"] = input.Search ?? "",
            ["Skip"] = input.SkipCount.ToString(CultureInfo.InvariantCulture),
            ["Take"] = input.TakeCount.ToString(CultureInfo.InvariantCulture)
        };
        return await GetFromJsonAsync<IEnumerable<ProjectDTO>>(QueryHelpers
            .AddQueryString("Project/SearchAssignedProjects", queryStrings)).ConfigureAwait(false);
    }

    public async Task<IEnumerable<ProjectDTO>?> GetProjects()
    {
        return await GetFromJsonAsync<IEnumerable<ProjectDTO>>("Project/Projects").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request for project versions.
    /// </summary>
    /// <param name="projectKey"></param>
    /// <returns>A list of versions.</returns>
    public async Task<IEnumerable<ProjectVersionDto>?> GetProjectVersions(string projectKey)
    {
        return await GetFromJsonAsync<IEnumerable<ProjectVersionDto>>($"Project/ProjectVersions/{projectKey}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request and project epics.
    /// </summary>
    /// <param name="projectKey"></param>
    /// <returns>A list of epics.</returns>
    public async Task<IEnumerable<IssuesDto>?> GetProjectEpics(string projectKey)
    {
        return await GetFromJsonAsync<IEnumerable<IssuesDto>>($"Project/Epics/{projectKey}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request for single project.
    /// </summary>
    /// <param name="projectKey"></param>
    /// <returns>The project.</returns>
    public async Task<ProjectDTO?> GetProject(string projectKey)
    {
        return await GetFromJsonAsync<ProjectDTO>($"Project/{projectKey}").ConfigureAwait(false);
    }

    public async Task<IEnumerable<GroupingPossibilitiesDto>?> GroupingPossibilities(string projectKey)
    {
        return await GetFromJsonAsync<IEnumerable<GroupingPossibilitiesDto>>($"Project/GroupingPossibilities/{projectKey}").ConfigureAwait(false);
    }

    public async Task<IEnumerable<ProjectStatusDto>?> ProjectStatuses(string projectId)
    {
        // The response is read as a List, which the caller receives through the IEnumerable return
        // type.
        return await GetFromJsonAsync<List<ProjectStatusDto>>($"Project/ProjectStatuses/{projectId}")
            .ConfigureAwait(false);
    }

    #endregion

    #region Issues Http requests

    /// <summary>
    /// Http request to UpdateIssue.
    /// </summary>
    /// <param name="issue"></param>
    /// <returns>The updated issue.</returns>
    public async Task<ResponseResult<IssuesDto>> UpdateIssue(IssuesDto issue)
    {
        return await PostAndReceiveJsonAsync<ResponseResult<IssuesDto>>("Issue/UpdateIssue", issue).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to TransitionTo an issue.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <param name="transitionId"></param>
    /// <returns>The updated issue.</returns>
    public async Task<ResponseResult<IssuesDto>> TransitionTo(string issueKey, string transitionId)
    {
        // The transition is requested with a GET, and the resulting issue comes back in a
        // ResponseResult.
        return await GetFromJsonAsync<ResponseResult<IssuesDto>>($"Issue/{issueKey}/Transition/{transitionId}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to create an issue.
    /// </summary>
    /// <param name="createIssue"></param>
    /// <returns>The new created issue.</returns>
    public async Task<ResponseResult<IssuesDto>> CreateIssue(CreateIssueDto createIssue)
    {
        return await PostAndReceiveJsonAsync<ResponseResult<IssuesDto>>("Issue/CreateIssue", createIssue).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to get all issues for project.
    /// </summary>
    /// <param name="projectKey"></param>
    /// <param name="incomingVersions"></param>
    /// <returns>A list of Issues.</returns>
    public async Task<IEnumerable<IssuesDto>?> GetIssuesForProject(string projectKey, IEnumerable<string> incomingVersions)
    {
        // The version names travel as a JSON array in the POST body, not in the query string.
        return await PostAndReceiveJsonAsync<IEnumerable<IssuesDto>>($"Issue/IssuesForProject/{projectKey}", incomingVersions).ConfigureAwait(false);
    }
    /// <summary>
    /// Http request to get an issue.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <returns>The issue.</returns>
    public async Task<IssuesDto?> GetIssue(string issueKey)
    {
        return await GetFromJsonAsync<IssuesDto>($"Issue/{issueKey}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to get issue types.
    /// </summary>
    /// <param name="projectKey"></param>
    /// <returns>A collection with issueTypes.</returns>
    public async Task<IEnumerable<IssueTypeDto>?> GetIssueTypes(string projectKey)
    {
        return await GetFromJsonAsync<IEnumerable<IssueTypeDto>>($"Issue/{projectKey}/IssueTypes").ConfigureAwait(false);
    }

    public async Task<bool> IsUserAllowedToSeeIssue(string issueKey)
    {
        return await GetFromJsonAsync<bool>($"Issue/{issueKey}/IsUserAllowedToSeeIssue").ConfigureAwait(false);
    }

    public async Task<IEnumerable<IssuesDto>?> SearchIssues(string search, int skip, int take, string projectKey)
    {
        // This dictionary ignores key case, unlike the project searches. The keys here are all
        // distinct, so the comparer does not change which parameters are sent.
        var queryStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Search"] = search ?? "",
            ["Skip"] = skip.ToString(CultureInfo.InvariantCulture),
            ["Take"] = take.ToString(CultureInfo.InvariantCulture),
            ["projectKey"] = projectKey
        };
        return await GetFromJsonAsync<IEnumerable<IssuesDto>>(QueryHelpers.AddQueryString("Issue/Search", queryStrings)).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to get all issue priorities.
    /// </summary>
    /// <returns>All priorities</returns>
    public async Task<IEnumerable<PriorityDto>?> GetPriorities()
    {
        return await GetFromJsonAsync<IEnumerable<PriorityDto>>("Issue/Priorites").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to upload an image.
    /// </summary>
    /// <param name="fileChunk"></param>
    /// <returns>A path to the uploaded image.</returns>
    public async Task<ResponseResult<string>> UploadFileChunk(FileChunk fileChunk)
    {
        // Each call sends a single FileChunk. Larger uploads are split into chunks by the caller.
        return await PostAndReceiveJsonAsync<ResponseResult<string>>("Issue/UploadImage", fileChunk).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to update a user of an issue.
    /// </summary>
    /// <param name="user"></param>
    /// <param name="issueKey"></param>
    /// <param name="variant"></param>
    /// <returns>The updated issue.</returns>
    public async Task<ResponseResult<IssuesDto>> UpdateIssueUsers(UserDTO user, string issueKey, string variant)
    {
        return await PostAndReceiveJsonAsync<ResponseResult<IssuesDto>>($"Issue/{issueKey}/UpdateUser/{variant}", user).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to AddAttachments.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <param name="attachmentInfo"></param>
    /// <returns>A list of attachments.</returns>
    public async Task<IEnumerable<AttachmentsDto>?> AddAttachments(string issueKey, IEnumerable<UploadAttachmentInfoDto> attachmentInfo)
    {
        return await PostAndReceiveJsonAsync<IEnumerable<AttachmentsDto>>($"Issue/AddAttachment/{issueKey}", attachmentInfo).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to UpdateDescription of an issue.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <param name="content"></param>
    /// <returns>The updated issue.</returns>
    public async Task<IssuesDto?> UpdateDescription(string issueKey, string content)
    {
        // The content string is serialized as JSON, so the server receives a quoted JSON string
        // literal rather than raw text.
        return await PostAndReceiveJsonAsync<IssuesDto?>($"Issue/{issueKey}/Description/Update", content).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to RemoveAttachment of an issue.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <param name="attachmentId"></param>
    /// <returns>A list of attachments.</returns>
    public async Task<IEnumerable<AttachmentsDto>?> RemoveAttachment(string issueKey, int attachmentId)
    {
        return await DeleteFromJsonAsync<IEnumerable<AttachmentsDto>?>($"Issue/RemoveAttachment/{issueKey}/{attachmentId}").ConfigureAwait(false);
    }
    /// <summary>
    /// Http request to DownloadAttachment of an issue.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <param name="attachmentId"></param>
    /// <returns>The downloaded attachment.</returns>
    public async Task<DownloadAttachmentDto?> DownloadAttachment(string issueKey, int attachmentId)
    {
        return await GetFromJsonAsync<DownloadAttachmentDto?>($"Issue/DownloadAttachment/{issueKey}/{attachmentId}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to GetIssueAttachments.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <returns>A list of attachments.</returns>
    public async Task<IEnumerable<AttachmentsDto>?> GetIssueAttachments(string issueKey)
    {
        return await GetFromJsonAsync<IEnumerable<AttachmentsDto>?>($"Issue/{issueKey}/Attachments").ConfigureAwait(false);
    }

    #endregion

    #region Companies Http requests

    /// <summary>
    /// Http request to sign up a company.
    /// </summary>
    /// <param name="company"></param>
    /// <returns>The registered company.</returns>
    public async Task<ResponseResult<CompanyDto>> RegisterCompany(RegisterCompanyDto company)
    {
        // This route keeps its trailing slash, as does Company/Companies/.
        return await PostAndReceiveJsonAsync<ResponseResult<CompanyDto>>("Company/RegisterCompany/", company).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to search for companies.
    /// </summary>
    /// <param name="searchDto"></param>
    /// <returns>A list of companies.</returns>
    public async Task<IEnumerable<CompanyDto>?> CompanySearch(SearchDto searchDto)
    {
        var queryStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Search"] = searchDto.Search ?? "",
            ["Skip"] = searchDto.SkipCount.ToString(CultureInfo.InvariantCulture),
            ["Take"] = searchDto.TakeCount.ToString(CultureInfo.InvariantCulture)
        };
        return await GetFromJsonAsync<IEnumerable<CompanyDto>>(QueryHelpers.AddQueryString("Company/CompanySearch", queryStrings)).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to refresh data for a company.
    /// </summary>
    /// <param name="companyId"></param>
    /// <returns>The refreshed company.</returns>
    public async Task<CompanyDto?> RefreshCompany(int companyId)
    {
        return await GetFromJsonAsync<CompanyDto>($"Company/{companyId}/Refresh").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to check if a user is registered in a company tree.
    /// </summary>
    /// <param name="email"></param>
    /// <returns>A result state.</returns>
    public async Task<ResponseResult> CheckIfUserExistInCompany(string email)
    {
        var queryStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Email"] = email
        };
        return await GetFromJsonAsync<ResponseResult>(QueryHelpers.AddQueryString("Company/CheckIfUserExistInCompany", queryStrings)).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to get all companies.
    /// </summary>
    /// <returns>A list with companies.</returns>
    public async Task<IEnumerable<CompanyDto>?> Companies()
    {
        return await GetFromJsonAsync<IEnumerable<CompanyDto>>("Company/Companies/").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to get a single company.
    /// </summary>
    /// <param name="companyId"></param>
    /// <returns>The company.</returns>
    public async Task<CompanyDto?> GetCompany(int companyId)
    {
        return await GetFromJsonAsync<CompanyDto>($"Company/{companyId}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to remove a user from a company.
    /// </summary>
    /// <param name="companyId"></param>
    /// <param name="user"></param>
    /// <returns>The removed user.</returns>
    public async Task<ResponseResult<UserDTO>> RemoveUserFromCompany(int companyId, UserDTO user)
    {
        return await PostAndReceiveJsonAsync<ResponseResult<UserDTO>>($"Company/{companyId}/RemoveUser", user).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to update Company information.
    /// </summary>
    /// <param name="company"></param>
    /// <returns>The updated company.</returns>
    public async Task<ResponseResult<CompanyDto>> UpdateCompanyInfo(CompanyDto company)
    {
        return await PutAndReceiveJsonAsync<ResponseResult<CompanyDto>>("Company/UpdateCompanyInfo", company).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to update a company user.
    /// </summary>
    /// <param name="editCustomer"></param>
    /// <returns>The updated user.</returns>
    public async Task<ResponseResult<UserDTO>> UpdateCompanyUser(UserDTO editCustomer)
    {
        return await PutAndReceiveJsonAsync<ResponseResult<UserDTO>>("Company/UpdateUser", editCustomer).ConfigureAwait(false);
    }
    /// <summary>
    /// Http request to delete a company.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>The deleted company.</returns>
    public async Task<ResponseResult<CompanyDto>> DeleteCompany(int id)
    {
        return await DeleteFromJsonAsync<ResponseResult<CompanyDto>>($"Company/{id}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to remove a project.
    /// </summary>
    /// <param name="projectId"></param>
    /// <param name="companyId"></param>
    /// <returns>The removed project.</returns>
    public async Task<ResponseResult<ProjectDTO>> RemoveCompanyProject(string projectId, int companyId)
    {
        // Removing a project from a company is requested with a GET, not a DELETE.
        return await GetFromJsonAsync<ResponseResult<ProjectDTO>>($"Company/{companyId}/project/{projectId}").ConfigureAwait(false);
    }

    #endregion

    #region Comment Http requests

    /// <summary>
    /// Http request to create a comment.
    /// </summary>
    /// <param name="comment"></param>
    /// <returns>A list of comments.</returns>
    public async Task<IEnumerable<CommentDto>?> CreateComment(CreateCommentDto comment)
    {
        return await PostAndReceiveJsonAsync<IEnumerable<CommentDto>?>("Issue/CreateComment", comment).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to remove a comment.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <param name="commentId"></param>
    /// <returns>A list of comments.</returns>
    public async Task<IEnumerable<CommentDto>?> RemoveComment(string issueKey, string commentId)
    {
        // The comment routes start with lowercase "issue". The other issue routes use "Issue".
        return await DeleteFromJsonAsync<IEnumerable<CommentDto>?>($"issue/{issueKey}/RemoveComment/{commentId}").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to update a comment.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="comment"></param>
    /// <returns>A list of comments.</returns>
    public async Task<IEnumerable<CommentDto>?> UpdateComment(string key, CommentDto comment)
    {
        return await PutAndReceiveJsonAsync<IEnumerable<CommentDto>?>($"issue/{key}/UpdateComment", comment).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to GetIssueComments.
    /// </summary>
    /// <param name="issueKey"></param>
    /// <returns>A list of comments.</returns>
    public async Task<IEnumerable<CommentDto>?> GetIssueComments(string issueKey)
    {
        return await GetFromJsonAsync<IEnumerable<CommentDto>?>($"issue/{issueKey}/GetComments").ConfigureAwait(false);
    }

    #endregion

    #region Auth and User Http requests
    
    /// <summary>
    /// Http request if user is active.
    /// </summary>
    /// <returns>A bool.</returns>
    public async Task<bool> IsActive()
    {
        // Any failure comes back as false through ParseHttpResponse, so false can also mean the
        // request failed.
        return await GetFromJsonAsync<bool>("Account/IsActive").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to login with bearer token.
    /// </summary>
    /// <param name="userForAuthentication"></param>
    /// <returns>A result of the login.</returns>
    public async Task<AuthResponseDto> Login(LoginModelDTO userForAuthentication)
    {
        // Login calls HttpClient directly instead of going through ParseHttpResponse. A failed
        // login therefore shows no snackbar message, and the caller decides how to report it.
        var content = new StringContent(JsonSerializer.Serialize(userForAuthentication), System.Text.Encoding.UTF8,
            "application/json");
        var authResult = await _httpClient.PostAsync("Account/login", content).ConfigureAwait(false);
        var authContent = await authResult.Content.ReadAsStringAsync().ConfigureAwait(false);
        // The body is deserialized before the status check, so a rejected login still returns the
        // server's error fields. Property names are matched case-insensitively. A body that is not
        // valid JSON throws here.
        var result = JsonSerializer.Deserialize<AuthResponseDto>(authContent,
                         new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                     ?? new AuthResponseDto();
        if (!authResult.IsSuccessStatusCode)
        {
            // On failure nothing in storage or in the headers is touched, so any earlier session
            // state stays as it was.
            return result;
        }
        
        // The stored ProjectKey is cleared before the new tokens are saved, so a newly signed-in
        // user does not start in the previous session's project.
        await _localStorage.RemoveItemAsync("ProjectKey").ConfigureAwait(false);
        
        await _localStorage.SetItemAsync("authToken", result.Token).ConfigureAwait(false);
        await _localStorage.SetItemAsync("refreshToken", result.RefreshToken).ConfigureAwait(false);
        ((ApiAuthenticationStateProvider)_authenticationStateProvider).NotifyUserAuthentication(result.Token!);
        // After this, every later request on the shared client carries the new token.
        _httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("bearer", result.Token);
        // The caller gets only a success flag. The tokens live in local storage and in the client
        // header.
        return new AuthResponseDto {ReturnState = true};
    }

    /// <summary>
    /// Http request to refresh tokens.
    /// </summary>
    /// <returns>A string.</returns>
    public async Task<string> RefreshToken()
    {
        // Without a stored access token, this returns an empty string without contacting the
        // server and without navigating.
        var token = await _localStorage.GetItemAsync<string>("authToken").ConfigureAwait(false);
        if(string.IsNullOrEmpty(token))
        {
            return string.Empty;
        }
        var refreshToken = await _localStorage.GetItemAsync<string>("refreshToken").ConfigureAwait(false);
        var refreshModel = new RefreshTokenDto
        {
            Token = token,
            RefreshToken = refreshToken,
        };
        // The request goes through PostAndReceiveJsonAsync, so a 401 reply is still parsed into
        // AuthResponseDto. Other failures yield null after a snackbar message.
        var refreshResult = await PostAndReceiveJsonAsync<AuthResponseDto>("token/refresh", refreshModel).ConfigureAwait(false);
        // Both a null result and a result without a token send the user to the login page.
        if (refreshResult?.Token == null)
        {
            _navigation.NavigateTo("/Login");
        }
        else
        {
            // Both tokens are replaced together, because a refresh token is paired with the access
            // token it was issued with.
            await _localStorage.SetItemAsync<string?>("authToken", refreshResult.Token).ConfigureAwait(false);
            await _localStorage.SetItemAsync<string?>("refreshToken", refreshResult.RefreshToken).ConfigureAwait(false);
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("bearer", refreshResult.Token);
            return refreshResult.Token;
        }
        _navigation.NavigateTo("/Login");
        return string.Empty;
    }

    /// <summary>
    /// Http request to logout and navigate user back to Login page
    /// </summary>
    public async Task Logout()
    {
        // All three stored keys are removed before the state provider is told about the logout, so
        // nothing still in storage can restore the session.
        await _localStorage.RemoveItemAsync("authToken").ConfigureAwait(false);
        await _localStorage.RemoveItemAsync("refreshToken").ConfigureAwait(false);
        await _localStorage.RemoveItemAsync("ProjectKey").ConfigureAwait(false);

        ((ApiAuthenticationStateProvider)_authenticationStateProvider).NotifyUserLogout();

        // Clearing the header makes every later request on the shared client anonymous.
        _httpClient.DefaultRequestHeaders.Authorization = null;
        _navigation.NavigateTo("/Login");
    }

    /// <summary>
    /// Http request to get the user information for the current user.
    /// </summary>
    /// <returns>The user.</returns>
    public async Task<UserDTO?> GetMe()
    {
        return await GetFromJsonAsync<UserDTO?>("Account/Me").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to Activate user.
    /// </summary>
    /// <param name="user"></param>
    /// <returns>The user.</returns>
    public async Task<ResponseResult<UserDTO>> ActivateAndAssignUser(UserDTO user)
    {
        return await PostAndReceiveJsonAsync<ResponseResult<UserDTO>>("Account/ActivateAndAssign", user).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to reset user password.
    /// </summary>
    /// <param name="reset"></param>
    /// <returns>A result state.</returns>
    public async Task<ResponseResult> ResetPassword(ResetDto reset)
    {
        return await PostAndReceiveJsonAsync<ResponseResult>("Account/ResetPassword", reset).ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to register a user.
    /// </summary>
    /// <param name="resetPassword"></param>
    /// <returns>A result state.</returns>
    public async Task<ResponseResult> RegisterUser(RegisterUser resetPassword)
    {
        return await PostAndReceiveJsonAsync<ResponseResult>("Account/RegisterUser", resetPassword).ConfigureAwait(false);
    }

    /// <summary>
    /// Invite user to AnswerHub.
    /// </summary>
    /// <param name="user"></param>
    /// <returns>A result state.</returns>
    public async Task<ResponseResult> InviteUser(RegisterModelDto user)
    {
        return await PostAndReceiveJsonAsync<ResponseResult>("Account/InviteUser", user).ConfigureAwait(false);
    }


    /// <summary>
    /// Http request to search users.
    /// </summary>
    /// <param name="pagedUserDto"></param>
    /// <returns>A list with users.</returns>
    public Task<IEnumerable<UserDTO>?> SearchUsers(PagedUserDto pagedUserDto)
    {
        // If pagedUserDto is null, every parameter is sent as an empty value instead of throwing.
        // A CompanyId of 3 with Skip 0 and Take 25 gives "CompanyId=3&Skip=0&Take=25".
        var queryStrings = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Search"] = pagedUserDto?.Search ?? "",
            ["CompanyId"] = pagedUserDto?.CompanyId.ToString(CultureInfo.InvariantCulture) ?? "",
            ["Skip"] = pagedUserDto?.SkipCount.ToString(CultureInfo.InvariantCulture) ?? "",
            ["Take"] = pagedUserDto?.TakeCount.ToString(CultureInfo.InvariantCulture) ?? ""
        };
        // The task is returned without awaiting it, so errors and the
        // AccessTokenNotAvailableException handling still happen inside GetFromJsonAsync.
        return GetFromJsonAsync<IEnumerable<UserDTO>>(QueryHelpers.AddQueryString("User/SearchUsers", queryStrings));
    }

    /// <summary>
    /// Http request to get all inactive users.
    /// </summary>
    ///<returns>A list with users.</returns>
    public async Task<IEnumerable<UserDTO>?> InactiveUsers()
    {
        return await GetFromJsonAsync<IEnumerable<UserDTO>>("User/InactiveUsers").ConfigureAwait(false);
    }

    /// <summary>
    /// Http request to get roles.
    /// </summary>
    /// <returns>A list of roles.</returns>
    public async Task<IEnumerable<RoleDto>?> GetRoles()
    {
        return await GetFromJsonAsync<IEnumerable<RoleDto>>("User/Roles").ConfigureAwait(false);
    }

    #endregion
}
