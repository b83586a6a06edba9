namespace CustomerPortal.Client.Components.Custom.Search;

/// <summary>
/// What a paged search asks for: the typed text and how many results are already shown.
/// </summary>
public class InfiniteSearchState
{
    public string? Text { get; set; }
    public int StartIndex { get; set; }
}
