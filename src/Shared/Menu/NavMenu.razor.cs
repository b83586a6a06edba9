/*
 * Builds the application's side navigation drawer in code rather than Razor markup, through a
 * chain of render methods that each wrap the next: BuildRenderTree opens the drawer,
 * RenderDrawerContainer and RenderNavMenu nest the MudBlazor containers, and RenderMenuBody lays
 * out the toggle button, links and version footer. The open state comes in as a parameter and goes
 * back out through IsOpenChanged, so the parent component owns it. Role-restricted links render
 * only inside an AuthorizeView. After the first render the component subscribes to project state
 * changes, and it unsubscribes in Dispose.
 */
using CustomerPortal.Client.Store.State;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Client.Pages.Authentication;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using CustomerPortal.Client.Service.Backend;
using Microsoft.JSInterop;
using Fluxor;
using Microsoft.Extensions.Configuration;

namespace CustomerPortal.Client.Shared.Menu;

[Authorize]
public class NavMenu : ComponentWithTranslations
{
    /// <summary>
    /// Inline SVG markup strings, passed unchanged as the Icon value of the toggle button and of
    /// the nav links.
    /// </summary>
    private const string CollapseIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 512 512\"><!--! Font Awesome Pro 6.4.0 by @fontawesome - https://fontawesome.com License - https://fontawesome.com/license (Commercial License) Copyright 2023 Fonticons, Inc. --><path d=\"M41.4 233.4c-12.5 12.5-12.5 32.8 0 45.3l160 160c12.5 12.5 32.8 12.5 45.3 0s12.5-32.8 0-45.3L109.3 256 246.6 118.6c12.5-12.5 12.5-32.8 0-45.3s-32.8-12.5-45.3 0l-160 160zm352-160l-160 160c-12.5 12.5-12.5 32.8 0 45.3l160 160c12.5 12.5 32.8 12.5 45.3 0s12.5-32.8 0-45.3L301.3 256 438.6 118.6c12.5-12.5 12.5-32.8 0-45.3s-32.8-12.5-45.3 0z\"/></svg>";

    private const string ExpandIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 512 512\"><!--! Font Awesome Pro 6.4.0 by @fontawesome - https://fontawesome.com License - https://fontawesome.com/license (Commercial License) Copyright 2023 Fonticons, Inc. --><path d=\"M470.6 278.6c12.5-12.5 12.5-32.8 0-45.3l-160-160c-12.5-12.5-32.8-12.5-45.3 0s-12.5 32.8 0 45.3L402.7 256 265.4 393.4c-12.5 12.5-12.5 32.8 0 45.3s32.8 12.5 45.3 0l160-160zm-352 160l160-160c12.5-12.5 12.5-32.8 0-45.3l-160-160c-12.5-12.5-32.8-12.5-45.3 0s-12.5 32.8 0 45.3L210.7 256 73.4 393.4c-12.5 12.5-12.5 32.8 0 45.3s32.8 12.5 45.3 0z\"/></svg>";

    private const string KanbanIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 15\"><g id=\"Group_301\" data-name=\"Group 301\" transform=\"translate(-309 -809)\"><rect id=\"Rectangle_658\" data-name=\"Rectangle 658\" width=\"4\" height=\"12\" rx=\"1\" transform=\"translate(309 809)\"/><rect id=\"Rectangle_659\" data-name=\"Rectangle 659\" width=\"4\" height=\"7\" rx=\"1\" transform=\"translate(315 809)\"/><rect id=\"Rectangle_660\" data-name=\"Rectangle 660\" width=\"4\" height=\"15\" rx=\"1\" transform=\"translate(321 809)\"/></g></svg>";

    private const string CompanyIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 11.161 10.463\"><path id=\"briefcase-solid_1_\" data-name=\"briefcase-solid (1)\" d=\"M4.011,1.046H7.15a.175.175,0,0,1,.174.174v.872H3.836V1.221A.175.175,0,0,1,4.011,1.046ZM2.79,1.221v.872H1.4A1.4,1.4,0,0,0,0,3.488V5.58H11.161V3.488a1.4,1.4,0,0,0-1.4-1.4H8.37V1.221A1.221,1.221,0,0,0,7.15,0H4.011A1.221,1.221,0,0,0,2.79,1.221Zm8.37,5.057H6.975v.7a.7.7,0,0,1-.7.7h-1.4a.7.7,0,0,1-.7-.7v-.7H0v2.79a1.4,1.4,0,0,0,1.4,1.4h8.37a1.4,1.4,0,0,0,1.4-1.4Z\"/></svg>";

    private const string UsersIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 640 512\"><!--!Font Awesome Free 6.5.1 by @fontawesome - https://fontawesome.com License - https://fontawesome.com/license/free Copyright 2024 Fonticons, Inc.--><path d=\"M144 0a80 80 0 1 1 0 160A80 80 0 1 1 144 0zM512 0a80 80 0 1 1 0 160A80 80 0 1 1 512 0zM0 298.7C0 239.8 47.8 192 106.7 192h42.7c15.9 0 31 3.5 44.6 9.7c-1.3 7.2-1.9 14.7-1.9 22.3c0 38.2 16.8 72.5 43.3 96c-.2 0-.4 0-.7 0H21.3C9.6 320 0 310.4 0 298.7zM405.3 320c-.2 0-.4 0-.7 0c26.6-23.5 43.3-57.8 43.3-96c0-7.6-.7-15-1.9-22.3c13.6-6.3 28.7-9.7 44.6-9.7h42.7C592.2 192 640 239.8 640 298.7c0 11.8-9.6 21.3-21.3 21.3H405.3zM224 224a96 96 0 1 1 192 0 96 96 0 1 1 -192 0zM128 485.3C128 411.7 187.7 352 261.3 352H378.7C452.3 352 512 411.7 512 485.3c0 14.7-11.9 26.7-26.7 26.7H154.7c-14.7 0-26.7-11.9-26.7-26.7z\"/></svg><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 640 512\"><!--!Font Awesome Free 6.5.1 by @fontawesome - https://fontawesome.com License - https://fontawesome.com/license/free Copyright 2024 Fonticons, Inc.--><path d=\"M144 0a80 80 0 1 1 0 160A80 80 0 1 1 144 0zM512 0a80 80 0 1 1 0 160A80 80 0 1 1 512 0zM0 298.7C0 239.8 47.8 192 106.7 192h42.7c15.9 0 31 3.5 44.6 9.7c-1.3 7.2-1.9 14.7-1.9 22.3c0 38.2 16.8 72.5 43.3 96c-.2 0-.4 0-.7 0H21.3C9.6 320 0 310.4 0 298.7zM405.3 320c-.2 0-.4 0-.7 0c26.6-23.5 43.3-57.8 43.3-96c0-7.6-.7-15-1.9-22.3c13.6-6.3 28.7-9.7 44.6-9.7h42.7C592.2 192 640 239.8 640 298.7c0 11.8-9.6 21.3-21.3 21.3H405.3zM224 224a96 96 0 1 1 192 0 96 96 0 1 1 -192 0zM128 485.3C128 411.7 187.7 352 261.3 352H378.7C452.3 352 512 411.7 512 485.3c0 14.7-11.9 26.7-26.7 26.7H154.7c-14.7 0-26.7-11.9-26.7-26.7z\"/></svg>";

    [Parameter]
    public bool IsOpen { get; set; }
    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Inject]
    public IState<ProjectState> ProjectState { get; set; } = null!;

    /// <summary>
    /// Holds the most recent non-null project from ProjectChanged. It stays null until the state
    /// first reports a project.
    /// </summary>
    private ProjectDTO Project { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDrawer>(0);
        // The drawer's open state is driven entirely by the IsOpen parameter.
        builder.AddAttribute(1, "Open", IsOpen);
        builder.AddAttribute(2, "Elevation", 0);
        // Wrapping the parent's callback lets the drawer report its own open changes, such as
        // responsive closing, back to the parent.
        builder.AddAttribute(3, "OpenChanged", EventCallback.Factory.Create<bool>(this, IsOpenChanged));
        builder.AddAttribute(4, "Style", "overflow: hidden;");
        // Responsive with Breakpoint.Lg lets MudBlazor change how the drawer behaves around the
        // large-screen width.
        builder.AddAttribute(5, "Variant", DrawerVariant.Responsive);
        builder.AddAttribute(6, "Breakpoint", Breakpoint.Lg);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderDrawerContainer);
        builder.CloseComponent();
    }

    private void RenderDrawerContainer(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDrawerContainer>(0);
        builder.AddAttribute(1, "Class", "h-full pa-4 border-right-main");
        // The top margin equals the app bar height, so the menu starts below the bar instead of
        // under it.
        builder.AddAttribute(2, "Style", "margin-top: var(--mud-appbar-height);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderNavMenu);
        builder.CloseComponent();
    }

    private void RenderNavMenu(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNavMenu>(0);
        builder.AddAttribute(1, "Class", "h-full");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderMenuBody);
        builder.CloseComponent();
    }

    private void RenderMenuBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column justify-space-between h-full");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-column h-full");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-end align-center navMenuNameContainer hidden-mobile mb-4");
        builder.OpenElement(6, "span");
        builder.OpenComponent<MudIconButton>(7);
        // The discard ignores the mouse event arguments; the click only flips the open state.
        builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => ToggleDrawer()));
        // The button shows the collapse icon while the drawer is open and the expand icon while it
        // is closed, so it always offers the opposite action.
        builder.AddAttribute(9, "Icon", IsOpen ? CollapseIcon : ExpandIcon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex flex-column gap-4");
        // AddNavLink opens its own region at sequence 12, so its inner sequence numbers do not
        // clash with this method's.
        AddNavLink(builder, 12, "Kanban", KanbanIcon, "Kanban");
        builder.OpenComponent<AuthorizeView>(13);
        // AuthorizeView splits this list on commas, so a user in either role sees the Authorized
        // fragment. Other users see nothing here.
        builder.AddAttribute(14, "Roles", "SuperAdmin, Admin");
        // The authentication state is ignored. The lambda just returns RenderRoleLinks, which
        // decides which links to show.
        builder.AddAttribute(15, "Authorized", (RenderFragment<AuthenticationState>)(_ => RenderRoleLinks));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<MudText>(16);
        builder.AddAttribute(17, "Typo", Typo.h5);
        builder.AddAttribute(18, "style", "color: #C5C5C5; font-weight: normal; text-align: center");
        // If no "version" key is configured, GetValue returns null and the concatenation renders
        // just "Version: ".
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(version => version.AddContent(0, "Version: " + Configuration.GetValue<string>("version"))));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderRoleLinks(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RoleBasedContent>(0);
        // RoleBasedContent gets one fragment per role name; the SuperAdmin fragment has both the
        // company and user links.
        builder.AddAttribute(1, "SuperAdmin", (RenderFragment)(links =>
        {
            // Sequences 0 and 1 are enough here because each AddNavLink call opens its own region.
            AddNavLink(links, 0, "/Admin/Companies", CompanyIcon, Translation["NAV_MENU.COMPANY"]);
            AddNavLink(links, 1, "/Admin/Users", UsersIcon, Translation["NAV_MENU.USERS"]);
        }));
        builder.AddAttribute(2, "Admin", (RenderFragment)(links =>
            AddNavLink(links, 0, "/Admin/Companies", CompanyIcon, Translation["NAV_MENU.YOUR_COMPANY"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wrapping the link in OpenRegion starts a fresh sequence scope, so the fixed numbers 0 to 5
    /// inside can be reused on every call. The caller's sequence argument is the only number that
    /// must be unique in the enclosing fragment.
    /// </summary>
    private static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, string icon, object? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNavLink>(0);
        // Prefix matching marks the link active for its href and for any deeper path under it, for
        // example /Admin/Users/5 under /Admin/Users.
        builder.AddAttribute(1, "Match", NavLinkMatch.Prefix);
        builder.AddAttribute(2, "Class", "NavItem");
        builder.AddAttribute(3, "Icon", icon);
        builder.AddAttribute(4, "Href", href);
        // text is an object so it can take either a plain string or a translation value;
        // AddContent renders whichever is passed.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Subscribing only on the first render makes sure the handler is attached once, however
        // many renders follow.
        if (firstRender)
        {
            ProjectState.StateChanged += ProjectChanged;
        }

        base.OnAfterRender(firstRender);
    }

    protected override void Dispose(bool disposing)
    {
        // This removes the handler added after the first render, so the injected state does not
        // keep calling back into a disposed component.
        ProjectState.StateChanged -= ProjectChanged;
        base.Dispose(disposing);
    }

    private void ProjectChanged(object? sender, EventArgs args)
    {
        // Null project updates are skipped, so Project keeps the last known project instead of
        // being cleared.
        if (ProjectState.Value.CurrentProject != null)
        {
            Project = ProjectState.Value.CurrentProject;
        }
    }

    private void ToggleDrawer()
    {
        // The parameter is changed locally so the icon flips at once. IsOpenChanged then passes
        // the new value to the parent, which owns the bound value.
        IsOpen = !IsOpen;
        IsOpenChanged.InvokeAsync(IsOpen);
    }

    /// <summary>
    /// These services are filled in by the Blazor injector before the first render. The
    /// null-forgiving initialisers only satisfy nullable checks.
    /// </summary>
    [Inject]
    private IConfiguration Configuration { get; set; } = null!;
    [Inject]
    private IJSInProcessRuntime Js { get; set; } = null!;
    [Inject]
    private IDialogService Dialog { get; set; } = null!;
}
