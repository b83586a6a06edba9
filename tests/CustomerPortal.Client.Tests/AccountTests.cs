/*
 * Exercises the client's sign-in, session check, sign-out, forgotten-password, invitation and
 * token-renewal flows. It renders pages through the Portal test host and asserts on markup,
 * navigation, local storage, the shared HttpClient's Authorization header and the backend requests
 * that were recorded. Each test builds and disposes its own Portal, so storage, store state and
 * request logs never carry over between tests. Portal.SignIn seeds a session without rendering
 * Login, and LapseToken comes before the cases that expect a token/refresh request. Every
 * asynchronous UI change is awaited with WaitForAssertion, bounded by Patience.
 */
using Bunit;
using CustomerPortal.Client.Pages.Authentication;
using CustomerPortal.Client.Pages.Authentication.Login;
using CustomerPortal.Client.Pages.Authentication.Logout;
using CustomerPortal.Client.Pages.Authentication.Reset;
using CustomerPortal.Client.Pages.Authentication.ResetPassword;
using CustomerPortal.Client.Service;
using CustomerPortal.Client.Shared;
using CustomerPortal.Client.Store.State;
using CustomerPortal.Client.Tests.Helpers;
using Fluxor;

namespace CustomerPortal.Client.Tests;

public class AccountTests
{
    /// <summary>
    /// This is the upper bound for every WaitForAssertion and retried click in the class. A render
    /// that has not settled within ten seconds fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Sign_in_stores_the_tokens_and_opens_the_board_and_refusals_show_their_messages()
    {
        using var portal = new Portal();
        var cut = portal.Render<Login>();
        // Waiting for the welcome text makes sure Login finished its first asynchronous render
        // before its inputs are queried. Until then FindAll would find no fields.
        cut.WaitForAssertion(() => Assert.Contains("Välkommen", cut.Markup), Patience);

        // A malformed address is entered with no password. Submitting must show both field errors:
        // the password one is awaited, and the email prompt is then checked on the same markup.
        cut.FindAll("input")[0].Change("not-an-email");
        cut.Find("#submit_button").Click();
        cut.WaitForAssertion(() => Assert.Contains("Fältet för lösenord får inte vara tomt", cut.Markup), Patience);
        Assert.Contains("Ange e-postadress för att fortsätta.", cut.Markup);

        // A well-formed address with a wrong password passes the form checks, so the refusal text
        // comes from the backend answer and is read from the .text-error element.
        cut.FindAll("input")[0].Change("user@kund.test");
        cut.Find("input[type=password]").Input("wrong");
        cut.Find("#submit_button").Click();
        cut.WaitForAssertion(() => Assert.Contains("Fel e-postadress eller lösenord", cut.Find(".text-error").TextContent), Patience);

        cut.Find("input[type=password]").Input("User123!");
        // Submitting with Enter instead of the button covers the keyboard path. Success must leave
        // navigation on /Kanban, both tokens in storage and a bearer scheme on the shared
        // HttpClient.
        await portal.PressEnter(cut);
        cut.WaitForAssertion(() => Assert.EndsWith("/Kanban", portal.Navigation.Uri), Patience);
        Assert.True(portal.Storage.ContainsKey("authToken") && portal.Storage.ContainsKey("refreshToken"));
        Assert.Equal("bearer", portal.Get<HttpClient>().DefaultRequestHeaders.Authorization?.Scheme);
    }

    [Fact]
    public async Task Root_check_sends_a_signed_in_user_to_the_board_and_others_to_sign_in()
    {
        // CheckAuth is driven by four isolated sessions: a valid one, a lapsed token with a good
        // refresh token, a lapsed token with an unknown refresh token, and no session at all.
        using (var portal = new Portal())
        {
            await portal.SignIn("admin@kund.test", "Admin123!");
            var cut = portal.Render<CheckAuth>();
            cut.WaitForAssertion(() => Assert.EndsWith("/Kanban", portal.Navigation.Uri), Patience);
        }

        using (var portal = new Portal())
        {
            await portal.SignIn("admin@kund.test", "Admin123!");
            portal.LapseToken();
            var cut = portal.Render<CheckAuth>();
            cut.WaitForAssertion(() => Assert.EndsWith("/Kanban", portal.Navigation.Uri), Patience);
            // Assert.Single proves that the lapsed token caused exactly one refresh request,
            // neither none nor a repeat.
            Assert.Single(portal.Http.Requests, r => r.Route == "POST token/refresh");
        }

        using (var portal = new Portal())
        {
            await portal.SignIn("admin@kund.test", "Admin123!");
            portal.LapseToken();
            // Stored values are JSON strings, hence the inner quotes. An unrecognised refresh
            // token must end on /Login, and the IsActive request shows that the check reached the
            // server before it gave up.
            portal.Storage["refreshToken"] = "\"unknown\"";
            var cut = portal.Render<CheckAuth>();
            cut.WaitForAssertion(() => Assert.EndsWith("/Login", portal.Navigation.Uri), Patience);
            Assert.Contains(portal.Http.Requests, r => r.Route == "GET Account/IsActive");
        }

        using (var portal = new Portal())
        {
            // Storage holds only a project key and no tokens. The check must send the visitor to
            // sign in and remove the leftover key.
            portal.Storage["ProjectKey"] = "\"KUND\"";
            var cut = portal.Render<CheckAuth>();
            cut.WaitForAssertion(() => Assert.EndsWith("/Login", portal.Navigation.Uri), Patience);
            Assert.DoesNotContain("ProjectKey", portal.Storage.Keys);
        }
    }

    [Fact]
    public async Task Layout_renews_a_lapsed_token_before_the_app_bar_asks_who_is_signed_in()
    {
        using var portal = new Portal();
        await portal.SignIn("admin@kund.test", "Admin123!");
        portal.LapseToken();
        // MainLayout is rendered after the token lapsed. The signed-in user's display name
        // appearing in the login display proves the renewal finished before the app bar asked who
        // is signed in.
        var cut = portal.Render<MainLayout>();
        cut.WaitForAssertion(() => Assert.Equal("Adam Admin", cut.Find(".login-display .mud-typography").TextContent), Patience);
    }

    [Fact]
    public async Task Sign_out_clears_storage_store_and_header_and_opens_sign_in()
    {
        // Starting from a filled board gives sign-out something to clear: issues and project in
        // the Fluxor store, tokens in storage and the Authorization header.
        var (portal, board) = await BoardTests.Board();
        using var _ = portal;
        var cut = portal.Render<Logout>();
        cut.WaitForAssertion(() => Assert.EndsWith("/Login", portal.Navigation.Uri), Patience);
        // The issues state may change after the navigation does, so it is awaited on its own
        // rather than asserted once.
        cut.WaitForAssertion(() => Assert.Null(portal.Get<IState<IssuesState>>().Value.CurrentIssues), Patience);

        Assert.DoesNotContain("authToken", portal.Storage.Keys);
        Assert.DoesNotContain("refreshToken", portal.Storage.Keys);
        Assert.Null(portal.Get<HttpClient>().DefaultRequestHeaders.Authorization);
        Assert.Null(portal.Get<IState<ProjectState>>().Value.CurrentProject);
    }

    [Fact]
    public async Task Forgot_password_confirms_a_known_email_and_reports_an_unknown_one()
    {
        using var portal = new Portal();
        var cut = portal.Render<Reset>();
        cut.WaitForAssertion(() => Assert.Contains("Återställ lösenord", cut.Markup), Patience);
        // Submit starts disabled while the email field is empty, and typing any address enables
        // it.
        Assert.True(cut.Find("#submit_button").HasAttribute("disabled"));

        cut.Find("input").Input("nobody@kund.test");
        cut.WaitForAssertion(() => Assert.False(cut.Find("#submit_button").HasAttribute("disabled")), Patience);
        cut.Find("#submit_button").Click();
        // An address without an account must get the no-account message. The known address is then
        // sent with Enter and must show the e-mail-sent confirmation.
        cut.WaitForAssertion(() => Assert.Contains("Det finns inget konto med den e-postadressen.", cut.Markup), Patience);

        cut.Find("input").Input("user@kund.test");
        await portal.PressEnter(cut);
        cut.WaitForAssertion(() => Assert.Contains("Vi har skickat ett e-postmeddelande", cut.Markup), Patience);
    }

    [Fact]
    public async Task Invitation_link_sets_a_password_by_the_rules_and_signs_in_once()
    {
        using var portal = new Portal();
        // The invitation link carries code, type and a URL-encoded email. The wait lets the test
        // NavigationManager report the new URI before ResetPassword reads its query.
        portal.Navigation.NavigateTo("/ResetPassword?code=invite-ivar&type=Invite&email=invited%40kund.test");
        await Wait.Until(() => portal.Navigation.Uri.Contains("code="));
        var cut = portal.Render<ResetPassword>();
        cut.WaitForAssertion(() => Assert.Contains("Skapa lösenord", cut.Markup), Patience);
        Assert.Contains("invited@kund.test", cut.Markup);

        var fields = cut.FindAll("input[type=password]");
        fields[0].Input("abc");
        // A short lowercase password shows failed-rule markers (fa-xmark) and the uppercase rule.
        // abcDEF1! meets every shown rule, so no marker remains.
        cut.WaitForAssertion(() => Assert.Contains("fa-xmark", cut.Markup), Patience);
        Assert.Contains("Minst en versal", cut.Markup);
        fields[0].Input("abcDEF1!");
        cut.WaitForAssertion(() => Assert.DoesNotContain("fa-xmark", cut.Markup), Patience);

        // A confirmation that differs by one character keeps submit disabled; only an exact match
        // enables it.
        cut.FindAll("input[type=password]")[1].Input("abcDEF1");
        Assert.True(cut.Find("#submit_button").HasAttribute("disabled"));
        cut.FindAll("input[type=password]")[1].Input("abcDEF1!");
        cut.WaitForAssertion(() => Assert.False(cut.Find("#submit_button").HasAttribute("disabled")), Patience);
        cut.Find("#submit_button").Click();
        cut.WaitForAssertion(() => Assert.EndsWith("/Kanban", portal.Navigation.Uri), Patience);

        // The same invitation code is used again after it was consumed. The click is retried until
        // the button exists, and the error must show without the updating text and without leaving
        // /ResetPassword.
        portal.Navigation.NavigateTo("/ResetPassword?code=invite-ivar&type=Invite&email=invited%40kund.test");
        await Wait.Until(() => portal.Navigation.Uri.Contains("code="));
        var used = portal.Render<ResetPassword>();
        used.FindAll("input[type=password]")[0].Input("abcDEF1!");
        used.FindAll("input[type=password]")[1].Input("abcDEF1!");
        used.WaitForAssertion(() => used.Find("#submit_button").Click(), Patience);
        used.WaitForAssertion(() => Assert.Contains("Något gick fel", used.Find(".text-error").TextContent), Patience);
        Assert.DoesNotContain("Uppdaterar lösenord", used.Markup);
        Assert.Contains("/ResetPassword", portal.Navigation.Uri);
    }

    [Fact]
    public async Task A_token_close_to_its_end_is_renewed_before_a_request_and_a_refused_renewal_opens_sign_in()
    {
        // tokenMinutes: 1 shortens the issued token's lifetime. The interceptor registered below
        // is expected to renew it before the next backend call, as the refresh-request assertion
        // checks.
        using var portal = new Portal(tokenMinutes: 1);
        await portal.SignIn("user@kund.test", "User123!");
        var first = portal.Storage["refreshToken"];
        portal.Get<HttpInterceptorService>().RegisterEvent();

        Assert.NotNull(await portal.Backend.GetProjects());
        Assert.Contains(portal.Http.Requests, r => r.Route == "POST token/refresh");
        // A successful renewal must replace the stored refresh token, not only the access token.
        Assert.NotEqual(first, portal.Storage["refreshToken"]);
        // The last recorded request must carry the renewed access token. Storage keeps it
        // JSON-quoted, so Trim('"') strips the quotes before it is compared with the header.
        Assert.Equal($"bearer {portal.Storage["authToken"].Trim('"')}", portal.Http.Requests.Last().Authorization);

        // With an unknown refresh token the renewal is refused. The call's result is not asserted,
        // only that navigation ends on /Login.
        portal.Storage["refreshToken"] = "\"unknown\"";
        await portal.Backend.GetProjects();
        await Wait.Until(() => portal.Navigation.Uri.EndsWith("/Login"));
    }
}
