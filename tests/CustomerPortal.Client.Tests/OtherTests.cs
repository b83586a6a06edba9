/*
 * Covers smaller pages, components, extensions and backend calls, mostly one behavior per test.
 * Tests that need no server build the Portal with withServer false and check rendering or JS
 * invocations directly. The backend test signs in as the superadmin and calls each backend method
 * in turn, checking the result and, for searches, the route the fake HTTP layer recorded.
 */
using Bunit;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Company;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Dto.Roles;
using CustomerPortal.Client.Components.Dialog;
using CustomerPortal.Client.Components.InfiniteScroll;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Pages;
using CustomerPortal.Client.Pages.Document;
using CustomerPortal.Client.Pages.Test;
using CustomerPortal.Client.Tests.Helpers;
using Microsoft.AspNetCore.Components;
using static CustomerPortal.Client.Extensions.HtmlElementProperties;

namespace CustomerPortal.Client.Tests;

public class OtherTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Claims_page_shows_the_signed_in_users_claims_and_surname()
    {
        using var portal = new Portal();
        await portal.SignIn("superadmin@portal.test", "Super123!");
        // The Dokument page lists the signed-in user's claims after its button is clicked.
        var cut = portal.Render<Dokument>();
        cut.Find("button").Click();
        cut.WaitForAssertion(() => Assert.Contains("superadmin@portal.test is authenticated.", cut.Markup), Patience);
        Assert.Contains("http://schemas.microsoft.com/ws/2008/06/identity/claims/role: SuperAdmin", cut.Markup);
        // The last paragraph on the page holds the surname.
        Assert.Equal("Superadmin", cut.FindAll("p").Last().TextContent);
    }

    [Fact]
    public void Test_page_starts_an_editor_holding_123_with_the_comment_settings()
    {
        using var portal = new Portal(withServer: false);
        var cut = portal.Render<Test>();
        Assert.Equal("123", cut.Find("textarea#testing").TextContent);
        var init = portal.Ctx.JSInterop.Invocations.Single(i => i.Identifier == "tinyEditor.init");
        // tinyEditor.init receives the textarea id and the name of the comment configuration.
        Assert.Equal(new object?[] { "testing", "tinyMceCommentConfig" }, init.Arguments);
    }

    [Fact]
    public void Counter_page_shows_the_route_count_or_the_query_count()
    {
        using var portal = new Portal(withServer: false);
        // The sequence number 7 only orders the attribute in the render tree; CurrentCount is the
        // value under test.
        var cut = portal.Render<Pages.Modal.ModalPage>(b => b.AddAttribute(7, "CurrentCount", 5));
        Assert.Equal("5", cut.Find("p").TextContent);
        // Navigating with an initialCount query replaces the shown count of 5 with 7.
        portal.Navigation.NavigateTo("/counterpath?initialCount=7");
        cut.WaitForAssertion(() => Assert.Equal("7", cut.Find("p").TextContent), Patience);
    }

    [Fact]
    public async Task Infinite_scrolling_appends_pages_stops_at_the_end_refreshes_and_tells_of_no_items()
    {
        using var portal = new Portal(withServer: false);
        var source = Enumerable.Range(1, 7).ToList();
        var starts = new List<int>();
        TaskCompletionSource? gate = null;
        // The provider records each StartIndex and serves up to 3 items. While gate is set, it
        // waits on the gate so a load can be held in flight.
        ItemsProviderRequestDelegate<int> provider = async request =>
        {
            starts.Add(request.StartIndex);
            if (gate is not null)
            {
                await gate.Task;
            }
            return source.Skip(request.StartIndex).Take(3);
        };
        var cut = portal.Ctx.Render<InfiniteScrolling<int>>(p => p
            .Add(x => x.ItemsProvider, provider)
            .Add(x => x.ItemTemplate, item => $"<span class=\"item\">{item}</span>")
            .Add(x => x.NoItemsTemplate, "<p class=\"none\">Inga</p>"));
        // The component imports its JS module when it renders.
        Assert.Contains(portal.Ctx.JSInterop.Invocations, i => i.Identifier == "import" && (string?)i.Arguments[0] == "./Javascript/infinite-scrolling.js");

        for (var page = 0; page < 4; page++)
        {
            await cut.InvokeAsync(() => cut.Instance.LoadMoreItems());
        }
        // Start indexes follow the items loaded so far: 0, then 3, then 6. The third load returns
        // only item 7, so the fourth load asks from 7 and gets nothing.
        Assert.Equal(new[] { 0, 3, 6, 7 }, starts);
        Assert.Equal("1234567", string.Concat(cut.FindAll(".item").Select(i => i.TextContent)));
        Assert.Empty(cut.FindAll(".none"));

        var merging = portal.Ctx.Render<InfiniteScrolling<int>>(p => p
            .Add(x => x.ItemsProvider, provider)
            .Add(x => x.ItemTemplate, item => $"<span class=\"item\">{item}</span>")
            .Add(x => x.MergeGrouping, true)
            .Add(x => x.MergeGroupingFunc, list => list.Distinct().ToList()));
        await merging.InvokeAsync(() => merging.Instance.LoadMoreItems());
        await merging.InvokeAsync(() => merging.Instance.LoadMoreItems());
        // Two loads give 1 to 6. The merge function returns a distinct list, and with no
        // duplicates here the order is kept.
        Assert.Equal("123456", string.Concat(merging.FindAll(".item").Select(i => i.TextContent)));

        // Removing 5 items from index 2 leaves only 1 and 2, which a refresh must load from the
        // start again.
        source.RemoveRange(2, 5);
        await cut.InvokeAsync(() => cut.Instance.RefreshItems());
        cut.WaitForAssertion(() => Assert.Equal("12", string.Concat(cut.FindAll(".item").Select(i => i.TextContent))), Patience);

        // This holds a load in flight while the source gains a leading 0 and a refresh runs. The
        // load is released only after the refresh.
        gate = new TaskCompletionSource();
        var loading = cut.InvokeAsync(() => cut.Instance.LoadMoreItems());
        source.Insert(0, 0);
        await cut.InvokeAsync(() => cut.Instance.RefreshItems());
        gate.SetResult();
        gate = null;
        await loading;
        // Expecting exactly 012 means the earlier in-flight load adds nothing on top of the
        // refreshed list.
        cut.WaitForAssertion(() => Assert.Equal("012", string.Concat(cut.FindAll(".item").Select(i => i.TextContent))), Patience);

        source.Clear();
        await cut.InvokeAsync(() => cut.Instance.RefreshItems());
        // An empty source after a refresh shows the NoItemsTemplate.
        cut.WaitForAssertion(() => Assert.Equal("Inga", cut.Find(".none").TextContent), Patience);
    }

    [Fact]
    public void Dialog_content_card_renders_the_sections_it_is_given()
    {
        using var ctx = new BunitContext();
        var css = new CssClass { Wrapper = "w", Header = "h", Body = "b" };
        var style = new Style { Wrapper = "color: red", Header = "margin: 1px", Body = "margin: 2px" };
        var both = ctx.Render<DialogContentCard>(p => p.Add(x => x.Class, css).Add(x => x.Style, style)
            .Add(x => x.CardHeader, "<h1>Rubrik</h1>").Add(x => x.CardBody, "<p>Text</p>"));
        // Only the header and body sections are rendered as divs, each with its own class. The
        // wrapper class goes on the paper itself.
        Assert.Equal(new[] { "h", "b" }, both.FindAll(".mud-paper > div").Select(d => d.ClassName));
        Assert.Equal("margin: 1px", both.Find(".h").GetAttribute("style"));
        Assert.Equal("Rubrik", both.Find(".h h1").TextContent);
        Assert.Contains("w", both.Find(".mud-paper").ClassList);

        var bodyOnly = ctx.Render<DialogContentCard>(p => p.Add(x => x.Class, css).Add(x => x.Style, style).Add(x => x.CardBody, "<p>Text</p>"));
        // Without CardHeader, no header div is rendered.
        Assert.Equal(new[] { "b" }, bodyOnly.FindAll(".mud-paper > div").Select(d => d.ClassName));
    }

    [Fact]
    public async Task Server_calls_no_screen_makes_yet_reach_their_routes_and_do_the_work()
    {
        using var portal = new Portal();
        await portal.SignIn("superadmin@portal.test", "Super123!");
        var backend = portal.Backend;

        // Exactly one user is inactive before activation, and none is inactive after it.
        var invited = (await backend.InactiveUsers())!.Single();
        Assert.Equal("invited@kund.test", invited.Email);
        // Activation assigns company 3 and the Admin role, and the returned user reflects both.
        var activated = await backend.ActivateAndAssignUser(new UserDTO { Id = invited.Id, Company = new CompanyDto { Id = 3 }, Role = new RoleDto { Name = "Admin" } });
        Assert.Equal((true, 3, "Admin"), (activated.Result!.IsActive, activated.Result.Company!.Id, activated.Result.Role!.Name));
        Assert.Empty((await backend.InactiveUsers())!);
        Assert.Equal(new[] { "Admin", "User", "SuperAdmin" }, (await backend.GetRoles())!.Select(r => r.Name));

        Assert.Equal(new[] { "KUND" }, (await backend.SearchProjects(new PagedProjectDto { Search = "kund", TakeCount = 10 }))!.Select(p => p.Key));
        Assert.Contains(portal.Http.Requests, r => r.Route == "GET Project/SearchProjects");
        Assert.Equal("Webbplatsen", (await backend.GetProject("WEB"))!.Name);
        Assert.Equal(new[] { "Inloggning", "Rapporter" }, (await backend.GetProjectEpics("KUND"))!.Select(e => e.Summary));
        // The server returns the comments in the reverse of the listed order. The paragraph tags
        // are stripped before comparing.
        Assert.Equal(new[] { "Händer i alla webbläsare.", "Vi tittar på det." }.Reverse(), (await backend.GetIssueComments("KUND-2"))!.Select(c => c.CommentAsHtml!.Replace("<p>", "").Replace("</p>", "")));

        Assert.Equal(new[] { "KUND-4" }, (await backend.SearchIssues("export", 0, 10, "KUND"))!.Select(i => i.Key));
        Assert.Contains(portal.Http.Requests, r => r.Route == "GET Issue/Search");
        var issue = (await backend.GetIssue("KUND-4"))!;
        issue.Summary = "Exportera till Excel";
        Assert.Equal("Exportera till Excel", (await backend.UpdateIssue(issue)).Result!.Summary);

        // Removing project 10001 from company 2 returns that project, WEB, so a refresh of the
        // company leaves only KUND.
        var removed = await backend.RemoveCompanyProject("10001", 2);
        Assert.Equal("WEB", removed.Result!.Key);
        Assert.Equal(new[] { "KUND" }, (await backend.RefreshCompany(2))!.Projects!.Select(p => p.Key));

        var renamed = await backend.UpdateCompanyUser(new UserDTO { Id = 3, FirstName = "Ulrika", LastName = "Användare", Email = "user@kund.test" });
        Assert.Equal("Ulrika", renamed.Result!.FirstName);

        // The first chunk is marked FirstChunk at offset 0, and the second continues at offset 2.
        // The final call returns a path whose bytes are the joined chunks.
        await backend.UploadFileChunk(new FileChunk { FileName = "bild.bin", Offset = 0, Data = new byte[] { 1, 2 }, FirstChunk = true });
        var path = (await backend.UploadFileChunk(new FileChunk { FileName = "bild.bin", Offset = 2, Data = new byte[] { 3 } })).Result!;
        Assert.Equal(new byte[] { 1, 2, 3 }, await portal.Get<HttpClient>().GetByteArrayAsync(path));
    }

    [Fact]
    public void RemoveWhere_removes_in_place_and_returns_the_same_list()
    {
        var list = new List<int> { 1, 2, 3, 4 };
        // RemoveWhere changes the list in place and returns the same instance.
        Assert.Same(list, list.RemoveWhere(i => i % 2 == 0));
        Assert.Equal(new[] { 1, 3 }, list);
    }
}
