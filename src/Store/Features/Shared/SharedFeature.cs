using CustomerPortal.Client.Store.Features.Shared.Actions;
using CustomerPortal.Client.Store.State;
using Fluxor;

namespace CustomerPortal.Client.Store.Features.Shared.Actions
{
    /// <summary>
    /// Empties every store state, as on sign-out.
    /// </summary>
    public record ClearAllStatesAction;
}

namespace CustomerPortal.Client.Store.Features.Shared
{
    public static class SharedReducers
    {
        [ReducerMethod(typeof(ClearAllStatesAction))]
        public static IssuesState ClearIssues(IssuesState state) => new();

        [ReducerMethod(typeof(ClearAllStatesAction))]
        public static ProjectState ClearProject(ProjectState state) => new();

        [ReducerMethod(typeof(ClearAllStatesAction))]
        public static StatusState ClearStatus(StatusState state) => new();

        [ReducerMethod(typeof(ClearAllStatesAction))]
        public static VersionState ClearVersion(VersionState state) => new();
    }
}
