using System.Net.Http.Headers;
using Toolbelt.Blazor.HttpClientInterceptor;

namespace CustomerPortal.Client.Service;

/// <summary>
/// While registered, renews a token that is close to its end before each request goes out. The
/// sign-in and refresh calls themselves pass untouched.
/// </summary>
public class HttpInterceptorService
{
    private readonly InterceptingHandler _interceptor;
    private readonly RefreshTokenService _refreshTokenService;

    public HttpInterceptorService(InterceptingHandler interceptor, RefreshTokenService refreshTokenService)
    {
        _interceptor = interceptor;
        _refreshTokenService = refreshTokenService;
    }

    public void RegisterEvent() => _interceptor.BeforeSendAsync += InterceptBeforeHttpAsync;

    public void DisposeEvent() => _interceptor.BeforeSendAsync -= InterceptBeforeHttpAsync;

    private async Task InterceptBeforeHttpAsync(object sender, HttpClientInterceptorEventArgs e)
    {
        var path = e.Request.RequestUri?.AbsolutePath ?? "";
        if (path.EndsWith("token/refresh", StringComparison.OrdinalIgnoreCase) || path.EndsWith("Account/login", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var token = await _refreshTokenService.TryRefreshToken();
        if (!string.IsNullOrEmpty(token))
        {
            e.Request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
        }
    }
}
