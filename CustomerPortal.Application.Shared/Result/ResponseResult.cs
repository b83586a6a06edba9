namespace CustomerPortal.Application.Shared.Result;

/// <summary>
/// Whether a server call did what it was asked, with a message for the user.
/// </summary>
public class ResponseResult
{
    public bool ReturnState { get; set; }
    public string? ReturnMessage { get; set; }
}

/// <summary>
/// A result that also carries the changed item and, where the call touches several, the list.
/// </summary>
public class ResponseResult<T> : ResponseResult
{
    public T? Result { get; set; }
    public List<T>? ResultList { get; set; }
}
