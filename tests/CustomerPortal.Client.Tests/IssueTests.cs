/*
 * Drives the issue dialog end to end, the way a user would. Each test opens a card on the board,
 * or navigates with a selectedIssue query, and then acts on the rendered markup. It then checks
 * both the component state and the data the backend holds. Board and Portal come through the
 * static using of BoardTests, and each test disposes its portal. WaitForAssertion with the shared
 * Patience timeout retries each step until asynchronous rendering or server work has caught up.
 */
using System.Net;
using Bunit;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Client.Components.Dialog;
using CustomerPortal.Client.Components.Dialog.Issue;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Tests.Helpers;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using static CustomerPortal.Client.Tests.BoardTests;

namespace CustomerPortal.Client.Tests;

public class IssueTests
{
    /// <summary>
    /// The upper bound for every WaitForAssertion and WaitForComponent in this class.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Opens an issue from its card as a user clicks it, and waits for its details.
    /// </summary>
    private static async Task<(Portal, IRenderedComponent<Bunit.Rendering.ContainerFragment>, IRenderedComponent<TargetedIssue>)> Open(string key, string email = "user@kund.test", string password = "User123!")
    {
        // Board yields the portal together with the rendered board for the given credentials. The
        // default credentials act as the ordinary customer user in most tests.
        var (portal, cut) = await Board(email, password);
        cut.FindAll(".card").First(c => c.TextContent.Contains(key)).Click();
        var issue = cut.WaitForComponent<TargetedIssue>(Patience);
        // The component can appear before its issue has loaded, so the test waits until the loaded
        // key matches the requested one.
        cut.WaitForAssertion(() => Assert.Equal(key, issue.Instance.Issue?.Key), Patience);
        return (portal, cut, issue);
    }

    [Fact]
    public async Task Details_show_the_issue_copy_its_key_and_close_back_to_the_board()
    {
        var (portal, cut, issue) = await Open("KUND-2");
        using var _ = portal;
        var details = cut.Find("#issue-details").TextContent;
        foreach (var text in new[] { "Redo för test", "Bug", "High", "Skapad", "2d" })
        {
            Assert.Contains(text, details);
        }
        // The first input holds the assignee and the second the reporter. The assignee test below
        // confirms this order by saving through fields[0] and fields[1].
        Assert.Equal(new[] { "Ulla Användare", "Adam Admin" }, cut.FindAll("#issue-details input").Select(i => i.GetAttribute("value")));
        Assert.Contains("Sidan blir tom efter fel lösenord.", cut.Find("#issue-description").TextContent);

        cut.Find(".titleLink").Click();
        // Only the JS invocation is checked; its arguments are not.
        Assert.Contains(portal.Ctx.JSInterop.Invocations, i => i.Identifier == "extensions.CopyToClipboard");
        cut.FindAll(".dialog-close").Last().Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<TargetedIssue>()), Patience);
        // Closing must remove the issue component and also leave a route ending in /Kanban, which
        // drops the selectedIssue query.
        cut.WaitForAssertion(() => Assert.EndsWith("/Kanban", portal.Navigation.Uri), Patience);
    }

    [Fact]
    public async Task Another_companys_issue_shows_the_no_permission_view()
    {
        var portal = new Portal();
        using var _ = portal;
        await portal.SignIn("other@annat.test", "Other123!");
        // The page reads the query when it first renders, so navigation has to finish before
        // Render.
        portal.Navigation.NavigateTo("/Kanban?selectedIssue=KUND-2");
        await Wait.Until(() => portal.Navigation.Uri.Contains("selectedIssue"));
        var cut = portal.Render<CustomerPortal.Client.Pages.Board.Kanban>();
        cut.WaitForAssertion(() => Assert.Contains("Det verkar inte som att du har behörighet", cut.Markup), Patience);
        // The TargetedIssue component still renders in this case, but with no issue loaded.
        Assert.Null(cut.FindComponent<TargetedIssue>().Instance.Issue);
    }

    [Fact]
    public async Task Status_button_moves_the_card_at_once_and_on_the_server()
    {
        var (portal, cut, _) = await Open("KUND-2");
        using var __ = portal;
        // The status button closes the dialog and moves the card without waiting for the user to
        // reopen anything.
        cut.Find(".d-flex > .status-button-ok").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<TargetedIssue>()), Patience);
        cut.WaitForAssertion(() =>
        {
            var column = cut.FindAll(".board").First(b => b.TextContent.Contains("KUND-2"));
            // Index 2 means the card's column is the third child of its parent.
            Assert.Equal(2, column.ParentElement!.Children.ToList().IndexOf(column));
        }, Patience);
        cut.WaitForAssertion(() => Assert.Equal("10400", portal.Backend.GetIssue("KUND-2").Result!.Status!.Id), Patience);

        // Gives the position of the column that holds the card with the given key among its
        // sibling columns.
        int Column(string key)
        {
            var column = cut.FindAll(".board").First(b => b.TextContent.Contains(key));
            return column.ParentElement!.Children.ToList().IndexOf(column);
        }
        var before = Column("KUND-3");
        // The fake HTTP layer answers this transition with a 400 status and the body "Nej", so the
        // move fails on the server.
        portal.Http.On("GET Issue/KUND-3/Transition/71", "Nej", HttpStatusCode.BadRequest);
        cut.FindAll(".card").First(c => c.TextContent.Contains("KUND-3")).Click();
        // Retried until the status button exists in the reopened dialog.
        cut.WaitForAssertion(() => cut.Find(".d-flex > .status-button-ok").Click(), Patience);
        cut.WaitForAssertion(() => Assert.Contains(portal.Http.Requests, r => r.Route == "GET Issue/KUND-3/Transition/71"), Patience);
        // After the failed request, the card must end up in the column it started in.
        cut.WaitForAssertion(() => Assert.Equal(before, Column("KUND-3")), Patience);
    }

    [Fact]
    public async Task Description_is_edited_in_the_editor_and_saved_on_the_server()
    {
        var (portal, cut, _) = await Open("KUND-4");
        using var __ = portal;
        // The editor's content comes from the tinyEditor.getContent JS call, answered here only
        // for the description editor's id.
        portal.Ctx.JSInterop.Setup<string>("tinyEditor.getContent", i => (string)i.Arguments[0]! == "tinyEditorDescription").SetResult("<p>Ny beskrivning</p>");
        cut.Find("#issue-description .hover-input").Click();
        cut.WaitForAssertion(() => cut.Find("#tinyEditorDescription"), Patience);
        cut.FindAll("#issue-description .customButton").First(b => b.TextContent == "Spara").Click();
        cut.WaitForAssertion(() => Assert.Contains("Ny beskrivning", cut.Find("#issue-description .hover-input").TextContent), Patience);
        cut.WaitForAssertion(() => Assert.Equal("<p>Ny beskrivning</p>", portal.Backend.GetIssue("KUND-4").Result!.DescriptionAsHtml), Patience);
    }

    [Fact]
    public async Task Comments_are_added_and_edited_and_removed_by_their_author_only()
    {
        var (portal, cut, issue) = await Open("KUND-2");
        using var __ = portal;
        // Only one comment menu is shown, so only one of the issue's comments offers edit and
        // remove to the signed-in user.
        Assert.Single(cut.FindAll(".commentMenu"));
        portal.Ctx.JSInterop.Setup<string>("tinyEditor.getContent", i => (string)i.Arguments[0]! == "tinyEditorComment").SetResult("<p>Tack!</p>");
        // The fourth ancestor of the placeholder input is the clickable wrapper that opens the
        // comment editor.
        cut.Find("#issue-description input[placeholder='Skriv en kommentar...']").ParentElement!.ParentElement!.ParentElement!.ParentElement!.Click();
        cut.WaitForAssertion(() => cut.Find("#tinyEditorComment"), Patience);
        cut.FindAll("#issue-description .customButton").First(b => b.TextContent == "Spara").Click();
        // The count goes from 2 to 3 in the dialog's state, and the next line checks the same
        // count on the server.
        cut.WaitForAssertion(() => Assert.Equal(3, issue.Instance.Issue!.Comments!.Count), Patience);
        Assert.Equal(3, (await portal.Backend.GetIssueComments("KUND-2"))!.Count());

        // This sets the text that the save after editing will read from the editor.
        portal.Ctx.JSInterop.Setup<string>("tinyEditor.getContent", i => (string)i.Arguments[0]! == "tinyEditorComment").SetResult("<p>Tack så mycket!</p>");
        cut.Find(".commentMenu button").Click();
        // Menu items exist only while the popover is open, so the click is retried until it
        // appears.
        cut.WaitForAssertion(() => cut.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Contains("Redigera")).Click(), Patience);
        cut.WaitForAssertion(() => cut.Find("#tinyEditorComment"), Patience);
        cut.FindAll("#issue-description .customButton").First(b => b.TextContent == "Spara").Click();
        cut.WaitForAssertion(() => Assert.Contains("Tack så mycket!", cut.Find("#issue-description").TextContent), Patience);
        cut.WaitForAssertion(() => Assert.Contains(portal.Backend.GetIssueComments("KUND-2").Result!, c => c.CommentAsHtml == "<p>Tack så mycket!</p>"), Patience);

        cut.Find(".commentMenu button").Click();
        cut.WaitForAssertion(() => cut.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Contains("Ta bort")).Click(), Patience);
        cut.WaitForAssertion(() => Assert.Contains("Vill du ta bort kommentaren?", cut.Markup), Patience);
        // The first alert button is the confirm button; the confirm-dialog test below shows that
        // index 0 gives Data true.
        cut.FindAll(".alert .customButton")[0].Click();
        cut.WaitForAssertion(() => Assert.Equal(2, issue.Instance.Issue!.Comments!.Count), Patience);
        cut.WaitForAssertion(() => Assert.Equal(2, portal.Backend.GetIssueComments("KUND-2").Result!.Count()), Patience);
        // None of the remaining comments contains "Tack", so this proves the edited comment is
        // gone from the view.
        Assert.DoesNotContain("Tack", cut.Find("#issue-description").TextContent);
    }

    [Fact]
    public async Task Attachments_upload_show_more_open_in_the_carousel_download_and_delete()
    {
        var (portal, cut, issue) = await Open("KUND-2");
        using var __ = portal;
        // Three attachments are shown before the upload.
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".img-card").Count), Patience);
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("a", "a.txt"), InputFileContent.CreateFromText("b", "b.txt"));
        cut.WaitForAssertion(() => Assert.Equal(5, (portal.Backend.GetIssueAttachments("KUND-2").Result ?? []).Count()), Patience);
        // Once the server holds 5 attachments, the collapsed view shows 4 cards until the toggle
        // expands it to all 5.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".img-card").Count), Patience);
        cut.Find(".ToggleButton").Click();
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".img-card").Count), Patience);
        Assert.Contains("Visa mindre", cut.Find(".ToggleButton").TextContent);

        var shown = issue.Instance.Issue!.Attachments!.First(a => a.FileName == "a.txt");
        cut.FindAll(".img-card").First(c => c.TextContent.Contains("a.txt")).Click();
        var carousel = cut.WaitForComponent<BigImage>(Patience);
        cut.WaitForAssertion(() => Assert.Equal("a.txt", carousel.Instance.Name), Patience);
        // In the carousel, icon button 1 downloads and icon button 0 deletes.
        carousel.FindAll(".mud-icon-button")[1].Click();
        // The second argument of downloadFile is the file name.
        cut.WaitForAssertion(() => Assert.Contains(portal.Ctx.JSInterop.Invocations, i => i.Identifier == "extensions.downloadFile" && (string?)i.Arguments[1] == "a.txt"), Patience);
        carousel.FindAll(".mud-icon-button")[0].Click();
        cut.WaitForAssertion(() => cut.FindAll(".alert .customButton")[0].Click(), Patience);
        cut.WaitForAssertion(() => Assert.DoesNotContain(portal.Backend.GetIssueAttachments("KUND-2").Result!, a => a.Id == shown.Id), Patience);
        // After the delete, the carousel's Name must still match the attachment at its current
        // Index.
        Assert.Equal(carousel.Instance.Attachments[carousel.Instance.Index].FileName, carousel.Instance.Name);

        var zip = cut.FindAll(".img-card").First(c => c.TextContent.Contains("loggar.zip"));
        zip.QuerySelectorAll(".action-container button")[0].Click();
        cut.WaitForAssertion(() => cut.FindAll(".alert .customButton")[0].Click(), Patience);
        cut.WaitForAssertion(() => Assert.DoesNotContain("loggar.zip", cut.Find("#issue-description").TextContent), Patience);
        // Two of the five attachments were deleted, so 3 remain on the server.
        Assert.Equal(3, (await portal.Backend.GetIssueAttachments("KUND-2"))!.Count());
    }

    [Fact]
    public async Task Assignee_and_reporter_are_picked_from_a_user_search_and_saved()
    {
        var (portal, cut, _) = await Open("KUND-2");
        using var __ = portal;
        var fields = cut.FindComponents<MudAutocomplete<UserDTO>>();
        // SearchFunc is called directly instead of typing into the field; "adam" must match
        // exactly one user.
        var found = (await fields[0].Instance.SearchFunc!("adam", CancellationToken.None)).ToList();
        Assert.Equal(new[] { "Adam" }, found.Select(u => u.FirstName));
        // ValueChanged goes through cut.InvokeAsync so it runs on the renderer's dispatcher.
        await cut.InvokeAsync(() => fields[0].Instance.ValueChanged.InvokeAsync(found[0]));
        var ulla = (await fields[1].Instance.SearchFunc!("ulla", CancellationToken.None)).Single();
        await cut.InvokeAsync(() => fields[1].Instance.ValueChanged.InvokeAsync(ulla));

        cut.WaitForAssertion(() => Assert.Equal(new[] { "Adam Admin", "Ulla Användare" }, cut.FindAll("#issue-details input").Select(i => i.GetAttribute("value"))), Patience);
        cut.WaitForAssertion(() =>
        {
            var saved = portal.Backend.GetIssue("KUND-2").Result!;
            // Both the assignee and the reporter must reach the server, not only the inputs.
            Assert.Equal(("Adam", "Ulla"), (saved.Assignee?.FirstName, saved.Reporter?.FirstName));
        }, Patience);
    }

    [Fact]
    public async Task Confirm_dialog_renders_each_type_and_gives_confirm_cancel_or_closed()
    {
        // Only the dialog service is needed, so no server is started. The rendered MudText gives a
        // dispatcher and markup root for the dialogs.
        using var portal = new Portal(withServer: false);
        var cut = portal.Render<MudText>();
        var dialogs = portal.Get<IDialogService>();
        // Opens a confirm dialog with a body and confirm text given as translation keys. The
        // cancel button appears only when cancel is set.
        Task<DialogResult> Ask(DialogTypes type, string? cancel = null) =>
            cut.InvokeAsync(() => dialogs.ConfirmAsync(new AlertDialogModel { Type = type, Body = "DIALOG.REMOVE_USER_BODY", Confirm = "GENERAL.REMOVE", Cancel = cancel }));

        foreach (var type in new[] { DialogTypes.Success, DialogTypes.Error, DialogTypes.Information, DialogTypes.Warning })
        {
            var answer = Ask(type);
            // The type sets the alert's modifier class; for example, Warning becomes
            // alert--warning.
            cut.WaitForAssertion(() => Assert.Contains($"alert--{type.ToString().ToLowerInvariant()}", cut.Find(".alert").ClassName), Patience);
            // The body key is shown as its Swedish translation.
            Assert.Contains("Vill du ta bort användaren från företaget?", cut.Find(".alert").TextContent);
            cut.FindAll(".alert .customButton")[0].Click();
            Assert.Equal(true, (await answer).Data);
        }

        // With Cancel set there is a second button, and clicking it returns Data false.
        var cancelled = Ask(DialogTypes.Warning, "PHRASES.CONTINUE_WITHOUT_SAVING");
        cut.WaitForAssertion(() => cut.FindAll(".alert .customButton")[1].Click(), Patience);
        Assert.Equal(false, (await cancelled).Data);

        var closed = Ask(DialogTypes.Warning);
        cut.WaitForAssertion(() => cut.Find(".mud-dialog .mud-button-close").Click(), Patience);
        // Closing with the dialog's close button returns a canceled result instead of Data.
        Assert.True((await closed).Canceled);
    }
}
