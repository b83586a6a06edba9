/*
 * Turns the JWT kept in browser local storage into Blazor's authentication state, and puts the
 * token on the shared HttpClient each time that state is read. Sign-in and sign-out code calls the
 * two Notify methods, so components re-render with the new user without reading storage again.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using Blazored.LocalStorage;
using CustomerPortal.Client.Extensions;
using Microsoft.AspNetCore.Components.Authorization;

namespace CustomerPortal.Client.Authorization;

/// <summary>
/// The signed-in user comes from the token stored under "authToken"; without one the user is
/// anonymous.
/// </summary>
public class ApiAuthenticationStateProvider : AuthenticationStateProvider
{
    /// <summary>
    /// A ClaimsIdentity without an authentication type reports IsAuthenticated as false, which
    /// makes this the anonymous user.
    /// </summary>
    private static readonly AuthenticationState Anonymous = new(new ClaimsPrincipal(new ClaimsIdentity()));
    private readonly HttpClient _httpClient;
    private readonly ILocalStorageService _localStorage;

    public ApiAuthenticationStateProvider(HttpClient httpClient, ILocalStorageService localStorage)
    {
        _httpClient = httpClient;
        _localStorage = localStorage;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var token = await _localStorage.GetItemAsync<string>("authToken");
        if (string.IsNullOrWhiteSpace(token))
        {
            return Anonymous;
        }

        // Without a stored token, the early return above leaves any earlier header in place.
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token);
        return StateOf(token);
    }

    public void NotifyUserAuthentication(string token) => NotifyAuthenticationStateChanged(Task.FromResult(StateOf(token)));

    public void NotifyUserLogout() => NotifyAuthenticationStateChanged(Task.FromResult(Anonymous));

    /// <summary>
    /// Passing "jwt" as the authentication type is what makes IsAuthenticated true.
    /// </summary>
    private static AuthenticationState StateOf(string token) =>
        new(new ClaimsPrincipal(new ClaimsIdentity(JwtParser.ParseClaimsFromJwt(token), "jwt")));
}
