/*
 * Code-behind for the app bar: it loads the current user and the project list on init, lets the
 * user pick a project through an autocomplete, and sends that project and its issues to the Fluxor
 * store. Issue search filters the issues already held in the store rather than calling the
 * backend. Picking an issue goes to the Kanban page with a selectedIssue query parameter. After
 * each render, the shown project is re-read from the store.
 */
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Custom.Search;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Store.Features.Issue.Actions.Set;
using CustomerPortal.Client.Store.Features.Project.Actions.Set;
using CustomerPortal.Client.Store.State;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Extensions;
using MudBlazor;
using Fluxor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;

namespace CustomerPortal.Client.Shared.Menu;

public partial class AppBar : ComponentWithTranslations
{
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }
    [Inject] private IJSInProcessRuntime Js { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IState<IssuesState> IssueState { get; set; }
    [Inject] private IState<ProjectState> ProjectState { get; set; }
    [Inject] private IDispatcher Dispatcher { get; set; }

    [Inject] private IBackendService Backend { get; set; }

    [Parameter] public string DataVariant { get; set; } = string.Empty;
    private CustomAutoComplete<IssuesDto> SearchIssueRef { get; set; }
    private CustomAutoComplete<ProjectDTO> SearchProjectRef { get; set; }
    private ProjectDTO Value { get; set; } = new ProjectDTO();
    private IEnumerable<string> SelectedVersions { get; set; } = new List<string>();
    private UserDTO Me { get; set; }
    public bool HideText { get; set; } = false;
    public int ExpandedWidth { get; set; } = 200;
    public IEnumerable<ProjectDTO>? Projects { get; set; }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // After the first render only, the store's current project is cleared by dispatching
            // null.
            Dispatcher.Dispatch(new SetProjectAction(null));
        }

        // Value follows the store only when it holds a project; a null leaves the previous Value
        // in place.
        if (ProjectState.Value.CurrentProject != null)
        {
            Value = ProjectState.Value.CurrentProject;
        }
        base.OnAfterRender(firstRender);
    }

    protected override async Task OnInitializedAsync()
    {
        // The calls run one after the other, so Projects stays null until both finish.
        Me = await Backend.GetMe();
        Projects = await Backend.GetProjects();
        await base.OnInitializedAsync();
    }

    private void Expand(bool isOpen)
    {
        // A synchronous in-process JS call that passes the open state and the selector of the
        // search autocomplete element.
        Js.InvokeVoid("extensions.ExpandedWidth", isOpen, "#SearchAutoComplete");
    }

    private void ChangeIcon()
    {
    }

    private void AddProject(ProjectDTO project)
    {
        if (project is null)
            return;
        Value = project;
        Dispatcher.Dispatch(new SetProjectAction(project));
        // This runs after the project is set and is keyed by the project's Key, which is asserted
        // non-null here.
        Dispatcher.Dispatch(new SetIssuesAction(project.Key!));
    }

    private async Task<IEnumerable<ProjectDTO>?> ProjectSearch(InfiniteSearchState state)
    {

        // Infinite-scroll paging: StartIndex becomes the skip count with 20 per page, null text
        // searches for an empty string, and a null result becomes an empty list.
        var data = await Backend.SearchAssignedProjects(new PagedProjectDto
        {
            Search = state.Text ?? "",
            SkipCount = state.StartIndex,
            TakeCount = 20,
        });

        return data ?? new List<ProjectDTO>();
    }
    /// <summary>
    /// Fetches up to 200 matches from offset zero and may return null.
    /// </summary>
    private async Task<IEnumerable<ProjectDTO>?> ProjectSearch(string search)
    {
        var data = await Backend.SearchAssignedProjects(new PagedProjectDto
        {
            Search = search,
            SkipCount = 0,
            TakeCount = 200,
        });

        return data;
    }
    private async Task<IEnumerable<IssuesDto>> SearchIssues(string arg)
    {
        if (IssueState.Value.CurrentIssues is null)
            return new List<IssuesDto>();

        // A copy, so RemoveAll below leaves the store's collection untouched.
        var issues = new List<IssuesDto>(IssueState.Value.CurrentIssues);

        // Issues whose type is named "Epic" are dropped; issues with a null IssueType are kept.
        issues.RemoveAll(x => x.IssueType?.Name == "Epic");

        return issues.AsQueryable().Search(new[] {"Key", "Summary"}, arg);
    }

    private void OpenIssue(IssuesDto issue)
    {
        if (issue is null)
            return;
        // If the URI already carries selectedIssue, nothing happens, even for a different issue.
        if (NavigationManager.Uri.Contains("selectedIssue", StringComparison.Ordinal))
        {
            return;
        }
        // Builds a relative URI, e.g. key "ABC-1" gives "Kanban?selectedIssue=ABC-1"; a null key
        // gives an empty value.
        NavigationManager.NavigateTo(QueryHelpers.AddQueryString("Kanban", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["selectedIssue"] = issue.Key ?? "" }), forceLoad: false);
    }

    private void ClearProject()
    {
        // These calls are not awaited, and they are skipped while the component reference is
        // unbound.
        SearchProjectRef?.Ref?.ClearAsync();
        SearchProjectRef?.Ref?.FocusAsync();
    }
}
