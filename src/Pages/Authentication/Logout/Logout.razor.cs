/*
 * Logs the user out as soon as the page initialises: it awaits the backend logout, clears all
 * client state by dispatching ClearAllStatesAction to the Fluxor store, then navigates to /Login.
 */
using System.Threading.Tasks;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using CustomerPortal.Client.Store.Features.Shared.Actions;
using Fluxor;
using Microsoft.AspNetCore.Components;
namespace CustomerPortal.Client.Pages.Authentication.Logout
{
    [Route("/Logout")]
    [Layout(typeof(EmptyLayout))]
    public class Logout : ComponentBase
    {
        [Inject] private IBackendService Service { get; set; }
        [Inject] private IDispatcher Dispatcher { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Awaited first so that state is cleared and navigation happens only after the backend
            // call finishes.
            await Service.Logout();
            Dispatcher.Dispatch(new ClearAllStatesAction());
            NavigationManager.NavigateTo("/Login", forceLoad: false, replace: false);
            await base.OnInitializedAsync();
        }
    }
}
