namespace CustomerPortal.Application.Shared.Dto;

/// <summary>
/// The identity every board resource carries: its id, its key and the address it came from.
/// </summary>
public class JiraDataResourceDto
{
    public string? Id { get; set; }
    public string? Key { get; set; }
    public string? Self { get; set; }
}
