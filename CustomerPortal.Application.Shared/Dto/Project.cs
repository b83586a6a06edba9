/*
 * Describes projects, their versions and statuses, all keyed by string ids. It also holds the
 * search text and the skip and take window used to page through projects.
 */
namespace CustomerPortal.Application.Shared.Dto.Project;

public class ProjectDTO
{
    public string? Id { get; set; }
    public string? Key { get; set; }
    public string? Name { get; set; }
}

public class ProjectVersionDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}

public class ProjectStatusDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}

public class PagedProjectDto
{
    public string? Search { get; set; }
    public int SkipCount { get; set; }
    public int TakeCount { get; set; }
}
