/*
 * Renders at most one of three caller-supplied fragments, chosen by the current user's role, with
 * SuperAdmin taking precedence over Admin and Admin over Customer. Roles are read only after the
 * first render, so the first pass draws nothing; the flags are then set and StateHasChanged
 * triggers a second render that shows the chosen fragment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using System.Security.Claims;

namespace CustomerPortal.Client.Pages.Authentication;

public class RoleBasedContent : ComponentBase
{
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }
    [Parameter]
    public RenderFragment Admin { get; set; }
    [Parameter]
    public RenderFragment SuperAdmin { get; set; }
    [Parameter]
    public RenderFragment Customer { get; set; }
    private bool _isSuperAdmin;
    private bool _isCustomerAdmin;
    private bool _isCustomer;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Roles are read on the first render only, so a role change later in the component's life
        // is not picked up.
        if (firstRender && AuthenticationState != null)
        {
            ClaimsPrincipal user = (await AuthenticationState)?.User;
            _isSuperAdmin = user?.IsInRole("SuperAdmin") == true;
            _isCustomerAdmin = user?.IsInRole("Admin") == true;
            _isCustomer = user?.IsInRole("Customer") == true;
            StateHasChanged();
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Example: a user in both SuperAdmin and Customer sees only SuperAdmin; a matched role
        // whose fragment is null renders nothing rather than falling through to the next role.
        if (_isSuperAdmin)
        {
            if (SuperAdmin != null)
            {
                builder.AddContent(0, SuperAdmin);
            }
        }
        else if (_isCustomerAdmin)
        {
            if (Admin != null)
            {
                builder.AddContent(1, Admin);
            }
        }
        else if (_isCustomer)
        {
            if (Customer != null)
            {
                builder.AddContent(2, Customer);
            }
        }
    }
}
