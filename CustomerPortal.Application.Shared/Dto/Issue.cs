using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Comment;
using CustomerPortal.Application.Shared.Dto.Project;

namespace CustomerPortal.Application.Shared.Dto.Issue;

/// <summary>
/// One issue of the board. An issue without an epic has a Parent whose Id is null.
/// </summary>
public class IssuesDto : JiraDataResourceDto
{
    public string? Summary { get; set; }
    public string? DescriptionAsHtml { get; set; }
    public StatusesDto? Status { get; set; }
    public IssueTypeDto? IssueType { get; set; }
    public PriorityDto? Priority { get; set; }
    public JiraDataResourceDto? Parent { get; set; } = new();
    public List<ComponentDto>? Components { get; set; } = new();
    public List<ProjectVersionDto>? Version { get; set; } = new();
    public ProjectDTO? Project { get; set; }
    public UserDTO? Assignee { get; set; }
    public UserDTO? Reporter { get; set; }
    public DateTime? Created { get; set; }
    public TimeTrackingDto? TimeTracking { get; set; }
    public List<CommentDto>? Comments { get; set; } = new();
    public List<AttachmentsDto>? Attachments { get; set; }
}

public class StatusesDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}

public class IssueTypeDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? IconUrl { get; set; }
}

public class PriorityDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? IconUrl { get; set; }
}

public class ComponentDto : JiraDataResourceDto
{
    public string? Name { get; set; }
}

public class TimeTrackingDto
{
    public string? OriginalEstimate { get; set; }
}

/// <summary>
/// An epic or a component that issues can be grouped under; Count and Expanded are board state.
/// </summary>
public class GroupingPossibilitiesDto
{
    public string? Id { get; set; }
    public string? Self { get; set; }
    public string? Name { get; set; }
    public int Count { get; set; }
    public bool Expanded { get; set; } = true;
}

public class CreateIssueDto
{
    public string? Title { get; set; }
    public string? Description { get; set; }
    public ProjectDTO? Project { get; set; }
    public GroupingPossibilitiesDto? TargetGroup { get; set; }
    public IssueTypeDto? Type { get; set; }
    public PriorityDto? Priority { get; set; }
}

/// <summary>
/// A status change chosen in the issue dialog: the transition to run and the status it leads to.
/// </summary>
public class MovedTransitionDto
{
    public string? TransitionId { get; set; }
    public string? StatusId { get; set; }
}
