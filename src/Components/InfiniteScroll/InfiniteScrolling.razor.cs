using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace CustomerPortal.Client.Components.InfiniteScroll;

/// <summary>
/// Paging and sort state for an infinite table; the token is nullable so a state can exist before
/// any load is started.
/// </summary>
public class InfiniteTableState
{
  public int StartIndex { get; set; }
  public string SortLabel { get; set; }
  public MudBlazor.SortDirection SortDirection { get; set; }
  public CancellationToken? CancellationToken { get; set; }
}

/// <summary>
/// Represents an infinite scroll component with templates for items, loading, and no items.
/// </summary>
public class InfiniteScrolling<T> : ComponentBase, IAsyncDisposable
{
    // Element reference for the last item indicator
    private ElementReference _lastItemIndicator;

    // List to store items
    private List<T> _items = new();

    // Dotnet object reference for the current component
    private DotNetObjectReference<InfiniteScrolling<T>> _currentComponentReference;

    // JavaScript runtime for invoking JS interop
    [Inject] private IJSRuntime JSRuntime { get; set; }

    // JavaScript module reference
    private IJSObjectReference? _module;

    // JavaScript instance reference
    private IJSObjectReference? _instance;

    // Flag to indicate whether the component is in the process of loading
    public bool IsLoading = false;

    // Flag to indicate whether the end of items has been reached
    private bool ReachedEnd;

    // Flag to indicate whether no items were found
    private bool NoItemsFound;

    // CancellationTokenSource for loading items asynchronously
    private CancellationTokenSource? _loadItemsCts;

    // Flag to indicate that a refresh was asked for while items were loading
    private bool _refreshPending;
    
    /// <summary>
    /// Gets or sets the optional element reference for the Infinite Scrolling component. If not set, the default referencet to viewport will be applied.
    /// </summary>
    [Parameter] public string ElementRef { get; set; } = string.Empty;
    
    /// <summary>
    /// A function, which takes a <see cref="InfiniteScrollingItemsProviderRequest"/> and returns a task containing the items.
    /// </summary>
    [Parameter] public ItemsProviderRequestDelegate<T> ItemsProvider { get; set; }

    /// <summary>
    /// The content to be rendered for each item. This can be a template with placeholders for item properties.
    /// </summary>
    [Parameter] public RenderFragment<T> ItemTemplate { get; set; }

    /// <summary>
    /// The content to be displayed when items are currently being loaded. This might include a loading spinner or message.
    /// </summary>
    [Parameter] public RenderFragment LoadingTemplate { get; set; }

    /// <summary>
    /// The content to be rendered when no items are available.
    /// </summary>
    [Parameter] public RenderFragment NoItemsTemplate { get; set; }

    /// <summary>
    /// A callback that will be invoked when the loading state changes (e.g., from loading to not-loading or vice versa).
    /// </summary>
    [Parameter] public EventCallback LoadingChanged { get; set; }
    
    /// <summary>
    /// Gets or sets the function used to merge grouping operations.
    /// </summary>
    [Parameter] public Func<List<T>, List<T>> MergeGroupingFunc { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use merge grouping.
    /// </summary>
    [Parameter] public bool MergeGrouping { get; set; }

    /// <summary>
    /// Items render through MudVirtualize, then the optional empty template, the loading template
    /// while a page loads, then a 2px marker div that the JS observer watches to trigger the next
    /// page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudVirtualize<T>>(0);
        builder.AddAttribute(1, "Enabled", true);
        builder.AddAttribute(2, "Items", _items);
        builder.AddAttribute(3, "ChildContent", (RenderFragment<T>)(item => itemBuilder =>
        {
            if (ItemTemplate is null)
            {
                // Without an ItemTemplate nothing is rendered for the item; the ToString result is
                // discarded.
                item.ToString();
                return;
            }
            itemBuilder.AddContent(4, ItemTemplate(item));
        }));
        builder.CloseComponent();

        if (NoItemsFound)
        {
            builder.AddContent(5, NoItemsTemplate);
        }

        if (IsLoading)
        {
            builder.AddContent(10, LoadingTemplate);
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "id", "lastItem");
        builder.AddAttribute(8, "style", "height:2px");
        // The captured marker reference is only filled after render, which is why the JS setup
        // happens in OnAfterRenderAsync.
        builder.AddElementReferenceCapture(9, reference => _lastItemIndicator = reference);
        builder.CloseElement();
    }
    
    /// <summary>
    /// Asynchronously loads more items from the item provider.
    /// </summary>
    /// <param name="refresh">Indicates whether to refresh the existing items.</param>
    [JSInvokable]
    public async Task LoadMoreItems(bool refresh = false)
    {
        // Guard against overlapping loads from repeated observer callbacks, and stop once an empty
        // page was seen.
        if (IsLoading || ReachedEnd || ItemsProvider is null)
            return;

        IsLoading = true;
        
        try
        {
            // One source is reused across loads and only disposed with the component.
            _loadItemsCts ??= new CancellationTokenSource();
            // Render first so the loading state shows before the provider is awaited.
            StateHasChanged();
            //In case of the component is over the ItemsProvider will provide a loading Component. We need to notify the Provider that we are loading new items.
            await LoadingChanged.InvokeAsync(); 
            try
            {
                int startIndex = refresh ? 0 : _items.Count();
                IEnumerable<T> items =
                    await ItemsProvider(new(startIndex, _loadItemsCts.Token));

                // An empty page ends paging; an empty first page (index 0) also means there are no
                // items at all.
                if (items.Any() is false)
                {
                    ReachedEnd = true;
                    if (startIndex is 0)
                    {
                        NoItemsFound = true;
                    }
                }
                // On refresh the old items are dropped only after the new page arrives, so the
                // list never shows empty while loading.
                if (refresh)
                {
                    _items.Clear();
                }
                else if (MergeGrouping)
                {
                    //This function will be only use to merge Grouping results.
                    var merged = MergeGroupingFunc?.Invoke(_items.Concat(items).ToList());
                    // With merge grouping the merge of the held items and the new page replaces
                    // the held items, so the page is not appended again; a null result appends it.
                    if (merged != null)
                    {
                        _items = merged;
                        items = Enumerable.Empty<T>();
                    }
                }
                
                _items.AddRange(items);

            }
            catch (OperationCanceledException oce) when (oce.CancellationToken == _loadItemsCts.Token)
            {
                // Suppress cancellation exceptions as they are benign.
            }
        }
        finally
        {
            // The flag is cleared even when the provider throws, otherwise every later load would
            // be blocked.
            IsLoading = false;
        }
        // The second notify lets the parent hide its loading indicator.
        StateHasChanged();
        await LoadingChanged.InvokeAsync();
        // A refresh asked for during this load runs now that it has ended.
        if (_refreshPending)
        {
            _refreshPending = false;
            RefreshItems();
        }
    }

    /// <summary>
    /// Refreshes items by resetting <see cref="ReachedEnd"/> and <see cref="NoItemsFound"/> flags, and invokes the loading of more items.
    /// </summary>
    public void RefreshItems()
    {
        ReachedEnd = false;
        NoItemsFound = false;
        // While a page loads, the refresh waits for it to end (see LoadMoreItems).
        _refreshPending = IsLoading;
        // Dispatched via InvokeAsync so callers need not be on the renderer's context; the task is
        // not awaited.
        InvokeAsync(async () => await LoadMoreItems(true));
    }
  
    //Method invoked after the component is rendered. The function will add a JS Intersection observer that will trigger the load of more items depending if the user is scrolling down.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Module, reference and observer are created only once, on the first render, when the
            // marker element exists.
            _module = await JSRuntime.InvokeAsync<IJSObjectReference>(
                //.net 7 don't support from razor pages or components, the workaround is to use a .js file.
                "import", "./Javascript/infinite-scrolling.js");
  
            // The .NET reference lets the JS observer call LoadMoreItems.
            _currentComponentReference ??=
                DotNetObjectReference.Create(this);

            _instance = await _module.InvokeAsync<IJSObjectReference>(
                "initialize", _lastItemIndicator, _currentComponentReference, ElementRef);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    public async ValueTask DisposeAsync()
    {
        // The load source is disposed without cancelling any load still running.
        _loadItemsCts?.Dispose();
        _loadItemsCts = null;

        if (_instance is not null)
        {
            // The JS side is told to dispose (stopping the observer) before the object references
            // are released.
            await _instance.InvokeVoidAsync("dispose");
            await _instance.DisposeAsync();
            _instance = null;
        }

        if (_module is not null)
        {
            await _module.DisposeAsync();
        }
        
        _currentComponentReference?.Dispose();
    }
}
