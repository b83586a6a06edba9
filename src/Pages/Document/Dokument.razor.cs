/*
 * Code-behind for a page open only to the SuperAdmin role. GetClaimsPrincipalData fills a status
 * message, the full claim list and the surname claim, leaving claims empty and surname null for an
 * unauthenticated user.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;

namespace CustomerPortal.Client.Pages.Document;

[Route("/Dokument")]
[Authorize(Roles = "SuperAdmin")]
public partial class Dokument
{
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    /// <summary>
    /// Starts empty rather than null so the claim list can be enumerated before any data is loaded.
    /// </summary>
    private IEnumerable<Claim> claims = Enumerable.Empty<Claim>();
    private string authMessage;
    private string surname;

    private async Task GetClaimsPrincipalData()
    {
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var user = authState.User;

        if (user.Identity is not null && user.Identity.IsAuthenticated)
        {
            authMessage = $"{user.Identity.Name} is authenticated.";
            claims = user.Claims;
            surname = user.FindFirst(c => c.Type == ClaimTypes.Surname)?.Value;
        }
        else
        {
            authMessage = "The user is NOT authenticated.";
        }
    }
}
