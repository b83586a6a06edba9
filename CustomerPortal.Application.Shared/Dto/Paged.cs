/*
 * A search text with a paging window: skip SkipCount results, then return TakeCount of them.
 */
namespace CustomerPortal.Application.Shared.Dto.Paged;

public class SearchDto
{
    public string? Search { get; set; }
    public int SkipCount { get; set; }
    public int TakeCount { get; set; }
}
