/*
 * Renders an administrator page that lists users in a table and narrows the list by a search text
 * from the page header. BuildRenderTree wraps a header and a table, and the table fetches its rows
 * through FetchUsers whenever it asks for server data. The search field writes into the shared
 * _searchString field, and the handlers then call ReloadServerData on the captured table
 * reference, which runs FetchUsers again with the new text. An interceptor event is registered
 * when the page initializes and released in Dispose.
 */
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Client.Components;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Layout;
using CustomerPortal.Client.Components.Shared;
using CustomerPortal.Client.Service;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace CustomerPortal.Client.Pages.Admin.Users;

/// <summary>
/// Only users in the SuperAdmin role are authorized for this route.
/// </summary>
[Route("/Admin/Users")]
[Authorize(Roles = "SuperAdmin")]
public class ManageUsers : ComponentWithTranslations
{
    /// <summary>
    /// SVG path markup for the header field's adornment. BuildPageHeader shows SearchIcon while the
    /// search text is empty and ClearIcon otherwise.
    /// </summary>
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    private const string ClearIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    [Inject]
    private IJSInProcessRuntime Js { get; set; }

    [Inject]
    private HttpInterceptorService Interceptor { get; set; }

    [Inject]
    private IBackendService Backend { get; set; }

    /// <summary>
    /// Holds the current search text. It is read by both the header, to choose the icon, and
    /// FetchUsers, to filter, so both follow the same value.
    /// </summary>
    private string _searchString = string.Empty;

    /// <summary>
    /// Set by the reference capture in BuildUserTable after the table first renders. It stays null
    /// before that, which is why every handler calls it with ?. .
    /// </summary>
    private MudTable<UserDTO> Ref { get; set; }

    /// <summary>
    /// The header and table are built inside one fragment passed as PageWrapper's ChildContent, so
    /// both render inside the wrapper in that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageWrapper>(0);
        builder.AddAttribute(1, "Class", "pt-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            BuildPageHeader(content);
            BuildUserTable(content);
        }));
        builder.CloseComponent();
    }

    private void BuildPageHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(3);
        builder.AddAttribute(4, "Title", "Användare");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudText>(6);
            header.AddAttribute(7, "Style", "outline: 0; font-weight: 600");
            header.AddAttribute(8, "Typo", Typo.h2);
            header.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, Translation["GENERAL.USERS"])));
            header.CloseComponent();

            header.OpenComponent<CustomTextField<string>>(12);
            header.AddAttribute(13, "Placeholder", Translation["PLACEHOLDER.SEARCH_USER"]);
            header.AddAttribute(14, "Class", "bg-white");
            header.AddAttribute(15, "Immediate", true);
            header.AddAttribute(16, "Adornment", Adornment.End);
            // Created with this as receiver, so after ClearText runs this component re-renders and
            // the icon switches back to SearchIcon.
            header.AddAttribute(17, "OnClearButtonClick", EventCallback.Factory.Create(this, ClearText));
            header.AddAttribute(18, "AdornmentIcon", string.IsNullOrEmpty(_searchString) ? SearchIcon : ClearIcon);
            header.AddAttribute(19, "Value", _searchString);
            // With Immediate set, each keystroke raises ValueChanged. FillInput then stores the
            // text and reloads the table, so searching does not wait for blur.
            header.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, FillInput));
            // The key event only reloads with the text already stored by FillInput. It does not
            // change _searchString.
            header.AddAttribute(21, "KeyEvent", EventCallback.Factory.Create(this, InitializeSearch));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildUserTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<UserDTO>>(23);
        builder.AddAttribute(24, "FixedHeader", true);
        builder.AddAttribute(25, "Class", "CustomTable mt-5");
        builder.AddAttribute(26, "Dense", true);
        builder.AddAttribute(27, "Elevation", 0);
        builder.AddAttribute(28, "ReadOnly", true);
        builder.AddAttribute(29, "Virtualize", true);
        // FetchUsers supplies the rows. MudTable calls it on its own load and on each
        // ReloadServerData.
        builder.AddAttribute(30, "ServerData", new Func<TableState, CancellationToken, Task<TableData<UserDTO>>>(FetchUsers));
        builder.AddAttribute(31, "ColGroup", (RenderFragment)(cols =>
            cols.AddMarkupContent(32, "<col style=\"width: 50px\">\r\n            <col>\r\n            <col style=\"width: 300px\">\r\n            <col>\r\n            <col>")));
        builder.AddAttribute(33, "HeaderContent", (RenderFragment)(head =>
        {
            // An empty header cell sits above the avatar column, so the three titles line up with
            // the name, company and role cells.
            head.OpenComponent<MudTh>(34);
            head.CloseComponent();
            // BuildColumnTitle uses sequence numbers from its start through start+7, so starts 36,
            // 45 and 54 do not overlap. The last call ends at 61, just before RowTemplate's 62.
            BuildColumnTitle(head, 36, "GENERAL.NAME");
            BuildColumnTitle(head, 45, "GENERAL.COMPANY");
            BuildColumnTitle(head, 54, "GENERAL.ROLE");
        }));
        builder.AddAttribute(62, "RowTemplate", (RenderFragment<UserDTO>)(user => row =>
        {
            row.OpenComponent<MudTd>(63);
            row.AddAttribute(64, "Class", "pl-5 py-2 pr-0");
            row.AddAttribute(65, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<Avatar>(66);
                cell.AddAttribute(67, "User", user);
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(69);
            row.AddAttribute(70, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(71, "div");
                cell.OpenComponent<MudText>(72);
                cell.AddAttribute(73, "Typo", Typo.h5);
                // A null first or last name concatenates as empty text. For example, FirstName
                // "Ann" with a null LastName renders "Ann ".
                cell.AddAttribute(74, "ChildContent", (RenderFragment)(text => text.AddContent(75, user.FirstName + " " + user.LastName)));
                cell.CloseComponent();
                cell.OpenComponent<MudText>(77);
                cell.AddAttribute(78, "Style", "font-size: 13px;");
                cell.AddAttribute(79, "Typo", Typo.h6);
                cell.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddContent(81, user.Email)));
                cell.CloseComponent();
                cell.CloseElement();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(83);
            row.AddAttribute(84, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudText>(85);
                cell.AddAttribute(86, "Style", "font-weight: normal; font-size: 14px");
                cell.AddAttribute(87, "Typo", Typo.h5);
                // A user without a company gives null here, and the cell renders empty.
                cell.AddAttribute(88, "ChildContent", (RenderFragment)(text => text.AddContent(89, user.Company?.Name)));
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(91);
            row.AddAttribute(92, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<RolePill>(93);
                cell.AddAttribute(94, "RoleId", user.Role?.Id);
                // The role name is upper-cased into a translation key. For example, role "Admin"
                // looks up "TOOLBAR.ADMIN", and a missing role gives the key "TOOLBAR.".
                cell.AddAttribute(95, "Text", Translation["TOOLBAR." + user.Role?.Name?.ToUpper()]);
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.AddAttribute(96, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudText>(97);
            empty.AddAttribute(98, "ChildContent", (RenderFragment)(text => text.AddContent(99, "No records found")));
            empty.CloseComponent();
        }));
        // Captures the rendered table instance into Ref so the search handlers can trigger
        // reloads.
        builder.AddComponentReferenceCapture(100, value => Ref = (MudTable<UserDTO>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are offsets from the caller's start value. This keeps each call site's
    /// numbers fixed between renders, which Blazor's diffing relies on.
    /// </summary>
    private void BuildColumnTitle(RenderTreeBuilder builder, int sequence, string translationKey)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudText>(sequence + 2);
            cell.AddAttribute(sequence + 3, "Class", "mt-2");
            cell.AddAttribute(sequence + 4, "Style", "font-size: 12px");
            cell.AddAttribute(sequence + 5, "Typo", Typo.h4);
            cell.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 7, Translation[translationKey])));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task<TableData<UserDTO>> FetchUsers(TableState arg, CancellationToken token)
    {
        // Each reload sends only the current search text and a take count of 50. The table's state
        // argument and the token are not passed on.
        var users = await Backend.SearchUsers(new PagedUserDto { Search = _searchString, TakeCount = 50 });
       
        // TotalItems is the number of users returned by this call.
        int totalItems = users.Count();

        return new TableData<UserDTO>
        {
            Items = users,
            TotalItems = totalItems,
        };
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered here and released in Dispose, so the pairing holds for the page's lifetime.
        Interceptor.RegisterEvent();

        await base.OnInitializedAsync();
    }

    protected override void Dispose(bool disposing)
    {
        // Released before the base disposal runs.
        Interceptor.DisposeEvent();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Stores the new text before reloading, because FetchUsers reads _searchString when the table
    /// calls it.
    /// </summary>
    private void FillInput(string text)
    {
        _searchString = text;
        Ref?.ReloadServerData();
    }

    private void InitializeSearch() => Ref?.ReloadServerData();

    /// <summary>
    /// Clearing empties the search text and reloads, so the table returns to the unfiltered
    /// request.
    /// </summary>
    private void ClearText()
    {
        Js?.InvokeVoidAsync("console.log", "test");
        _searchString = string.Empty;
        Ref?.ReloadServerData();
    }
}
