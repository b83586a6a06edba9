using CustomerPortal.Client.Service.Backend;
using Microsoft.AspNetCore.Components.Authorization;

namespace CustomerPortal.Client.Service;

/// <summary>
/// Renews the sign-in token only when its exp claim is close to passing.
/// </summary>
public class RefreshTokenService
{
    private readonly AuthenticationStateProvider _authProvider;
    private readonly IBackendService _authService;

    public RefreshTokenService(AuthenticationStateProvider authenticationStateProvider, IBackendService backendService)
    {
        _authProvider = authenticationStateProvider;
        _authService = backendService;
    }

    /// <summary>
    /// Returns the new token, or an empty string when no renewal was needed.
    /// </summary>
    public async Task<string> TryRefreshToken()
    {
        var authState = await _authProvider.GetAuthenticationStateAsync().ConfigureAwait(false);
        // time to expire is retrieved from the auth state
        var expClaim = authState.User.FindFirst(c => c.Type.Equals("exp"))?.Value ?? "0";
        // With no exp claim the value is 0, which is the Unix epoch. A refresh is then always
        // attempted. A non-numeric value throws here.
        var exp = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(expClaim));
        // actual utc piece of data
        var utcTimeNow = DateTimeOffset.UtcNow;

        // compare the UtcNow with the token exp and if less than 2 minutes then make a request to refresh the token
        if ((exp - utcTimeNow).TotalMinutes <= 2)
        {
            // For example, exp at 10:01:30 and now at 10:00:00 gives 1.5 minutes, which is at most
            // 2, so the token is refreshed. A token that has already expired gives a negative gap
            // and is refreshed too.
            return await _authService.RefreshToken().ConfigureAwait(false);
        }

        return string.Empty;
    }
}
