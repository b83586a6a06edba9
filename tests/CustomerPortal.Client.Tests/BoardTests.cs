/*
 * Tests the Kanban board and its app bar: project choice for each kind of user, status columns,
 * grouping by epic or component, the version filter, issue search and issue creation. Board signs
 * in, renders Kanban and dispatches SetProjectAction then SetIssuesAction, waiting until a known
 * issue shows; AccountTests reuses it. Cards, Groups and Keys read the card texts, group headings
 * and the issue keys held in the Fluxor IssuesState. Component callbacks such as SearchFunc,
 * ValueChanged and OnClearButtonClick are called directly instead of typing into the rendered
 * inputs.
 */
using Bunit;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Dialog.Issue;
using CustomerPortal.Client.Pages.Board;
using CustomerPortal.Client.Shared.Menu;
using CustomerPortal.Client.Store.Features.Issue.Actions.Set;
using CustomerPortal.Client.Store.Features.Project.Actions.Set;
using CustomerPortal.Client.Store.State;
using CustomerPortal.Client.Tests.Helpers;
using Fluxor;

namespace CustomerPortal.Client.Tests;

public class BoardTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Card texts are joined with "|", and tests check them with Contains against single issue
    /// keys.
    /// </summary>
    internal static string Cards(IRenderedComponent<Bunit.Rendering.ContainerFragment> cut) => string.Join("|", cut.FindAll(".card").Select(c => c.TextContent));

    /// <summary>
    /// Split on ' ' with RemoveEmptyEntries collapses runs of spaces, so "Inloggning   (2 ärenden)"
    /// becomes "Inloggning (2 ärenden)".
    /// </summary>
    private static List<string> Groups(IRenderedComponent<Bunit.Rendering.ContainerFragment> cut) =>
        cut.FindAll(".Custom-ExpansionPanel .name p").Select(p => string.Join(' ', p.TextContent.Split(' ', StringSplitOptions.RemoveEmptyEntries))).ToList();

    /// <summary>
    /// A null issue list yields an empty sequence, so assertions can poll this before any issues
    /// have loaded.
    /// </summary>
    private static IEnumerable<string?> Keys(Portal portal) => portal.Get<IState<IssuesState>>().Value.CurrentIssues?.Select(i => i.Key) ?? Array.Empty<string?>();

    /// <summary>
    /// Signs in and renders the board the way the app bar leaves it after choosing KUND.
    /// </summary>
    internal static async Task<(Portal, IRenderedComponent<Bunit.Rendering.ContainerFragment>)> Board(string email = "user@kund.test", string password = "User123!")
    {
        var portal = new Portal();
        await portal.SignIn(email, password);
        var cut = portal.Render<Kanban>();
        var project = (await portal.Backend.GetProject("KUND"))!;
        // Both dispatches run inside InvokeAsync so reducers and re-renders happen on the
        // renderer's dispatcher. The project is set before its issues are requested.
        await cut.InvokeAsync(() =>
        {
            portal.Get<IDispatcher>().Dispatch(new SetProjectAction(project));
            portal.Get<IDispatcher>().Dispatch(new SetIssuesAction("KUND"));
        });
        // Waiting for a known key guarantees that callers receive a board that already shows its
        // issues.
        cut.WaitForAssertion(() => Assert.Contains("KUND-2", cut.Markup), Patience);
        return (portal, cut);
    }

    [Fact]
    public async Task Project_picker_loads_the_chosen_project_for_each_kind_of_user()
    {
        using (var portal = new Portal())
        {
            await portal.SignIn("superadmin@portal.test", "Super123!");
            // AppBar gets the DataVariant parameter "Kanban"; 7 is only the sequence number of
            // that render-tree attribute.
            var cut = portal.Render<AppBar>(b => b.AddAttribute(7, "DataVariant", "Kanban"));
            var picker = cut.WaitForComponent<CustomAutoComplete<ProjectDTO>>(Patience);
            // A super admin gets an autocomplete. Searching "webb" must return one project, and
            // choosing it must fill the store with its issues, the project, four statuses and two
            // versions.
            var found = (await picker.Instance.SearchFunc("webb")).ToList();
            Assert.Equal(new[] { "WEB" }, found.Select(p => p.Key));
            await cut.InvokeAsync(() => picker.Instance.ValueChanged.InvokeAsync(found[0]));
            cut.WaitForAssertion(() => Assert.Equal(new[] { "WEB-1" }, Keys(portal)), Patience);
            Assert.Equal("WEB", portal.Get<IState<ProjectState>>().Value.CurrentProject?.Key);
            Assert.Equal(4, portal.Get<IState<StatusState>>().Value.CurrentStatus?.Count());
            Assert.Equal(new[] { "1.0", "1.1" }, portal.Get<IState<VersionState>>().Value.CurrentVersions?.Select(v => v.Name));
        }

        using (var portal = new Portal())
        {
            await portal.SignIn("user@kund.test", "User123!");
            var cut = portal.Render<AppBar>(b => b.AddAttribute(7, "DataVariant", "Kanban"));
            var select = cut.WaitForComponent<CustomSelect<ProjectDTO>>(Patience);
            // An ordinary user gets a select instead. ValueChanged is fed a DTO built in the test,
            // carrying only Id, Key and Name.
            await cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(new ProjectDTO { Id = "10001", Key = "WEB", Name = "Webbplatsen" }));
            cut.WaitForAssertion(() => Assert.Equal(new[] { "WEB-1" }, Keys(portal)), Patience);
        }

        using (var portal = new Portal())
        {
            await portal.SignIn("other@annat.test", "Other123!");
            // This user gets no select at all: the project name appears and its single issue loads
            // without any choice being made.
            var cut = portal.Render<AppBar>(b => b.AddAttribute(7, "DataVariant", "Kanban"));
            cut.WaitForAssertion(() => Assert.Contains("Annat projekt", cut.Markup), Patience);
            cut.WaitForAssertion(() => Assert.Equal(new[] { "ANNAT-1" }, Keys(portal)), Patience);
            Assert.Empty(cut.FindComponents<CustomSelect<ProjectDTO>>());
        }
    }

    [Fact]
    public async Task Board_shows_a_column_per_status_and_groups_cards_by_epic_or_component()
    {
        var (portal, cut) = await Board();
        using var _ = portal;
        // Columns follow the status order. Epic grouping yields three headings with issue counts,
        // and KUND-1 must not render as a card.
        Assert.Equal(new[] { "Att göra", "Redo för test", "Test pågår", "Test OK" }, cut.FindAll(".status").Select(s => s.TextContent));
        Assert.Equal(new[] { "Inloggning (2 ärenden)", "Rapporter (1 ärende)", "Ärenden utan gruppering (2 ärenden)" }, Groups(cut));
        Assert.DoesNotContain("KUND-1", Cards(cut));

        // The second tab switches to component grouping, and the chosen tab index is kept in
        // storage as "1".
        cut.FindAll(".mud-tab")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Frontend (2 ärenden)", "Backend (2 ärenden)", "Ärenden utan gruppering (1 ärende)" }, Groups(cut)), Patience);
        cut.WaitForAssertion(() => Assert.Equal("1", portal.Storage["Grouping"]), Patience);
    }

    /// <summary>
    /// Either the statuses or the versions request is held until the issues have arrived. Once it
    /// is released, the grouping must appear and the version filter must become enabled, so the
    /// board copes with answers arriving in either order.
    /// </summary>
    [Theory]
    [InlineData("GET Project/ProjectStatuses/10000")]
    [InlineData("GET Project/ProjectVersions/KUND")]
    public async Task Board_fills_in_when_the_project_answers_after_its_issues(string heldRoute)
    {
        using var portal = new Portal();
        await portal.SignIn("user@kund.test", "User123!");
        var project = new TaskCompletionSource();
        portal.Http.Hold(heldRoute, project.Task);
        var cut = portal.Render<Kanban>();
        await cut.InvokeAsync(async () =>
        {
            portal.Get<IDispatcher>().Dispatch(new SetProjectAction((await portal.Backend.GetProject("KUND"))!));
            portal.Get<IDispatcher>().Dispatch(new SetIssuesAction("KUND"));
        });
        cut.WaitForAssertion(() => Assert.Contains("KUND-2", Keys(portal)), Patience);
        project.SetResult();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Inloggning (2 ärenden)", "Rapporter (1 ärende)", "Ärenden utan gruppering (2 ärenden)" }, Groups(cut)), Patience);
        cut.WaitForAssertion(() => Assert.False(cut.FindComponent<CustomAutoComplete<ProjectVersionDto>>().Instance.Disabled), Patience);
    }

    [Fact]
    public async Task Version_filter_narrows_the_board_and_clearing_it_shows_all_again()
    {
        var (portal, cut) = await Board();
        using var _ = portal;
        var versions = cut.FindComponent<CustomAutoComplete<ProjectVersionDto>>();
        // Searching "1.0" must match exactly one version. Choosing it hides KUND-3 and keeps
        // KUND-2 and KUND-4; clearing through OnClearButtonClick shows KUND-3 again.
        var found = (await versions.Instance.SearchFunc("1.0")).ToList();
        await cut.InvokeAsync(() => versions.Instance.ValueChanged.InvokeAsync(found.Single()));
        cut.WaitForAssertion(() => Assert.DoesNotContain("KUND-3", Cards(cut)), Patience);
        Assert.Contains("KUND-2", Cards(cut));
        Assert.Contains("KUND-4", Cards(cut));

        await cut.InvokeAsync(() => versions.Instance.OnClearButtonClick.InvokeAsync());
        cut.WaitForAssertion(() => Assert.Contains("KUND-3", Cards(cut)), Patience);
    }

    [Fact]
    public async Task Issue_search_leaves_out_epics_and_opens_the_chosen_issue()
    {
        var (portal, cut) = await Board();
        using var _ = portal;
        var bar = portal.Render<AppBar>(b => b.AddAttribute(7, "DataVariant", "Kanban"));
        var search = bar.WaitForComponent<CustomAutoComplete<IssuesDto>>(Patience);
        // Searching by an epic's name returns nothing, while the lowercase key "kund-4" still
        // finds exactly one issue.
        Assert.Empty(await search.Instance.SearchFunc("Inloggning"));
        var hits = (await search.Instance.SearchFunc("kund-4")).ToList();
        Assert.Equal("Exportera ärenden", hits.Single().Summary);

        await bar.InvokeAsync(() => search.Instance.ValueChanged.InvokeAsync(hits[0]));
        // Choosing a hit puts its key into the selectedIssue query and opens it in TargetedIssue.
        cut.WaitForAssertion(() => Assert.EndsWith("/Kanban?selectedIssue=KUND-4", portal.Navigation.Uri), Patience);
        cut.WaitForAssertion(() => Assert.Equal("KUND-4", cut.FindComponent<TargetedIssue>().Instance.Issue?.Key), Patience);
    }

    [Fact]
    public async Task Create_issue_needs_a_summary_then_is_created_on_the_server_and_opened()
    {
        var (portal, cut) = await Board();
        using var _ = portal;
        // The editor's content is read through JS interop. This setup answers every getContent
        // call with fixed HTML, so the stored description can be checked.
        portal.Ctx.JSInterop.Setup<string>("tinyEditor.getContent", _ => true).SetResult("<p>Steg för steg</p>");
        cut.Find(".navButton").Click();
        cut.WaitForAssertion(() => Assert.Contains("Skapa ärende för", cut.Markup), Patience);
        cut.WaitForAssertion(() => Assert.Contains("Standard", cut.Find(".create-issue-form").InnerHtml), Patience);

        // Submitting without a summary shows the required message. After a summary is filled in,
        // the new issue must get the next key, KUND-8, and open in TargetedIssue.
        cut.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.Contains("Ange en sammanfattning", cut.Markup), Patience);
        cut.Find(".create-issue-form input").Change("Knappen saknas");
        cut.Find("#dialog_submit").Click();

        cut.WaitForAssertion(() => Assert.Contains("KUND-8", Keys(portal)), Patience);
        cut.WaitForAssertion(() => Assert.Equal("Knappen saknas", cut.FindComponent<TargetedIssue>().Instance.Issue?.Summary), Patience);
        Assert.Contains("Steg för steg", cut.Find("#issue-description").TextContent);
        var created = (await portal.Backend.GetIssue("KUND-8"))!;
        // The backend copy must carry the editor's HTML, the type Task and the priority Standard,
        // compared as one tuple.
        Assert.Equal(("<p>Steg för steg</p>", "Task", "Standard"), (created.DescriptionAsHtml, created.IssueType?.Name, created.Priority?.Name));

        // From here the create request throws HttpRequestException. After the failed submit, the
        // dialog's submit button must end up enabled.
        portal.Http.On("POST Issue/CreateIssue", _ => throw new HttpRequestException("offline"));
        cut.Find(".navButton").Click();
        cut.WaitForAssertion(() => cut.Find(".create-issue-form input").Change("Utan nät"), Patience);
        cut.Find("#dialog_submit").Click();
        cut.WaitForAssertion(() => Assert.False(cut.Find("#dialog_submit").HasAttribute("disabled")), Patience);
    }
}
