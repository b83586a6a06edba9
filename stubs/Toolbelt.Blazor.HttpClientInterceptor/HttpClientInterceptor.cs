// Stand-in for the Toolbelt.Blazor.HttpClientInterceptor package, which no registry here serves:
// only the members the client calls. A message handler that lets subscribers see, and change,
// each request before it is sent.
namespace Toolbelt.Blazor.HttpClientInterceptor;

public delegate Task HttpClientInterceptorEventHandler(object sender, HttpClientInterceptorEventArgs args);

public class HttpClientInterceptorEventArgs : EventArgs
{
    public HttpClientInterceptorEventArgs(HttpRequestMessage request) => Request = request;

    public HttpRequestMessage Request { get; }
}

public class InterceptingHandler : DelegatingHandler
{
    public InterceptingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
    {
    }

    public event HttpClientInterceptorEventHandler? BeforeSendAsync;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        foreach (var handler in BeforeSendAsync?.GetInvocationList().Cast<HttpClientInterceptorEventHandler>() ?? [])
        {
            await handler(this, new HttpClientInterceptorEventArgs(request)).ConfigureAwait(false);
        }

        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
