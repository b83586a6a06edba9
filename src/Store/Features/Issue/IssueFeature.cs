using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Store.Features.Issue.Actions.Set;
using CustomerPortal.Client.Store.Features.Issue.Actions.Update;
using CustomerPortal.Client.Store.State;
using Fluxor;

namespace CustomerPortal.Client.Store.Features.Issue.Actions.Set
{
    /// <summary>
    /// Loads a project's issues afresh; the board shows its skeleton meanwhile.
    /// </summary>
    public record SetIssuesAction(string ProjectKey);

    public record SetIssuesResultAction(IEnumerable<IssuesDto>? Issues);
}

namespace CustomerPortal.Client.Store.Features.Issue.Actions.Update
{
    /// <summary>
    /// Reloads a project's issues while the board keeps showing the current ones.
    /// </summary>
    public record UpdateIssueAction(string ProjectKey);
}

namespace CustomerPortal.Client.Store.Features.Issue
{
    public static class IssueReducers
    {
        [ReducerMethod]
        public static IssuesState OnSetIssues(IssuesState state, SetIssuesAction action) => state with { IsLoading = true };

        [ReducerMethod]
        public static IssuesState OnSetIssuesResult(IssuesState state, SetIssuesResultAction action) => new(action.Issues, false);
    }

    public class IssueEffects
    {
        private readonly IBackendService _backend;

        public IssueEffects(IBackendService backend) => _backend = backend;

        [EffectMethod]
        public async Task OnSetIssues(SetIssuesAction action, IDispatcher dispatcher) =>
            dispatcher.Dispatch(new SetIssuesResultAction(await _backend.GetIssuesForProject(action.ProjectKey, Array.Empty<string>())));

        [EffectMethod]
        public async Task OnUpdateIssue(UpdateIssueAction action, IDispatcher dispatcher) =>
            dispatcher.Dispatch(new SetIssuesResultAction(await _backend.GetIssuesForProject(action.ProjectKey, Array.Empty<string>())));
    }
}
