using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Project;
using Fluxor;

namespace CustomerPortal.Client.Store.State;

/// <summary>
/// The chosen project's issues; IsLoading is set while a fresh list is fetched.
/// </summary>
[FeatureState]
public record IssuesState(IEnumerable<IssuesDto>? CurrentIssues, bool IsLoading)
{
    public IssuesState() : this(null, false) { }
}

[FeatureState]
public record ProjectState(ProjectDTO? CurrentProject)
{
    public ProjectState() : this((ProjectDTO?)null) { }
}

/// <summary>
/// The statuses of the chosen project, one board column each.
/// </summary>
[FeatureState]
public record StatusState(IEnumerable<ProjectStatusDto>? CurrentStatus)
{
    public StatusState() : this((IEnumerable<ProjectStatusDto>?)null) { }
}

[FeatureState]
public record VersionState(IEnumerable<ProjectVersionDto>? CurrentVersions)
{
    public VersionState() : this((IEnumerable<ProjectVersionDto>?)null) { }
}
