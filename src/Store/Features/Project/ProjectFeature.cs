using Blazored.LocalStorage;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Store.Features.Issue.Actions.Set;
using CustomerPortal.Client.Store.State;
using Fluxor;

namespace CustomerPortal.Client.Store.Features.Project.Actions.Set
{
    /// <summary>
    /// Chooses the board's project; null asks for the stored or else the first of the user's
    /// projects.
    /// </summary>
    public record SetProjectAction(ProjectDTO? Project);

    public record SetStatusesAction(IEnumerable<ProjectStatusDto>? Statuses);

    public record SetVersionsAction(IEnumerable<ProjectVersionDto>? Versions);
}

namespace CustomerPortal.Client.Store.Features.Project
{
    using CustomerPortal.Client.Store.Features.Project.Actions.Set;

    public static class ProjectReducers
    {
        [ReducerMethod]
        public static ProjectState OnSetProject(ProjectState state, SetProjectAction action) => new(action.Project);

        [ReducerMethod]
        public static StatusState OnSetStatuses(StatusState state, SetStatusesAction action) => new(action.Statuses);

        [ReducerMethod]
        public static VersionState OnSetVersions(VersionState state, SetVersionsAction action) => new(action.Versions);
    }

    /// <summary>
    /// Loads a chosen project's statuses and versions and keeps its key for the next start.
    /// </summary>
    public class ProjectEffects
    {
        private const string ProjectKey = "ProjectKey";
        private readonly IBackendService _backend;
        private readonly ILocalStorageService _localStorage;

        public ProjectEffects(IBackendService backend, ILocalStorageService localStorage)
        {
            _backend = backend;
            _localStorage = localStorage;
        }

        [EffectMethod]
        public async Task OnSetProject(SetProjectAction action, IDispatcher dispatcher)
        {
            if (action.Project is null)
            {
                var key = await _localStorage.GetItemAsync<string>(ProjectKey);
                var project = key is null ? (await _backend.GetProjects())?.FirstOrDefault() : await _backend.GetProject(key);
                if (project?.Key is not null)
                {
                    dispatcher.Dispatch(new SetProjectAction(project));
                    dispatcher.Dispatch(new SetIssuesAction(project.Key));
                }
                return;
            }

            // The issues load meanwhile; the board regroups them whichever of the two arrives last.
            dispatcher.Dispatch(new SetStatusesAction(await _backend.ProjectStatuses(action.Project.Id ?? "")));
            dispatcher.Dispatch(new SetVersionsAction(await _backend.GetProjectVersions(action.Project.Key ?? "")));
            await _localStorage.SetItemAsync(ProjectKey, action.Project.Key);
        }
    }
}
