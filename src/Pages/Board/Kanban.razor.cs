/*
 * Code-behind for the Kanban board page. It takes issues, statuses and versions from Fluxor store
 * state on first render, subscribes to their changes and asks the store to reload the current
 * project's issues. The issue list is grouped either by epic or by component, with the chosen mode
 * kept in browser local storage under "Grouping". Clicking a card only adds a selectedIssue query
 * parameter, and OnParametersSetAsync reacts to that parameter by opening the issue dialog and
 * applying any status move chosen in it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Extensions;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Components.Dialog.Issue;
using CustomerPortal.Client.Components.Layout;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using CustomerPortal.Client.Store.Features.Issue.Actions.Update;
using CustomerPortal.Client.Store.State;
using Fluxor;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;

namespace CustomerPortal.Client.Pages.Board;

[Authorize(Roles = "SuperAdmin, Admin, User")]
[Route("/Kanban")]
public partial class Kanban : ComponentWithTranslations
{
    [Inject] ILocalStorageService localStorage { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    /// <summary>
    /// Group headers for the board. It is rebuilt from scratch on every UpdateGrouping call, so the
    /// Expanded flags set by ToggleGroupExpansion last only until the next regrouping.
    /// </summary>
    protected List<GroupingPossibilitiesDto> Grouping { get; private set; } = new List<GroupingPossibilitiesDto>();
    bool IsOpen { get; set; } = true;
        
    [Inject] public IState<IssuesState> IssueState { get; set; } = default!;
    [Inject] public IState<StatusState> StatusState { get; set; } = default!;
    [Inject] public IState<VersionState> VersionState { get; set; } = default!;
    [Inject] public IState<ProjectState> ProjectState { get; set; } = default!;
    
    [Inject] private CustomerPortal.Client.Service.HttpInterceptorService Interceptor { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IBackendService Backend { get; set; } = default!;
    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] protected IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Number of visible non-epic issues that fall into no group. UpdateGrouping sets it.
    /// </summary>
    public int AloneIssueCount { get; set; } = 0;
    
    [SupplyParameterFromQuery(Name = "selectedIssue")]
    [Parameter] public string SelectedIssue { get; set; } = default!;
    protected IEnumerable<IssuesDto>? Issues { get; private set; }
    protected IEnumerable<ProjectVersionDto> Versions { get; set; } = new List<ProjectVersionDto>();
    /// <summary>
    /// Null means no version filter is applied.
    /// </summary>
    protected ProjectVersionDto? Version { get; set; } = null!;
    /// <summary>
    /// 0 groups by epic. Any other value groups by component.
    /// </summary>
    protected int SelectedGrouping { get; set; } = 0;

    protected IEnumerable<ProjectStatusDto> AllowedStatuses { get; private set; } = new List<ProjectStatusDto>();

    protected override async Task OnInitializedAsync()
    {
        Interceptor.RegisterEvent();
        StateHasChanged();
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The current store values are copied first, because StateChanged fires only on later
            // changes.
            if (StatusState.Value.CurrentStatus != null)
            {
                AllowedStatuses = StatusState.Value.CurrentStatus;
            }

            if (VersionState.Value.CurrentVersions != null)
            {
                Versions = VersionState.Value.CurrentVersions;
            }

            if (IssueState.Value.CurrentIssues != null)
            {
                Issues = IssueState.Value.CurrentIssues;
            }

            // The handlers are subscribed before UpdateIssueAction is dispatched, so the reloaded
            // issues reach IssueChanged. Dispose removes these same three handlers.
            StatusState.StateChanged += StatusChanged;
            VersionState.StateChanged += VersionChanged;
            IssueState.StateChanged += IssueChanged;
            // Restores the grouping mode saved by the last UpdateGrouping call, which then writes
            // it back.
            UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
            StateHasChanged();
            if (ProjectState.Value.CurrentProject?.Key is not null)
            {
                Dispatcher.Dispatch(new UpdateIssueAction(ProjectState.Value.CurrentProject.Key));
            }
        }

        await base.OnAfterRenderAsync(firstRender);
    }
    

    protected override async Task OnParametersSetAsync()
    {
        await Js.InvokeVoidAsync("console.log", "");
        if (!string.IsNullOrEmpty(SelectedIssue))
        {
            var currentPath = NavigationManager.Uri;
            // The issue key is everything after the last '=' in the URI, so
            // ".../Kanban?selectedIssue=ABC-12" gives "ABC-12", not the bound SelectedIssue value.
            int indexOfEquals = NavigationManager.Uri.LastIndexOf("=", StringComparison.Ordinal) + 1;
            string issueKey = currentPath[indexOfEquals..];
            DialogOptions options = new DialogOptions()
                {
                    FullWidth = true,
                    MaxWidth = MaxWidth.Large,
                    BackdropClick = true,
                    CloseOnEscapeKey = false,
                };

            DialogParameters<TargetedIssue> parameters = new DialogParameters<TargetedIssue>(){
                {x => x.IssueKey, issueKey},
                {x => x.AllowedStatuses, AllowedStatuses}
            };
            
            var dialog = await Dialog.ShowAsync<TargetedIssue>("", parameters, options);
            DialogResult? result = await dialog.Result;
            
            // Only a MovedTransitionDto result changes anything. Other results and cancelled
            // dialogs leave the board untouched.
            if (!result!.Canceled)
            {
                var data = result.Data;
                if (data is MovedTransitionDto transitionDto)
                {
                    // The key match is ordinal, so it is case-sensitive. If the card is not in the
                    // current (possibly version-filtered) list, the backend call still runs but
                    // nothing is moved locally.
                    var issue = Issues?.FirstOrDefault(x => string.Equals(x.Key, issueKey, StringComparison.Ordinal));
                    var previousStatusId = issue?.Status.Id;
                    if (issue != null)
                    {
                        // The card's status is changed in place before the backend call, so the
                        // card moves columns at once. On success the list is replaced by the
                        // refetched project issues; a refused move puts the card back.
                        issue.Status.Id = transitionDto.StatusId;
                        UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
                        StateHasChanged();
                    }

                    ResponseResult<IssuesDto>? response = await Backend.TransitionTo(issueKey, transitionDto.TransitionId);
                    if (response?.ReturnState == true)
                    {
                        // The refetch passes an empty filter array and replaces Issues directly.
                        // The store is not updated, and no regrouping happens at this point.
                        Issues = await Backend.GetIssuesForProject(response.Result.Project.Key, Array.Empty<string>()).ConfigureAwait(false);
                    }
                    else if (issue != null)
                    {
                        // Restores the status id captured before the move. That value can be null
                        // only if the issue itself was null.
                        issue.Status.Id = previousStatusId;
                        UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
                        StateHasChanged();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Takes the store's new issue list as a whole, which drops any version filter applied by
    /// FilterOnVersion. A null list leaves the grouping as it was.
    /// </summary>
    private async void IssueChanged(object? sender, EventArgs args)
    {
        Issues = IssueState.Value.CurrentIssues!;
        if (Issues == null)
        {
            return;
        }
        UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
        StateHasChanged();
    }

    /// <summary>
    /// A null status list keeps the previous AllowedStatuses, but the grouping is still rebuilt.
    /// </summary>
    private async void StatusChanged(object? sender, EventArgs args)
    {
        if (StatusState.Value.CurrentStatus != null)
        {
            AllowedStatuses = StatusState.Value.CurrentStatus;
        }
        UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
        StateHasChanged();
    }

        
    /// <summary>
    /// Clears the selected version whenever the version list changes, because the old selection may
    /// no longer be offered.
    /// </summary>
    private void VersionChanged(object? sender, EventArgs args)
    {
        Version = null;
        if (VersionState.Value.CurrentVersions != null)
        {
            Versions = VersionState.Value.CurrentVersions;
        }
        StateHasChanged();
    }
    
    /// <summary>
    /// Opens a card only by navigation. The selectedIssue query value then reaches SelectedIssue,
    /// and OnParametersSetAsync shows the dialog. While the URI already carries selectedIssue,
    /// further clicks are ignored.
    /// </summary>
    protected void OpenDialog(IssuesDto issue)
    {
        if (NavigationManager.Uri.Contains("selectedIssue", StringComparison.Ordinal))
        {
            return;
        }
        var currentQueryParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["selectedIssue"] = issue.Key ?? "" };
        NavigationManager.NavigateTo(QueryHelpers.AddQueryString("Kanban", currentQueryParameters), false);
    }
    
    
    /// <summary>
    /// Version autocomplete search. It matches arg against the Name property through the Search
    /// extension and turns a null result into an empty list.
    /// </summary>
    private async Task<IEnumerable<ProjectVersionDto>> GetVersions(string arg)
    {
        await Task.Yield();
        if (Versions == null)
        {
            return new List<ProjectVersionDto>();
        }
        return Versions.AsQueryable().Search(new []{ "Name" }, arg)?.ToList() ?? new List<ProjectVersionDto>();
    }

    /// <summary>
    /// Removing a handler that was never added is harmless for C# events, so this is fine even if
    /// the first render never happened.
    /// </summary>
    protected override async void Dispose(bool disposing)
    {
        Interceptor.DisposeEvent();
        IssueState.StateChanged -= IssueChanged;
        StatusState.StateChanged -= StatusChanged;
        VersionState.StateChanged -= VersionChanged;
        base.Dispose(disposing);
    }

    /// <summary>
    /// Epics and components are discovered from the store's full issue list, but the counts use
    /// Issues, which may be version-filtered. A group can therefore show a count of 0. Only issues
    /// whose status id matches an allowed status (ignoring case) are counted.
    /// </summary>
    public async void UpdateGrouping(int grouping = 0)
    {
        Grouping = new List<GroupingPossibilitiesDto>();
        SelectedGrouping = grouping;
        if (Issues == null)
        {
            return;
        }
        if(IssueState.Value.CurrentIssues == null)
        {
            return;
        }

        AloneIssueCount = 0;
        if (grouping == 0)
        {
            foreach (var group in IssueState.Value.CurrentIssues.Where(x => x.IssueType is {Name: "Epic"}))
            {
                // Skips duplicates, so each epic id appears once.
                if (Grouping.TrueForAll(item => !string.Equals(item.Id, group.Id, StringComparison.Ordinal)))
                {
                    Grouping.Add(new GroupingPossibilitiesDto
                    {
                        Id = group.Id,
                        Self = group.Self,
                        Name = group.Summary,
                        Count = Issues.Count(x =>
                            string.Equals(x.Parent?.Id, group.Id, StringComparison.Ordinal) &&
                            (x.IssueType is null || x.IssueType.Name != "Epic") && 
                            AllowedStatuses.Any(s => string.Equals(s.Id, x.Status.Id, StringComparison.OrdinalIgnoreCase)))
                    });
                }
            }
            // In epic mode, the count is the allowed non-epic issues minus everything already
            // counted under an epic. For example, 10 such issues with epics holding 3 and 4 gives
            // 3.
            AloneIssueCount = Issues.Count(x => (x.IssueType is null || x.IssueType.Name != "Epic") && 
                                                AllowedStatuses.Any(s => string.Equals(s.Id, x.Status.Id, StringComparison.OrdinalIgnoreCase))) 
                              - Grouping.Sum(x => x.Count);
        }
        else
        {
            // Issues with a null or empty component list are filtered out here, so the null check
            // below never skips an entry from this query.
            foreach (var issue in IssueState.Value.CurrentIssues.Where(p => p.Components != null && p.Components.Any()).ToList())
            {
                if (issue.Components == null)
                {
                    continue;
                }

                foreach (var component in issue.Components)
                {
                    if (Grouping.TrueForAll(item => !string.Equals(item.Id, component.Id, StringComparison.Ordinal)))
                    {
                        Grouping.Add(new GroupingPossibilitiesDto
                        {
                            Id = component.Id,
                            Self = component.Self,
                            Name = component.Name,
                            Count = Issues.Count(x => x.Components is not null && x.Components.Exists(y =>
                                string.Equals(y.Id, component.Id, StringComparison.Ordinal) &&
                                AllowedStatuses.Any(s =>
                                    string.Equals(s.Id, x.Status.Id, StringComparison.OrdinalIgnoreCase))))
                        });
                    }
                }
            }
            // In component mode, the count is the allowed non-epic issues that have no components
            // at all. It is not derived from the group counts.
            AloneIssueCount = Issues.Count(x => (x.IssueType is null || x.IssueType.Name != "Epic") && 
                                                AllowedStatuses.Any(s => string.Equals(s.Id, x.Status.Id, StringComparison.OrdinalIgnoreCase) && (x.Components == null || !x.Components.Any())));
        }
        
        // Persisted after the rebuild, so every later reader of "Grouping" restores this mode.
        await localStorage.SetItemAsync("Grouping", grouping);
    }

    /// <summary>
    /// Shows the create dialog. If it returns a ResponseResult&lt;IssuesDto&gt;, opens the new
    /// issue in the issue dialog.
    /// </summary>
    private async void OpenCreateIssue()
    {
        DialogParameters<CreateIssue> createParameters = new DialogParameters<CreateIssue>(){{x => x.Project, ProjectState.Value.CurrentProject}};
        DialogOptions options = new DialogOptions
        {
            MaxWidth = MaxWidth.Medium, FullWidth = true, CloseOnEscapeKey = false, 
        };
        var create = await Dialog.ShowAsync<CreateIssue>("", createParameters, options);
        DialogResult createResult = await create.Result;
            
        if (createResult.Canceled)
        {
            return;
        }
        if (createResult.Data is not ResponseResult<IssuesDto> value)
        {
            return;
        }
        // Only the new key is passed. AllowedStatuses is not supplied to this dialog.
        DialogParameters<TargetedIssue> parameters = new DialogParameters<TargetedIssue>(){
            {x => x.IssueKey, value.Result.Key}
        };

        // Reuses the create dialog's options object, widened to Large and made immune to backdrop
        // clicks.
        options.MaxWidth = MaxWidth.Large;
        options.FullWidth = true;
        options.BackdropClick = false;

        _ = await Dialog.ShowAsync<TargetedIssue>("", parameters, options);
    }
    
    /// <summary>
    /// If Issues is still null, the version is recorded but no filtering happens.
    /// </summary>
    private async void FilterOnVersion(ProjectVersionDto version)
    {
        Version = version;
        if (Issues == null)
        {
            return;
        }
        // Filters the full store list instead of the current Issues, so picking another version
        // replaces the filter rather than narrowing it further. Issues without versions are
        // excluded.
        Issues = IssueState.Value.CurrentIssues!.Where(x => x.Version is not null 
                                                            && x.Version.Exists(y => string.Equals(y.Id, Version.Id, StringComparison.Ordinal))).ToList();
        UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
        StateHasChanged();
    }
    
    private async void ClearVersion()
    {
        // Copies the full store list back in, which removes the version filter.
        Issues = IssueState.Value.CurrentIssues!.ToList();
        Version = null;
        UpdateGrouping(await localStorage.GetItemAsync<int>("Grouping"));
        StateHasChanged();
    }
    
    /// <summary>
    /// Only flips the flag on the shared group object and re-renders. The next UpdateGrouping
    /// discards it.
    /// </summary>
    private void ToggleGroupExpansion(GroupingPossibilitiesDto group)
    {
        group.Expanded = !group.Expanded;
        StateHasChanged();
    }
}
