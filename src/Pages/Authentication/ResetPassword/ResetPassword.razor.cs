/*
 * Renders a page for resetting or creating a password, built in C# render-tree code rather than
 * markup. On initialization it reads code, type and email from the query string. BuildRenderTree
 * nests BuildPage, BuildContent, BuildTitle and BuildForm through RenderFragment delegates, and
 * each reads shared state (Type, TrueErrors, IsError, IsSuccess, Loading, Error) that the change
 * handlers set before calling StateHasChanged. Typing a password rebuilds a rule checklist, and
 * typing the confirmation enables submit only when it equals the password field's value.
 * Submitting, by button or by Enter in the confirm field, registers the user, then logs in and
 * navigates, and shows a translated error on any failure.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Services;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using KeyboardEventArgs = Microsoft.AspNetCore.Components.Web.KeyboardEventArgs;

namespace CustomerPortal.Client.Pages.Authentication.ResetPassword;
    /// <summary>
    /// Served at /ResetPassword inside EmptyLayout; the values it needs arrive in the query string
    /// read by OnInitialized.
    /// </summary>
    [Layout(typeof(EmptyLayout))]
    [Route("/ResetPassword")]
    public class ResetPassword : ComponentWithTranslations
    {
        /// <summary>
        /// Markup passed as AdornmentIcon to both password fields; it appears only when a field's
        /// Adornment is End, which each field decides from its own error state.
        /// </summary>
        private const string ErrorAdornmentIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 18 19\"><g id=\"Group_384\" data-name=\"Group 384\" transform=\"translate(-1618 -591)\"><g id=\"Ellipse_176\" data-name=\"Ellipse 176\" transform=\"translate(1618 591)\" fill=\"#fff\" stroke=\"#b71518\" stroke-width=\"1.5\"><circle cx=\"9\" cy=\"9\" r=\"9\" stroke=\"none\"/><circle cx=\"9\" cy=\"9\" r=\"8.25\" fill=\"none\"/></g><text id=\"_\" data-name=\"!\" transform=\"translate(1618 591)\" fill=\"#b71518\" font-size=\"13\" font-family=\"Poppins-Bold, Poppins\" font-weight=\"700\"><tspan x=\"6\" y=\"14\">!</tspan></text></g></svg>";

        /// <summary>
        /// Used to subscribe to Enter keydowns inside the element with id "form", from
        /// OnAfterRenderAsync, and released in Dispose.
        /// </summary>
        [Inject] private IKeyInterceptorService KeyInterceptor { get; set; }
        [Inject] private IJSInProcessRuntime Js { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IBackendService Service { get; set; }
        /// <summary>
        /// Set by the reference capture in BuildContent, so it stays null until the first render
        /// has run; HandleRegistration uses null-conditional access for that reason.
        /// </summary>
        private MudForm FormRef { get; set; }
        /// <summary>
        /// Its Value is what the confirm field's validation and UpdateConfirmPassword compare
        /// against, not _registerUser.Password.
        /// </summary>
        private CustomTextField<string> PasswordRef { get; set; }
        private CustomTextField<string> ConfirmPasswordRef { get; set; }
        /// <summary>
        /// Loading shows the spinner and blocks a second submission, IsError drives the password
        /// field's error state, and IsSuccess enables the submit button.
        /// </summary>
        private bool Loading { get; set; } = false;
        private bool IsError { get; set; } = false;
        private bool IsSuccess { get; set; } = false;
        /// <summary>
        /// Serves as both the form model and the request body; the change handlers fill Password
        /// and ConfirmPassword, and HandleRegistration copies Code, Email and Type in just before
        /// sending.
        /// </summary>
        private readonly RegisterUser _registerUser = new();
        /// <summary>
        /// Rebuilt on every password change from both strength checks; each entry renders as a
        /// cross when IsError is true and as a check otherwise.
        /// </summary>
        private List<ErrorModel> TrueErrors { get; set; } = new();

        /// <summary>
        /// Each holds a raw query-string value, or null when that parameter is absent from the URL.
        /// </summary>
        private string Code { get; set; }
        private string Email { get; set; } 
        /// <summary>
        /// The value "Invite" switches the title, reveals the email block and changes the button
        /// key; any other value, or null, gives the reset wording.
        /// </summary>
        private string Type { get; set; } 

        /// <summary>
        /// Item1 is the message and Item2 whether to show it; the default (null, false) keeps it
        /// hidden until a submission fails.
        /// </summary>
        private (string, bool) Error { get; set; }

        /// <summary>
        /// Sequence numbers are distinct constants across all builder methods, so Blazor's diff can
        /// match each frame between renders; any added frame needs its own fixed number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(2, "Class", "h-full layout d-flex justify-center align-center");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildPage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Fixed-height wrapper holding a column container raised to z-index 2, with BuildContent
        /// as its child content.
        /// </summary>
        private void BuildPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "height: 550px;min-width: 560px;");
            builder.OpenComponent<MudContainer>(6);
            builder.AddAttribute(7, "Class", " d-flex justify-center align-center flex-column gap-6");
            builder.AddAttribute(8, "Style", "z-index: 2; position: relative;");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits the logo markup, the title block and the MudForm bound to _registerUser, capturing
        /// the form into FormRef for validation at submit time.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(10, "<div class=\"brand-container\"><img alt=\"TorteVik brand logo\" class=\"brand-img\" src=\"images/Tortevik-Logo.png\"></div>\n            ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "d-flex flex-column justify-center align-center ");
            builder.OpenComponent<MudText>(13);
            builder.AddAttribute(14, "Style", "font-size: 45px; font-weight: 800");
            builder.AddAttribute(15, "Typo", Typo.h2);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildTitle);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n            ");
            builder.OpenComponent<MudForm>(20);
            builder.AddAttribute(21, "id", "form");
            builder.AddAttribute(22, "Model", _registerUser);
            builder.AddAttribute(23, "Class", "mt-4");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)BuildForm);
            builder.AddComponentReferenceCapture(123, value => FormRef = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// The early return makes exactly one of the two translated titles appear.
        /// </summary>
        private void BuildTitle(RenderTreeBuilder builder)
        {
            if (Type == "Invite")
            {
                builder.AddContent(17, Translation["GENERAL.CREATE_NEW_PASSWORD"]);
                return;
            }
            builder.AddContent(18, Translation["PHRASES.RESET_PASSWORD"]);
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "d-flex flex-column gap-6");
            builder.AddAttribute(27, "style", " min-width: 450px; position: relative;");

            builder.OpenElement(28, "div");
            // The email block stays in the DOM but is hidden with d-none unless Type is "Invite".
            builder.AddAttribute(29, "class", Type == "Invite" ? "" : "d-none");
            builder.OpenComponent<MudText>(30);
            builder.AddAttribute(31, "Typo", Typo.h4);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(b => b.AddContent(33, Translation["PHRASES.RESET_PASSWORD_FOR_EMAIL"])));
            builder.CloseComponent();
            builder.AddMarkupContent(34, "\n                        ");
            builder.OpenComponent<MudText>(35);
            builder.AddAttribute(36, "Typo", Typo.h6);
            // Shows the email taken from the query string, with fallback text when none was given.
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(b => b.AddContent(38, _registerUser.Email ?? "user@mail.example")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n                    ");

            builder.OpenElement(40, "div");
            builder.OpenComponent<CustomTextField<string>>(41);
            builder.AddAttribute(42, "Title", Translation["GENERAL.NEW_PASSWORD"]);
            builder.AddAttribute(43, "Value", _registerUser.Password);
            // Routing ValueChanged through PasswordChanged, with Immediate set, refreshes the
            // checklist and IsError on each keystroke rather than on blur.
            builder.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, PasswordChanged));
            builder.AddAttribute(45, "Immediate", true);
            builder.AddAttribute(46, "Error", IsError);
            // The adornment follows IsError, so it appears only while at least one strength entry
            // reports an error.
            builder.AddAttribute(47, "Adornment", IsError ? Adornment.End : Adornment.None);
            builder.AddAttribute(48, "AdornmentIcon", ErrorAdornmentIcon);
            builder.AddAttribute(49, "OnlyValidateIfDirty", true);
            builder.AddAttribute(50, "Placeholder", Translation["PLACEHOLDER.ENTER_PASSWORD"]);
            builder.AddAttribute(51, "InputType", InputType.Password);
            builder.AddAttribute(52, "Required", true);
            builder.AddComponentReferenceCapture(53, value => PasswordRef = (CustomTextField<string>)value);
            builder.CloseComponent();
            builder.AddMarkupContent(54, "\n                        ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "d-flex flex-column gap-1 mt-2");
            // The "must contain" heading appears only when the checklist has two or more entries.
            if (TrueErrors.Count > 1)
            {
                builder.OpenComponent<MudText>(57);
                builder.AddAttribute(58, "Typo", Typo.h5);
                builder.AddAttribute(59, "ChildContent", (RenderFragment)(b => b.AddContent(60, Translation["PHRASES.PASSWORD_MUST_CONTAIN"])));
                builder.CloseComponent();
            }
            // Entries with a null or empty Error key are skipped and the rest are sorted by Order,
            // so entries with Order 2 and 1 render the Order 1 entry first.
            foreach (var error in TrueErrors.Where(error => !string.IsNullOrEmpty(error.Error)).OrderBy(x => x.Order))
            {
                // Both branches look up "ERROR_MESSAGES." plus the entry's key; only the colour
                // and icon differ, red cross for failing rules and green check for met ones.
                if (error.IsError)
                {
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "d-flex gap-1 align-center");
                    builder.AddAttribute(63, "Style", "color: #B71518");
                    builder.OpenComponent<MudIcon>(64);
                    builder.AddAttribute(65, "Size", Size.Small);
                    builder.AddAttribute(66, "Style", "height: 15px; width: 15px");
                    builder.AddAttribute(67, "Icon", "fa-solid fa-xmark");
                    builder.CloseComponent();
                    builder.AddMarkupContent(68, "\n                                        ");
                    builder.OpenComponent<MudText>(69);
                    builder.AddAttribute(70, "Style", "color: inherit; font-size: 14px");
                    builder.AddAttribute(71, "Typo", Typo.h6);
                    builder.AddAttribute(72, "ChildContent", (RenderFragment)(b => b.AddContent(73, Translation["ERROR_MESSAGES." + error.Error])));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    // This branch uses its own sequence range (74–86) so the diff can tell a
                    // passed rule from a failed one at the same position.
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "d-flex gap-1 align-center");
                    builder.AddAttribute(76, "Style", "color: #54A51A");
                    builder.OpenComponent<MudIcon>(77);
                    builder.AddAttribute(78, "Size", Size.Small);
                    builder.AddAttribute(79, "Style", "height: 15px; width: 15px");
                    builder.AddAttribute(80, "Icon", "fa-solid fa-check");
                    builder.CloseComponent();
                    builder.AddMarkupContent(81, "\n                                        ");
                    builder.OpenComponent<MudText>(82);
                    builder.AddAttribute(83, "Style", "color: inherit; font-size: 14px");
                    builder.AddAttribute(84, "Typo", Typo.h6);
                    builder.AddAttribute(85, "ChildContent", (RenderFragment)(b => b.AddContent(86, Translation["ERROR_MESSAGES." + error.Error])));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n\n                    ");

            builder.OpenElement(88, "div");
            builder.OpenComponent<CustomTextField<string>>(89);
            builder.AddAttribute(90, "Title", Translation["GENERAL.CONFIRM_NEW_PASSWORD"]);
            builder.AddAttribute(91, "Value", _registerUser.ConfirmPassword);
            builder.AddAttribute(92, "ValueChanged", EventCallback.Factory.Create<string>(this, UpdateConfirmPassword));
            builder.AddAttribute(93, "Immediate", true);
            // Reads HasErrors through the reference captured on the previous render; on the first
            // render the reference is null and no adornment is shown.
            builder.AddAttribute(94, "Adornment", ConfirmPasswordRef?.Ref?.HasErrors == true ? Adornment.End : Adornment.None);
            builder.AddAttribute(95, "AdornmentIcon", ErrorAdornmentIcon);
            builder.AddAttribute(96, "OnlyValidateIfDirty", true);
            builder.AddAttribute(97, "Class", "pw");
            builder.AddAttribute(98, "Required", true);
            // PasswordMatch compares the password field's current Value, or the literal "null"
            // when the reference or value is missing, with the typed confirmation.
            builder.AddAttribute(99, "Validation", new Func<string, string>(x => RegisterExtension.PasswordMatch(PasswordRef?.Value ?? "null", x)));
            builder.AddAttribute(100, "RequiredError", "Lösenordet matchar inte");
            builder.AddAttribute(101, "Placeholder", Translation["PLACEHOLDER.ENTER_PASSWORD"]);
            builder.AddAttribute(102, "InputType", InputType.Password);
            builder.AddComponentReferenceCapture(103, value => ConfirmPasswordRef = (CustomTextField<string>)value);
            builder.CloseComponent();
            builder.CloseElement();

            // Item2 becomes true only in HandleRegistration's failure path, so this message
            // appears only after a failed submission.
            if (Error.Item2)
            {
                builder.OpenComponent<MudText>(104);
                builder.AddAttribute(105, "Typo", Typo.body1);
                builder.AddAttribute(106, "Class", "text-error font-size-2 weight-6");
                builder.AddAttribute(107, "ChildContent", (RenderFragment)(b => b.AddContent(108, Error.Item1)));
                builder.CloseComponent();
            }

            builder.OpenComponent<CustomButton>(109);
            builder.AddAttribute(110, "Id", "submit_button");
            builder.AddAttribute(111, "Style", "padding-block: 10px;");
            // The button stays disabled until UpdateConfirmPassword finds the confirmation equal
            // to the password.
            builder.AddAttribute(112, "Disabled", !IsSuccess);
            builder.AddAttribute(113, "FullWidth", true);
            builder.AddAttribute(114, "Variant", Variant.Filled);
            builder.AddAttribute(115, "OnClick", EventCallback.Factory.Create(this, HandleRegistration));
            builder.AddAttribute(116, "Color", Color.Primary);
            // Passes a translation key string directly instead of a Translation lookup, unlike the
            // other texts on the page.
            builder.AddAttribute(117, "Text", Type == "Invite" ? "GENERAL.SAVE_NEW_PASSWORD" : "PHRASES.RESET_PASSWORD");
            builder.CloseComponent();

            // The spinner is shown only while a registration request is in progress.
            if (Loading)
            {
                builder.OpenComponent<CustomerPortal.Client.Components.Shared.Spinner.Loading>(118);
                builder.AddAttribute(119, "Class", "d-flex justify-center align-center my-4 flex-column");
                builder.AddAttribute(120, "Absolute", false);
                builder.AddAttribute(121, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(122, "\n                            Uppdaterar lösenord...\n                        ")));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        
        /// <summary>
        /// Subscribes only on the first render, because the "form" element must already exist in
        /// the DOM and repeating it on every render would subscribe again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Only Enter on elements with class "pw" (the confirm field) is intercepted.
                // "key+none" prevents the browser default only when no modifier is held.
                // Enter in the confirm field submits the form the same way as the button.
                await KeyInterceptor.SubscribeAsync("form", new KeyInterceptorOptions()
                {
                    TargetClass = "pw",
                    Keys = { new KeyOptions { Key="Enter", PreventDown = "key+none" , SubscribeDown = true} }
                }, KeyDown);
             
            }
            // Passes control on to the base component after the subscription has been awaited.
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Releases the "form" subscription with the page, so the next page that subscribes "form"
        /// gets its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose cannot await, so the unsubscribe task is discarded and base disposal
            // proceeds without waiting for it.
            _ = KeyInterceptor.UnsubscribeAsync("form");
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs before the first render, so Type and the model's Email are already set when the
        /// title and email block are first built.
        /// </summary>
        protected override void OnInitialized()
        {
            var uri = new Uri(NavigationManager.Uri);
            var uriQuery = uri.Query;

       
            // Each call parses the query again; missing keys yield null and values come back
            // URL-decoded, so "?code=a&type=Invite" gives Code "a", Type "Invite" and Email null.
            Code = System.Web.HttpUtility.ParseQueryString(uriQuery)["code"];
            Type = System.Web.HttpUtility.ParseQueryString(uriQuery)["type"];
            Email = System.Web.HttpUtility.ParseQueryString(uriQuery)["email"];
            
            // The model's Email is set only when the URL carries one, which lets the invite block
            // display it.
            if (Email != null)
            {
                _registerUser.Email = Email;
                StateHasChanged();
            }
            
            base.OnInitialized();
        }

        private async Task HandleRegistration()
        {
            // Validate runs first so IsValid reflects the current input; if FormRef is still null,
            // the condition below is false and nothing is sent.
            FormRef?.Validate();
            // A registration still running is not sent again.
            if (FormRef is { IsValid: true } && !Loading)
            {
                // Setting Loading before the first await makes an Enter pressed while the request
                // runs fall through the guard above.
                Loading = true;
                // The query values are copied at send time, and Email is overwritten even when it
                // is null.
                _registerUser.Code = Code;
                _registerUser.Email = Email;
                _registerUser.Type = Type;
                
                // A null result skips the login step and falls through to the error handling
                // below.
                var registerResult = await Service.RegisterUser(_registerUser);
                if (registerResult != null)
                {
                    // Logging in needs a successful registration plus a non-null Email and
                    // Password, the same credentials just registered.
                    if (registerResult.ReturnState && Email != null && _registerUser.Password != null)
                    {
                        var loginResult = await Service.Login(new LoginModelDTO()
                            {Email = Email, Password = _registerUser.Password});
                        if (loginResult != null)
                        {
                            if (loginResult.ReturnState)
                            {
                                // IsActive picks the destination, "Kanban" when true and "login"
                                // otherwise; the return skips the error handling, so Loading stays
                                // true while navigation happens.
                                var isActive = await Service.IsActive();
                                NavigationManager.NavigateTo(isActive ? "Kanban" :"login");
                                return;
                            }
                        }
                    }
                    
                }

                // Any other outcome ends the wait and says so under the form. The render is
                // explicit because the KeyDown path is not a Blazor EventCallback.
                Loading = false;
                Error = (Translation["PHRASES.SOMETHING_WENT_WRONG"], true);
                StateHasChanged();
            }
        }


        /// <summary>
        /// Shift+Enter returns without submitting; any other Enter delivered by the interceptor
        /// runs the same path as the submit button.
        /// </summary>
        private async void KeyDown(KeyboardEventArgs e)
        {
            if (e.ShiftKey)
            {
                return;
            }

            await HandleRegistration();
        }

        /// <summary>
        /// Each change rebuilds TrueErrors from both strength checks; IsError becomes true if any
        /// entry has IsError set, which turns the field red and adds its adornment.
        /// </summary>
        private void PasswordChanged(string pw)
        {
            _registerUser.Password = pw;
            var errors = RegisterExtension.PasswordStrength(pw).ToList();
            var reverseErrors = RegisterExtension.ReversePasswordStrength(pw).ToList();
            TrueErrors = new List<ErrorModel>();
            TrueErrors.AddRange(errors);
            TrueErrors.AddRange(reverseErrors);
            IsError = TrueErrors.Any(x => x.IsError);
            StateHasChanged();
        }

        /// <summary>
        /// IsSuccess comes from an exact, case-sensitive comparison with the password field's
        /// current Value, so "abc" against "abc" enables submit and "abc" against "Abc" disables
        /// it.
        /// </summary>
        private void UpdateConfirmPassword(string pw)
        {
            _registerUser.ConfirmPassword = pw;
            if (pw == PasswordRef?.Value)
            {
                IsSuccess = true;
            }
            else
            {
                IsSuccess = false;
            }
            StateHasChanged();
        }
    }
