namespace CustomerPortal.Client.Components.InfiniteScroll;

/// <summary>
/// Represents a request for items in an infinite scrolling scenario with a specified start index and cancellation token.
/// </summary>
public sealed class InfiniteScrollingItemsProviderRequest
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InfiniteScrollingItemsProviderRequest"/> class with the specified start index and cancellation token.
    /// </summary>
    /// <param name="startIndex">The start index for the request.</param>
    /// <param name="cancellationToken">The cancellation token for the request.</param>
    public InfiniteScrollingItemsProviderRequest(int startIndex, CancellationToken cancellationToken)
    {
        // Start index is the number of items already held, or 0 on refresh, so the provider can
        // page from there.
        StartIndex = startIndex;
        // The token comes from the component's source, letting a load be cancelled when the
        // scroller goes away.
        CancellationToken = cancellationToken;
    }

    /// <summary>
    /// Gets the start index for the request.
    /// </summary>
    public int StartIndex { get; }
    
    /// <summary>
    /// Gets the cancellation token for the request.
    /// </summary>
    public CancellationToken CancellationToken { get; }
}
