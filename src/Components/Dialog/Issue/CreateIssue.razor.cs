/*
 * Code-behind for a MudBlazor dialog that creates an issue for the project passed in as a
 * parameter. On initialization it loads priorities and, when a project is set, that project's
 * issue types and grouping options, then preselects defaults on the shared CreateIssueDto.
 * Submitting validates the form, copies the editor's content into the DTO and posts it. On success
 * it dispatches a Fluxor update for the project's key and closes the dialog with the response.
 */
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Editor;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using CustomerPortal.Client.Store.Features.Issue.Actions.Update;
using Fluxor;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace CustomerPortal.Client.Components.Dialog.Issue;

public partial class CreateIssue : ComponentWithTranslations
{
    [Inject] private IJSInProcessRuntime Js { get; set; }
    [Inject] IDispatcher Dispatcher { get; set; }
    [Inject] private IBackendService Backend { get; set; }
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    private IEnumerable<PriorityDto> Priorities { get; set; } = new List<PriorityDto>();
    private IEnumerable<IssueTypeDto> Types { get; set; } = new List<IssueTypeDto>();
    private IEnumerable<GroupingPossibilitiesDto> Grouping { get; set; } = new List<GroupingPossibilitiesDto>();
    private CreateIssueDto CreateIssueDto { get; } = new();
    CustomTextField<string>? TitleRef { get; set; }
    private TinyEditor? _descriptionRef;

    private MudForm? Ref { get; set; }

    [Parameter] public ProjectDTO? Project { get; set; }
    
    protected override async Task OnInitializedAsync()
    {
        CreateIssueDto.Project = Project;
        Priorities = await Backend.GetPriorities();

        if (Project != null)
        {
            // Types are looked up by project id, but grouping is looked up by project key; a null
            // id or key is sent as an empty string.
            Types = await Backend.GetIssueTypes(Project.Id ?? "");
            
            Grouping = await Backend.GroupingPossibilities(Project.Key ?? "");
            
            // Defaults are set only when a project exists, and FirstOrDefault leaves the field
            // null when no priority is named "Standard" or no type has id "2".
            if (Priorities != null) CreateIssueDto.Priority = Priorities.Where(x => x.Name == "Standard").FirstOrDefault();
            if (Types != null) CreateIssueDto.Type = Types.Where(x => x.Id == "2").FirstOrDefault();
                
            StateHasChanged();
        }

        await base.OnInitializedAsync();
    }

    public bool Loading = false;

    /// <summary>
    /// async void, so the caller observes nothing: a request that fails on its way counts as a
    /// failed create, and Loading is reset.
    /// </summary>
    private async void OnSubmit()
    {
        Ref?.Validate();
        // Comparing with true also stops submission when the form reference is null.
        if (Ref?.IsValid != true) return;
        
        Loading = true;
        StateHasChanged();

        // The description lives in the editor component, so it is exported into the DTO just
        // before sending.
        CreateIssueDto.Description = _descriptionRef?.ExportContent();
        
        ResponseResult<IssuesDto>? result;
        try
        {
            result = await Backend.CreateIssue(CreateIssueDto);
        }
        catch (HttpRequestException)
        {
            result = null;
        }

        if (result is null || !result.ReturnState)
        {
            Loading = false;
            StateHasChanged();
            return;
        }

        // The store is refreshed only when the response carries a project, but the dialog closes
        // with the result either way.
        if (result.Result?.Project != null)
        {
            Dispatcher.Dispatch(new UpdateIssueAction(result.Result.Project.Key ?? ""));
        }
        
        Loading = false;
        StateHasChanged();
        
        MudDialog?.Close(DialogResult.Ok(result));
    }

    private void OnCancel() => MudDialog?.Close();

    
    /// <summary>
    /// Empty input yields only the required message. Otherwise the value must be digits followed by
    /// one unit letter, so "3d" passes while "3 d" or "1.5h" fails.
    /// </summary>
    private IEnumerable<string> CheckExpression(string estimate)
    {
        if (string.IsNullOrWhiteSpace(estimate))
        {
            yield return "Uppskattning krävs";
            yield break;
        }

        if (!System.Text.RegularExpressions.Regex.IsMatch(estimate, @"^\d+(w|d|h|m)$"))
            yield return "Ogiltigt format. Använd siffror som avslutas med 'w', 'd', 'h' eller 'm'.";
    }
    
    public object Selected { get; set; } = 1;
}
