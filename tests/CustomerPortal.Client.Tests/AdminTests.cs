/*
 * Drives the administration screens: the company list, company editing and deletion, invitations,
 * user removal, own-company settings, the user list and role-dependent navigation. Each is run as
 * the signed-in role it is meant for. Page signs in and renders a page, and returns the Portal for
 * the caller to dispose. Rows flattens table rows into one comparable string. Outcomes are checked
 * in the markup and again by reading the backend through portal.Backend, so a screen that looks
 * right but did not save still fails.
 */
using Bunit;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Paged;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Dialog.Company;
using CustomerPortal.Client.Pages.Admin.Company;
using CustomerPortal.Client.Pages.Admin.Users;
using CustomerPortal.Client.Shared;
using CustomerPortal.Client.Shared.Menu;
using CustomerPortal.Client.Tests.Helpers;
using Microsoft.AspNetCore.Components.Forms;

namespace CustomerPortal.Client.Tests;

public class AdminTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Split with a null separator splits on any whitespace, and RemoveEmptyEntries drops the empty
    /// pieces. A row rendered as "Name\n   Description" therefore becomes "Name Description", and
    /// rows are joined with "|".
    /// </summary>
    private static string Rows(IRenderedComponent<Bunit.Rendering.ContainerFragment> cut) =>
        string.Join("|", cut.FindAll(".CustomTable tbody tr").Select(r => string.Join(' ', r.TextContent.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))));

    /// <summary>
    /// The caller owns and must dispose the returned Portal. Rendering follows SignIn so the page
    /// starts with a session.
    /// </summary>
    private static async Task<(Portal, IRenderedComponent<Bunit.Rendering.ContainerFragment>)> Page<TPage>(string email, string password) where TPage : Microsoft.AspNetCore.Components.IComponent
    {
        var portal = new Portal();
        await portal.SignIn(email, password);
        var cut = portal.Render<TPage>();
        return (portal, cut);
    }

    [Fact]
    public async Task Companies_table_searches_on_the_server_and_a_created_company_appears()
    {
        var (portal, cut) = await Page<ManageCompany>("superadmin@portal.test", "Super123!");
        using var _ = portal;
        cut.WaitForAssertion(() => Assert.Contains("Annat Bolag AB", Rows(cut)), Patience);
        // The filter typed into the page header must leave exactly one row with name and
        // description. The filter is then cleared so the new company can appear in the full list.
        cut.Find(".page-header input").Input("annat");
        cut.WaitForAssertion(() => Assert.Equal("Annat Bolag AB Kund med ett projekt", Rows(cut)), Patience);
        cut.Find(".page-header input").Input("");

        cut.Find(".navButton").Click();
        // Submitting the empty dialog is retried until the dialog has rendered, and must show the
        // name-required message.
        cut.WaitForAssertion(() => cut.Find("#dialog_submit").Click(), Patience);
        cut.WaitForAssertion(() => Assert.Contains("Ange ett företagsnamn", cut.Markup), Patience);
        cut.Find(".mud-dialog input").Change("Nytt Bolag AB");
        // UploadFiles feeds a three-byte PNG to the InputFile. The file name appearing in the
        // dialog shows the upload was taken in before submit.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "logo.png", contentType: "image/png"));
        cut.WaitForAssertion(() => Assert.Contains("logo.png", cut.Find(".mud-dialog").TextContent), Patience);
        cut.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.Contains("Nytt Bolag AB", Rows(cut)), Patience);
        // Searching the backend for the new company proves the attachment was stored with its file
        // name, not only shown.
        var created = (await portal.Backend.CompanySearch(new SearchDto { Search = "Nytt" }))!.Single();
        Assert.Equal("logo.png", created.Attachment?.FileName);
    }

    [Fact]
    public async Task Edit_company_describes_invites_removes_links_saves_and_deletes()
    {
        var (portal, cut) = await Page<ManageCompany>("superadmin@portal.test", "Super123!");
        using var _ = portal;
        cut.WaitForAssertion(() => cut.FindAll(".CustomTable tbody tr").First(r => r.TextContent.Contains("Kundföretaget")).Click(), Patience);
        var edit = cut.WaitForComponent<EditCompany>(Patience);
        // Clicking the last edit-area makes the description editable; #description is only queried
        // after that.
        edit.FindAll(".edit-area").Last().Click();
        edit.Find("#description").Change("Kund i norr");

        // The invitation first uses an address that is already registered, which must raise an
        // alert naming it. After the alert is dismissed, only the email field is changed and the
        // same invitation goes through.
        edit.FindAll(".customButton").First(b => b.TextContent.Contains("Bjud in användare")).Click();
        var invite = cut.WaitForComponent<InviteUser>(Patience);
        var fields = invite.FindAll("input");
        fields[0].Change("Kim");
        // Inputs are re-queried after each Change, because a re-render can replace the elements
        // found earlier.
        invite.FindAll("input")[1].Change("Ny");
        invite.FindAll("input")[2].Change("user@kund.test");
        invite.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.Contains("E-postadressen user@kund.test är redan registrerad.", cut.Find(".alert").TextContent), Patience);
        cut.Find(".alert .customButton").Click();
        invite.FindAll("input")[2].Change("kim@kund.test");
        invite.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.Contains("kim@kund.test", edit.Markup), Patience);

        // A user is removed through the .exit icon on their field and confirmed in the alert that
        // follows.
        edit.FindAll(".FieldHover").First(f => f.TextContent.Contains("Ulla")).QuerySelector(".exit")!.Click();
        cut.WaitForAssertion(() => cut.Find(".alert .customButton").Click(), Patience);
        cut.WaitForAssertion(() => Assert.DoesNotContain("user@kund.test", edit.Markup), Patience);

        // The project is linked by calling the autocomplete's SearchFunc and ValueChanged
        // directly. ValueChanged runs inside InvokeAsync so the change happens on the renderer's
        // dispatcher.
        var projects = edit.FindComponent<CustomAutoComplete<ProjectDTO>>();
        var free = (await projects.Instance.SearchFunc("fri")).Single();
        await cut.InvokeAsync(() => projects.Instance.ValueChanged.InvokeAsync(free));
        edit.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.Contains("Företaget har sparats.", cut.Markup), Patience);
        cut.WaitForAssertion(() => Assert.Contains("Kundföretaget AB Kund i norr", Rows(cut)), Patience);
        var saved = (await portal.Backend.GetCompany(2))!;
        // The saved company must hold exactly these three project keys. They are sorted first so
        // the server's order does not matter.
        Assert.Equal(new[] { "FRI", "KUND", "WEB" }, saved.Projects!.Select(p => p.Key).OrderBy(k => k));
        Assert.Equal("Kim", saved.Users!.Single(u => u.Email == "kim@kund.test").FirstName);
        Assert.DoesNotContain(saved.Users!, u => u.Email == "user@kund.test");

        // Waiting for the saved message to go away makes sure the next one seen belongs to the
        // next save.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Företaget har sparats.", cut.Markup), Patience);
        cut.FindAll(".CustomTable tbody tr").First(r => r.TextContent.Contains("Annat")).Click();
        cut.WaitForAssertion(() => cut.FindAll(".CompanyDialog .edit-area").Last().Click(), Patience);
        cut.Find("#description").Change("Kund i väst");
        // The update request is held behind a TaskCompletionSource, so the save is still in flight
        // when the dialog is closed with unsaved changes. After save-and-continue is chosen,
        // releasing it must still end in the saved message.
        var answer = new TaskCompletionSource();
        portal.Http.Hold("PUT Company/UpdateCompanyInfo", answer.Task);
        cut.Find(".CompanyDialog .dialog-close").Click();
        cut.WaitForAssertion(() => cut.FindAll(".alert button").First(b => b.TextContent.Contains("Spara och fortsätt")).Click(), Patience);
        answer.SetResult();
        cut.WaitForAssertion(() => Assert.Contains("Företaget har sparats.", cut.Markup), Patience);

        cut.WaitForAssertion(() => cut.FindAll(".CustomTable tbody tr").First(r => r.TextContent.Contains("Annat")).Click(), Patience);
        // Deletion has three awaited steps: reopen the row, press delete, confirm the alert. The
        // row must disappear and the removal message must show.
        cut.WaitForAssertion(() => cut.Find(".deleteCompanyButton").Click(), Patience);
        cut.WaitForAssertion(() => cut.Find(".alert .customButton").Click(), Patience);
        cut.WaitForAssertion(() => Assert.DoesNotContain("Annat Bolag AB", Rows(cut)), Patience);
        Assert.Contains("Företaget har tagits bort.", cut.Markup);
    }

    /// <summary>
    /// Cancelling the all-users dialog after a removal asks what to do with it. Continuing without
    /// saving keeps the user on the company; saving and continuing removes them.
    /// </summary>
    [Theory]
    [InlineData("Fortsätt utan att spara", true)]
    [InlineData("Spara och fortsätt", false)]
    public async Task All_users_asks_whether_to_keep_a_removal_when_cancelled(string answer, bool userStays)
    {
        using var portal = new Portal();
        await portal.SignIn("superadmin@portal.test", "Super123!");
        var company = (await portal.Backend.GetCompany(2))!;
        // Two users are invited through the backend before rendering, and each invitation must
        // report ReturnState true.
        foreach (var name in new[] { "Kim", "Eva" })
        {
            Assert.True((await portal.Backend.InviteUser(new RegisterModelDto { FirstName = name, LastName = "Ny", Email = $"{name}@kund.test", Company = company })).ReturnState);
        }
        var cut = portal.Render<ManageCompany>();
        cut.WaitForAssertion(() => cut.FindAll(".CustomTable tbody tr").First(r => r.TextContent.Contains("Kundföretaget")).Click(), Patience);
        var edit = cut.WaitForComponent<EditCompany>(Patience);
        cut.WaitForAssertion(() => edit.FindAll(".customButton").First(b => b.TextContent.Contains("Alla användare")).Click(), Patience);
        var all = cut.WaitForComponent<CompanyUsers>(Patience);
        all.FindAll(".FieldHover").First(f => f.TextContent.Contains("Ulla")).QuerySelector(".exit")!.Click();
        cut.WaitForAssertion(() => cut.Find(".alert .customButton").Click(), Patience);
        cut.WaitForAssertion(() => Assert.DoesNotContain("user@kund.test", all.Markup), Patience);

        all.FindAll("button").First(b => b.TextContent.Contains("Avbryt")).Click();
        cut.WaitForAssertion(() => cut.FindAll(".alert button").First(b => b.TextContent.Contains(answer)).Click(), Patience);
        // For either answer the all-users dialog must close before the edit view is checked.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<CompanyUsers>()), Patience);
        Assert.Equal(userStays, edit.Markup.Contains("user@kund.test"));
    }

    [Fact]
    public async Task Own_company_saves_invites_with_a_role_removes_and_guards_unsaved_changes()
    {
        // When signed in as a company admin, ManageCompany shows that admin's own company form,
        // and Spara is taken from inside it.
        var (portal, cut) = await Page<ManageCompany>("admin@kund.test", "Admin123!");
        using var _ = portal;
        cut.WaitForAssertion(() => Assert.Contains("Kund med två projekt", cut.Markup), Patience);
        var save = () => cut.FindAll(".mud-paper .customButton").Single(b => b.TextContent.Contains("Spara"));
        // Save stays disabled until a field differs from the loaded values.
        Assert.True(save().HasAttribute("disabled"));
        cut.Find(".mud-paper input").Input("Kundföretaget Syd AB");
        Assert.False(save().HasAttribute("disabled"));

        // Navigating away with changes raises the unsaved-changes dialog. Closing it with its
        // close button must cancel the navigation and leave the URI at the root.
        portal.Navigation.NavigateTo("/Kanban");
        cut.WaitForAssertion(() => Assert.Contains("Du har ändringar som inte är sparade.", cut.Markup), Patience);
        cut.Find(".mud-dialog .mud-button-close").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".alert")), Patience);
        Assert.EndsWith("/", portal.Navigation.Uri);

        // With the name emptied, save-and-continue must fail on the name rule and still not
        // navigate.
        cut.Find(".mud-paper input").Input("");
        portal.Navigation.NavigateTo("/Kanban");
        cut.WaitForAssertion(() => cut.FindAll(".alert button").First(b => b.TextContent.Contains("Spara och fortsätt")).Click(), Patience);
        cut.WaitForAssertion(() => Assert.Contains("Företaget behöver ett namn.", cut.Markup), Patience);
        Assert.EndsWith("/", portal.Navigation.Uri);
        cut.Find(".mud-paper input").Input("Kundföretaget Syd AB");

        save().Click();
        cut.WaitForAssertion(() => Assert.Contains("Företaget har sparats.", cut.Markup), Patience);
        // The backend copy is read back to prove the new name was stored.
        Assert.Equal("Kundföretaget Syd AB", (await portal.Backend.GetCompany(2))!.Name);

        cut.FindAll(".customButton").First(b => b.TextContent.Contains("Bjud in användare")).Click();
        var invite = cut.WaitForComponent<InviteUser>(Patience);
        invite.FindAll("input")[0].Change("Eva");
        invite.FindAll("input")[1].Change("Ek");
        invite.FindAll("input")[2].Change("eva@kund.test");
        // The Admin chip chooses the invited user's role. The backend search is then polled with
        // Wait.Until, reading .Result synchronously inside the condition, until that user carries
        // the Admin role.
        invite.FindAll(".mud-chip").First(c => c.TextContent.Contains("Admin")).Click();
        invite.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.Contains("eva@kund.test", cut.Markup), Patience);
        await Wait.Until(() => portal.Backend.SearchUsers(new PagedUserDto { Search = "eva" }).Result?.SingleOrDefault()?.Role?.Name == "Admin");

        cut.FindAll(".FieldHover").First(f => f.TextContent.Contains("Ulla")).QuerySelector(".exit")!.Click();
        cut.WaitForAssertion(() => cut.Find(".alert .customButton").Click(), Patience);
        cut.WaitForAssertion(() => Assert.DoesNotContain("user@kund.test", cut.Markup), Patience);
        // The backend company is polled as well, so the removal is known to be stored and not only
        // hidden.
        cut.WaitForAssertion(() => Assert.DoesNotContain(portal.Backend.GetCompany(2).Result!.Users!, u => u.Email == "user@kund.test"), Patience);
    }

    [Fact]
    public async Task Users_table_lists_and_filters_users_with_a_pill_per_role()
    {
        var (portal, cut) = await Page<ManageUsers>("superadmin@portal.test", "Super123!");
        using var _ = portal;
        // The seeded data has five users. The super admin's row must show its email and company
        // and a pill carrying the role-specific class.
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".CustomTable tbody tr").Count), Patience);
        var sara = cut.FindAll(".CustomTable tbody tr").Single(r => r.TextContent.Contains("Sara Superadmin"));
        Assert.Contains("superadmin@portal.test", sara.TextContent);
        Assert.Contains("Tortevik AB", sara.TextContent);
        Assert.True(sara.QuerySelector(".RoleStylePill")!.ClassList.Contains("RoleStylePill__SuperAdmin"));
        Assert.Contains("Admin", cut.FindAll(".RoleStylePill__Admin").Single().TextContent);

        cut.Find(".page-header input").Input("ulla");
        // Filtering down to one user must leave a single pill with the ordinary-user role label.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".CustomTable tbody tr")), Patience);
        Assert.Contains("Användare", cut.Find(".RoleStylePill").TextContent);
    }

    [Theory]
    [InlineData("superadmin@portal.test", "Super123!", "Sara Superadmin", "Kanban|Företag|Användare")]
    [InlineData("admin@kund.test", "Admin123!", "Adam Admin", "Kanban|Ditt företag")]
    [InlineData("user@kund.test", "User123!", "Ulla Användare", "Kanban")]
    public async Task Navigation_shows_the_links_of_the_role_the_version_and_closes_and_opens_again(string email, string password, string name, string links)
    {
        var (portal, cut) = await Page<MainLayout>(email, password);
        using var _ = portal;
        // Each role's link texts are trimmed and joined with "|", so the whole menu is compared at
        // once, in order.
        cut.WaitForAssertion(() => Assert.Equal(links, string.Join("|", cut.FindAll(".NavItem").Select(l => l.TextContent.Trim()))), Patience);
        Assert.Contains("Version: 1.0.0", cut.Markup);
        cut.WaitForAssertion(() => Assert.Equal(name, cut.Find(".login-display .mud-typography").TextContent), Patience);
        // Without a browser the viewport reads as narrow, so the drawer starts closed, as below Lg.
        foreach (var toggle in new[] { ".mud-layout > .mud-icon-button", ".navMenuNameContainer button", ".mud-layout > .mud-icon-button" })
        {
            // Before each click, NavMenu.IsOpen must agree with the layout's opener button, which
            // exists only while the menu is closed. The three clicks open the menu, close it from
            // inside, then open it again.
            var open = cut.FindComponent<NavMenu>().Instance.IsOpen;
            Assert.Equal(open, cut.FindAll(".mud-layout > .mud-icon-button").Count == 0);
            cut.Find(toggle).Click();
            cut.WaitForAssertion(() => Assert.Equal(!open, cut.FindComponent<NavMenu>().Instance.IsOpen), Patience);
        }
    }
}
