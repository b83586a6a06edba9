/*
 * Builds a login page in code, nesting containers through RenderFragment callbacks down to a
 * MudForm bound to the single _login model. The email field, password field and checkbox write
 * straight back into _login, and each render captures references to the form and both fields so
 * later renders and the submit handler can read their validation state. A sign-in can start from
 * the button or from Enter in the password input, which is hooked through the key interceptor
 * after the first render. HandleLogin validates the form, calls the backend, then either navigates
 * or stores a translated error. Loading and Error only drive what the next render shows.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CustomerPortal.Client.Components.Custom;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Services;
using System.ComponentModel.DataAnnotations;
using Spinner = CustomerPortal.Client.Components.Shared.Spinner;
namespace CustomerPortal.Client.Pages.Authentication.Login
{
    [Route("/Login")]
    [Layout(typeof(EmptyLayout))]
    public class Login : ComponentWithTranslations
    {
        /// <summary>
        /// Adornment markup shown at the end of the email or password field while that field's
        /// inner Ref reports errors.
        /// </summary>
        private const string ErrorIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 18 19\"><g id=\"Group_384\" data-name=\"Group 384\" transform=\"translate(-1618 -591)\"><g id=\"Ellipse_176\" data-name=\"Ellipse 176\" transform=\"translate(1618 591)\" fill=\"#fff\" stroke=\"#b71518\" stroke-width=\"1.5\"><circle cx=\"9\" cy=\"9\" r=\"9\" stroke=\"none\"/><circle cx=\"9\" cy=\"9\" r=\"8.25\" fill=\"none\"/></g><text id=\"_\" data-name=\"!\" transform=\"translate(1618 591)\" fill=\"#b71518\" font-size=\"13\" font-family=\"Poppins-Bold, Poppins\" font-weight=\"700\"><tspan x=\"6\" y=\"14\">!</tspan></text></g></svg>";

        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IBackendService Service { get; set; }
        [Inject] private IKeyInterceptorService KeyInterceptor { get; set; }
        /// <summary>
        /// The one model instance bound to the form; every ValueChanged callback mutates it, and
        /// HandleLogin passes this same object to Service.Login.
        /// </summary>
        private readonly LoginModelDTO _login = new();

        /// <summary>
        /// Set by reference capture during rendering, so these stay null until the first render
        /// completes, which is why RenderForm reads them with null-conditional operators.
        /// </summary>
        private CustomTextField<string> EmailRef { get; set; }
        private CustomTextField<string> PasswordRef { get; set; }
        /// <summary>
        /// Read into a new EmailAddressAttribute on each render, so when HandleLogin replaces it
        /// after a failed validation, the new text only applies from the next render.
        /// </summary>
        public string EmailValidationMessage { get; set; } = "Ange e-postadress för att fortsätta.";
        private MudForm FormRef { get; set; }

        private bool Loading { get; set; }
        /// <summary>
        /// Item1 is the message text and Item2 decides whether it is shown; the default (null,
        /// false) hides it.
        /// </summary>
        private (string, bool) Error { get; set; }

        /// <summary>
        /// Each sequence number is a fixed literal so Blazor's diff can match frames across
        /// renders; computing them or reusing one within a method would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(2, "Class", "h-full layout d-flex justify-center align-center");
            // RenderPage runs only when the outer MudContainer renders its child content;
            // RenderContent and RenderForm are nested the same way.
            builder.AddAttribute(3, "ChildContent", new RenderFragment(RenderPage));
            builder.CloseComponent();
        }

        private void RenderPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "height: 550px; min-width: 560px;");
            builder.OpenComponent<MudContainer>(6);
            builder.AddAttribute(7, "Class", " d-flex justify-center align-center flex-column gap-6");
            builder.AddAttribute(8, "Style", "z-index: 2; position: relative;");
            builder.AddAttribute(9, "ChildContent", new RenderFragment(RenderContent));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(10, "<div class=\"brand-container\"><img alt=\"TorteVik brand logo\" class=\"brand-img\" src=\"images/Tortevik-Logo.png\"></div>\n            ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "d-flex flex-column justify-center align-center ");
            builder.OpenComponent<MudText>(13);
            builder.AddAttribute(14, "Style", "font-size: 45px; font-weight: 800");
            builder.AddAttribute(15, "Typo", Typo.h2);
            builder.AddAttribute(16, "ChildContent", new RenderFragment(title => title.AddContent(17, Translation["PHRASES.WELCOME"])));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n            ");
            builder.OpenComponent<MudForm>(19);
            builder.AddAttribute(20, "id", "form");
            builder.AddAttribute(21, "Class", "mt-4");
            builder.AddAttribute(22, "Model", _login);
            builder.AddAttribute(23, "ChildContent", new RenderFragment(RenderForm));
            // FormRef is what HandleLogin validates; without this capture it stays null and every
            // submit is treated as invalid.
            builder.AddComponentReferenceCapture(98, form => FormRef = (MudForm)form);
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex flex-column gap-3");
            builder.AddAttribute(26, "style", " min-width: 450px;");

            builder.OpenElement(27, "div");
            builder.OpenComponent<CustomTextField<string>>(28);
            builder.AddAttribute(29, "Title", Translation["GENERAL.EMAIL"]);
            // Uses the reference captured by the previous render, so the icon reflects errors
            // known at that point; on the first render there is no reference and ?? false gives
            // Adornment.None.
            builder.AddAttribute(30, "Adornment", (EmailRef?.Ref?.HasErrors ?? false) ? Adornment.End : Adornment.None);
            builder.AddAttribute(31, "AdornmentIcon", ErrorIcon);
            builder.AddAttribute(32, "Placeholder", Translation["PLACEHOLDER.ENTER_EMAIL"]);
            builder.AddAttribute(33, "OnlyValidateIfDirty", true);
            builder.AddAttribute(34, "AutoFocus", true);
            builder.AddAttribute(35, "Validation", new EmailAddressAttribute { ErrorMessage = EmailValidationMessage });
            // Links the field's validation to _login.Email on the model passed to the form.
            Expression<Func<string>> emailField = () => _login.Email;
            builder.AddAttribute(36, "For", emailField);
            builder.AddAttribute(37, "Value", _login.Email);
            builder.AddAttribute(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _login.Email = value; }));
            builder.AddComponentReferenceCapture(39, field => EmailRef = (CustomTextField<string>)field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n                    ");

            builder.OpenElement(41, "div");
            builder.OpenComponent<CustomTextField<string>>(42);
            builder.AddAttribute(43, "Title", Translation["GENERAL.PASSWORD"]);
            builder.AddAttribute(44, "Adornment", (PasswordRef?.Ref?.HasErrors ?? false) ? Adornment.End : Adornment.None);
            builder.AddAttribute(45, "AdornmentIcon", ErrorIcon);
            builder.AddAttribute(46, "Placeholder", Translation["PLACEHOLDER.ENTER_PASSWORD"]);
            builder.AddAttribute(47, "OnlyValidateIfDirty", true);
            builder.AddAttribute(48, "Required", true);
            builder.AddAttribute(49, "Immediate", true);
            builder.AddAttribute(50, "RequiredError", "Fältet för lösenord får inte vara tomt");
            // The key interceptor targets elements with class "pw", so renaming this class stops
            // Enter from submitting.
            builder.AddAttribute(51, "Class", "pw");
            builder.AddAttribute(52, "InputType", InputType.Password);
            builder.AddAttribute(53, "Value", _login.Password);
            builder.AddAttribute(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _login.Password = value; }));
            builder.AddComponentReferenceCapture(55, field => PasswordRef = (CustomTextField<string>)field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n                    ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "d-flex justify-space-between");
            builder.OpenComponent<MudCheckBox<bool>>(59);
            builder.AddAttribute(60, "Dense", true);
            builder.AddAttribute(61, "Color", Color.Primary);
            builder.AddAttribute(62, "Value", _login.RememberMe);
            builder.AddAttribute(63, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _login.RememberMe = value; }));
            builder.AddAttribute(64, "ChildContent", new RenderFragment(label =>
            {
                label.OpenComponent<MudText>(65);
                label.AddAttribute(66, "Style", "font-weight: 500");
                label.AddAttribute(67, "Typo", Typo.h5);
                label.AddAttribute(68, "ChildContent", new RenderFragment(text => text.AddContent(69, Translation["GENERAL.REMEMBER_ME"])));
                label.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(70, "\n                        ");
            builder.OpenComponent<MudText>(71);
            builder.AddAttribute(72, "Align", Align.Center);
            builder.AddAttribute(73, "Typo", Typo.h5);
            builder.AddAttribute(74, "Class", "arrowLink mt-2");
            builder.AddAttribute(75, "ChildContent", new RenderFragment(link =>
            {
                link.OpenElement(76, "a");
                link.AddAttribute(77, "href", "/Reset");
                link.AddContent(78, Translation["GENERAL.FORGOT_PASSWORD"]);
                link.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Set only by HandleLogin's failure branch and cleared on success.
            if (Error.Item2)
            {
                builder.OpenComponent<MudText>(79);
                builder.AddAttribute(80, "Typo", Typo.body1);
                builder.AddAttribute(81, "Class", "text-error font-size-2 weight-6");
                builder.AddAttribute(82, "ChildContent", new RenderFragment(text => text.AddContent(83, Error.Item1)));
                builder.CloseComponent();
            }

            builder.OpenComponent<CustomButton>(84);
            builder.AddAttribute(85, "Id", "submit_button");
            builder.AddAttribute(86, "FullWidth", true);
            builder.AddAttribute(87, "Disabled", false);
            builder.AddAttribute(88, "Variant", Variant.Filled);
            // Because the callback is bound to this component, Blazor re-renders when HandleLogin
            // yields at its first await, which is what makes the spinner appear while
            // Service.Login runs.
            builder.AddAttribute(89, "OnClick", EventCallback.Factory.Create(this, HandleLogin));
            builder.AddAttribute(90, "Color", Color.Primary);
            builder.AddAttribute(91, "Text", "BUTTON.SIGN_IN");
            builder.CloseComponent();
            builder.CloseElement();

            // True only between the start of a valid submit and the backend's reply.
            if (Loading)
            {
                builder.OpenComponent<Spinner.Loading>(92);
                builder.AddAttribute(93, "Class", "d-flex justify-center align-center my-4 flex-column");
                builder.AddAttribute(94, "Absolute", false);
                builder.AddAttribute(95, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(96, Translation["GENERAL.SIGNING_IN"]);
                    text.AddMarkupContent(97, "...\n                    ");
                }));
                builder.CloseComponent();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The "form" element exists in the DOM only after rendering, so the subscription is
            // made once, after the first render. The KeyDown handler receives Enter key-downs
            // inside the password input, and PreventDown suppresses the browser's default action
            // for that key.
            if (firstRender)
            {
                await KeyInterceptor.SubscribeAsync("form", new KeyInterceptorOptions()
                {
                    TargetClass = "pw",
                    Keys = {
                        new KeyOptions { Key="Enter", PreventDown = "key+none", SubscribeDown = true }
                    }
                }, KeyDown);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Releases the "form" subscription with the page, so the next page that subscribes "form"
        /// gets its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose is synchronous, so the unsubscribe task is discarded instead of awaited.
            _ = KeyInterceptor.UnsubscribeAsync("form");
            base.Dispose(disposing);
        }

        private async Task HandleLogin()
        {
            // Runs every field's validation first so that IsValid on the next line reflects
            // current input; a null FormRef is treated as invalid.
            FormRef?.Validate();

            if (FormRef?.IsValid ?? false)
            {
                Loading = true;

                var result = await Service.Login(_login);

                // A null result or a false ReturnState both go to the failure branch.
                if (result?.ReturnState == true)
                {
                    Error = ("", false);
                    Loading = false;
                    var isActive = await Service.IsActive();
                    // For example, an active account goes to "Kanban", while an inactive one is
                    // sent to "login".
                    NavigationManager.NavigateTo(isActive ? "Kanban" : "login", forceLoad: false, replace: false);
                }
                else
                {
                    // ReturnMessage is used as a translation key; when the result or the message
                    // is null, the empty string is looked up instead.
                    Error = (Translation[result?.ReturnMessage ?? ""], true);
                    Loading = false;
                    // KeyDown reaches HandleLogin outside an EventCallback, so this explicit call
                    // is what makes the error appear and the spinner disappear on that path.
                    StateHasChanged();
                }
            }
            else
            {
                // Only changes the text; it takes effect when the email field is rebuilt on the
                // next render.
                EmailValidationMessage = "Emailen du anget är inte giltig";
            }
        }

        /// <summary>
        /// SubscribeAsync is given a void handler for key-down, so HandleLogin is awaited inside
        /// an async void method.
        /// </summary>
        private async void KeyDown(KeyboardEventArgs e)
        {
            // Shift+Enter is ignored, so only a plain Enter submits.
            if (e.ShiftKey)
                return;

            await HandleLogin();
        }
    }
}
