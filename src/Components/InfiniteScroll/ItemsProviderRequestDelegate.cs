namespace CustomerPortal.Client.Components.InfiniteScroll;

/// <summary>
/// Gives the page of items that starts at the request's index; an empty page ends the list.
/// </summary>
public delegate Task<IEnumerable<T>> ItemsProviderRequestDelegate<T>(InfiniteScrollingItemsProviderRequest request);
