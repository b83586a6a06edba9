/*
 * Entry page served at both the root and /Authentication/CheckAuth with an empty layout. It awaits
 * the cascaded authentication state, sends a signed-in user to Kanban or Login depending on the
 * backend's IsActive answer, and calls the backend logout for anyone else.
 */
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace CustomerPortal.Client.Pages.Authentication;

[Route("/Authentication/CheckAuth")]
[Layout(typeof(EmptyLayout))]
[Route("/")]
public partial class CheckAuth : IDisposable
{
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IBackendService Service { get; set; }
    [Inject]
    private CustomerPortal.Client.Service.HttpInterceptorService Interceptor { get; set; }
    protected override async Task OnInitializedAsync()
    {
        // Registered on init and released in Dispose, so a lapsed token is renewed before
        // IsActive asks the server.
        Interceptor.RegisterEvent();

        // Without a cascading authentication provider this stays null, so neither navigation nor
        // logout happens and initialization simply completes.
        if (AuthenticationState != null)
        {
            var authState = await AuthenticationState;
            var user = authState.User;

            if (user.Identity is not null && user.Identity.IsAuthenticated)
            {
                var isActive = await Service.IsActive();
                NavigationManager.NavigateTo(isActive ? "Kanban" : "Login");
            }
            else
            {
                await Service.Logout();
            }
        }

        await base.OnInitializedAsync();
    }

    public void Dispose() => Interceptor.DisposeEvent();
}
