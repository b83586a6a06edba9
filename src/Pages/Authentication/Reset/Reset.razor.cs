/*
 * Renders a password-reset request page and sends the entered email to the backend. The render
 * tree is built by hand: BuildRenderTree sets up the outer containers, and RenderContent uses
 * ShowResetResponse to choose between the request form (RenderForm) and a confirmation view. The
 * form writes the email into ResetDto and reports its validity into _success, which enables the
 * submit button. Both the button and Enter (through a key interceptor subscribed after the first
 * render on the element with id "form") call ResetPassword. ResetPassword validates the form,
 * calls the backend, and then shows either the confirmation view or an error snackbar. Dispose
 * releases the key subscription.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Services;
using Toolbelt.Blazor.HttpClientInterceptor;

namespace CustomerPortal.Client.Pages.Authentication.Reset;

[Layout(typeof(EmptyLayout)), Route("/Reset")]
public class Reset : ComponentWithTranslations
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IKeyInterceptorService KeyInterceptor { get; set; } = null!;
    [Inject] private IBackendService Service { get; set; } = null!;

    /// <summary>
    /// The same instance is the form's Model, receives the email through ValueChanged, and is
    /// passed to ResetPassword by both the button and the Enter handler, so they always submit the
    /// value last typed.
    /// </summary>
    public ResetDto ResetDto { get; set; } = new ResetDto();

    /// <summary>
    /// Assigned by the reference capture on the form, which runs only once the form has rendered;
    /// until then it is null, which is why ResetPassword uses null-conditional access.
    /// </summary>
    private MudForm FormRef { get; set; } = null!;

    /// <summary>
    /// Starts false so the form shows; ResetPassword sets it to true after a successful backend
    /// result, and nothing here sets it back, so the page then stays on the confirmation view.
    /// </summary>
    private bool ShowResetResponse { get; set; }

    /// <summary>
    /// Captured at sequence 56 during rendering and read by RenderForm on the next render to decide
    /// whether to show the error adornment.
    /// </summary>
    private CustomTextField<string> EmailRef { get; set; } = null!;
    /// <summary>
    /// Mirrors the form's IsValid through IsValidChanged; it starts false, so the submit button is
    /// disabled until the form reports itself valid.
    /// </summary>
    private bool _success;

    /// <summary>
    /// Always passed as the text field's AdornmentIcon, but it only appears when RenderForm sets
    /// Adornment to End.
    /// </summary>
    private const string EmailErrorIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 18 19\"><g id=\"Group_384\" data-name=\"Group 384\" transform=\"translate(-1618 -591)\"><g id=\"Ellipse_176\" data-name=\"Ellipse 176\" transform=\"translate(1618 591)\" fill=\"#fff\" stroke=\"#b71518\" stroke-width=\"1.5\"><circle cx=\"9\" cy=\"9\" r=\"9\" stroke=\"none\"/><circle cx=\"9\" cy=\"9\" r=\"8.25\" fill=\"none\"/></g><text id=\"_\" data-name=\"!\" transform=\"translate(1618 591)\" fill=\"#b71518\" font-size=\"13\" font-family=\"Poppins-Bold, Poppins\" font-weight=\"700\"><tspan x=\"6\" y=\"14\">!</tspan></text></g></svg>";

    /// <summary>
    /// Sequence numbers are fixed literals because Blazor's diffing matches frames by sequence, so
    /// each position needs its own stable, unique number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "MaxWidth", MaxWidth.False);
        builder.AddAttribute(2, "Class", "h-full layout d-flex justify-center align-center");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(outer =>
        {
            outer.OpenElement(4, "div");
            outer.AddAttribute(5, "style", "height: 550px;min-width: 560px;");
            outer.OpenComponent<MudContainer>(6);
            outer.AddAttribute(7, "Class", " d-flex justify-center align-center flex-column gap-6");
            outer.AddAttribute(8, "Style", "z-index: 2; position: relative;");
            // RenderContent is wrapped as a RenderFragment, so it runs when the inner container
            // renders its child content, not when BuildRenderTree itself runs.
            outer.AddAttribute(9, "ChildContent", (RenderFragment)RenderContent);
            outer.CloseComponent();
            outer.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // Emitted before the branch, so the logo appears on both the form view and the
        // confirmation view.
        builder.AddMarkupContent(10, "<div class=\"brand-container\"><img alt=\"TorteVik brand logo\" class=\"brand-img\" src=\"images/Tortevik-Logo.png\"></div>");

        // The form branch returns early, so the confirmation markup below renders only once
        // ShowResetResponse is true.
        if (!ShowResetResponse)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "d-flex flex-column justify-center align-center ");
            builder.OpenComponent<MudText>(13);
            builder.AddAttribute(14, "Style", "font-size: 45px; font-weight: 800");
            builder.AddAttribute(15, "Typo", Typo.h2);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(title => title.AddContent(17, Translation["PHRASES.RESET_PASSWORD"])));
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\n                    ");
            builder.OpenComponent<MudText>(19);
            builder.AddAttribute(20, "Style", "font-size: 20px");
            builder.AddAttribute(21, "Class", "mt-2");
            builder.AddAttribute(22, "Typo", Typo.h4);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(subtitle =>
            {
                subtitle.AddContent(24, Translation["PHRASES.REMEMBER_PASSWORD"]);
                subtitle.AddMarkupContent(25, "\n                        ");
                subtitle.OpenComponent<MudText>(26);
                subtitle.AddAttribute(27, "Inline", true);
                subtitle.AddAttribute(28, "Class", "ResetPassTitle");
                subtitle.AddAttribute(29, "Style", "font-size: 20px");
                subtitle.AddAttribute(30, "Typo", Typo.h4);
                subtitle.AddAttribute(31, "ChildContent", (RenderFragment)(link =>
                {
                    link.OpenElement(32, "a");
                    link.AddAttribute(33, "href", "/login");
                    link.AddContent(34, Translation["PHRASES.SIGN_IN_HERE"]);
                    link.CloseElement();
                }));
                subtitle.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(35, "\n                ");
            builder.OpenComponent<MudForm>(36);
            // This id must match the element id passed to the key interceptor's SubscribeAsync call.
            builder.AddAttribute(37, "id", "form");
            builder.AddAttribute(38, "Model", ResetDto);
            builder.AddAttribute(39, "class", "d-flex flex-column gap-6 mt-6");
            builder.AddAttribute(40, "Style", " min-width: 450px;");
            builder.AddAttribute(41, "IsValid", _success);
            // Together with IsValid above, this is a manual two-way binding: the form pushes its
            // validity into _success, and the next render passes it back in and uses it for the
            // button's Disabled state.
            builder.AddAttribute(42, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => { _success = value; }));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)RenderForm);
            // Sequence 67 follows the form's child content, which uses 44 to 66, 93 and 94 in
            // RenderForm, so sequence numbers stay unique across this component.
            builder.AddComponentReferenceCapture(67, value => FormRef = (MudForm)value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "style", " max-width: 450px;");
        builder.OpenComponent<MudText>(70);
        builder.AddAttribute(71, "Align", Align.Center);
        builder.AddAttribute(72, "Style", "font-size: 45px; font-weight: 800");
        builder.AddAttribute(73, "Typo", Typo.h2);
        builder.AddAttribute(74, "ChildContent", (RenderFragment)(title => title.AddContent(75, Translation["PHRASES.RESET_PASSWORD"])));
        builder.CloseComponent();
        builder.AddMarkupContent(76, "\n                    ");
        builder.OpenComponent<MudText>(77);
        builder.AddAttribute(78, "Align", Align.Center);
        builder.AddAttribute(79, "Class", "my-2");
        builder.AddAttribute(80, "Typo", Typo.h5);
        builder.AddAttribute(81, "ChildContent", (RenderFragment)(sent => sent.AddContent(82, Translation["PHRASES.RESET_EMAIL_SENT"])));
        builder.CloseComponent();
        builder.AddMarkupContent(83, "\n                    ");
        builder.OpenComponent<MudText>(84);
        builder.AddAttribute(85, "Align", Align.Center);
        builder.AddAttribute(86, "Class", "ResetPassTitle");
        builder.AddAttribute(87, "Style", "font-size: 20px");
        builder.AddAttribute(88, "Typo", Typo.h4);
        builder.AddAttribute(89, "ChildContent", (RenderFragment)(link =>
        {
            link.OpenElement(90, "a");
            link.AddAttribute(91, "href", "/login");
            link.AddContent(92, Translation["PHRASES.SIGN_IN_HERE"]);
            link.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(44, "div");
        builder.OpenComponent<CustomTextField<string>>(45);
        builder.AddAttribute(46, "Title", Translation["GENERAL.EMAIL"]);
        // On the first render EmailRef is still null, so this gives false and no adornment. After
        // that it reads the field captured in the previous render, so the icon reflects the last
        // known error state.
        bool hasErrors = EmailRef?.Ref?.HasErrors ?? false;
        builder.AddAttribute(47, "Adornment", hasErrors ? Adornment.End : Adornment.None);
        builder.AddAttribute(48, "AdornmentIcon", EmailErrorIcon);
        builder.AddAttribute(49, "Placeholder", Translation["PLACEHOLDER.ENTER_EMAIL"]);
        builder.AddAttribute(50, "AutoFocus", true);
        builder.AddAttribute(51, "Required", true);
        builder.AddAttribute(52, "OnlyValidateIfDirty", true);
        // A new EmailAddressAttribute is built on each render so that its error message uses the
        // current translation.
        builder.AddAttribute(53, "Validation", new EmailAddressAttribute { ErrorMessage = Translation["ERROR_MESSAGES.INVALID_EMAIL"] });
        builder.AddAttribute(54, "Value", ResetDto.Email);
        builder.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ResetDto.Email = value; }));
        // The "pw" class is the TargetClass of the key interceptor, and Immediate keeps the value
        // current while typing, so Enter in this field submits what was typed.
        builder.AddAttribute(93, "Class", "pw");
        builder.AddAttribute(94, "Immediate", true);
        builder.AddComponentReferenceCapture(56, value => EmailRef = (CustomTextField<string>)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n                    ");
        builder.OpenComponent<CustomButton>(58);
        // Disables only the button; the Enter key path does not pass through this button.
        builder.AddAttribute(59, "Disabled", !_success);
        builder.AddAttribute(60, "Id", "submit_button");
        builder.AddAttribute(61, "Style", "padding-block: 10px;");
        builder.AddAttribute(62, "FullWidth", true);
        builder.AddAttribute(63, "Variant", Variant.Filled);
        // The lambda reads ResetDto when the click happens, not when the tree is built.
        builder.AddAttribute(64, "OnClick", EventCallback.Factory.Create(this, () => ResetPassword(ResetDto)));
        builder.AddAttribute(65, "Color", Color.Primary);
        builder.AddAttribute(66, "Text", "BUTTON.RESET_PASSWORD");
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Subscribing only on the first render means it happens once, after the element with id
        // "form" exists in the DOM.
        if (firstRender)
        {
            // Only Enter key-downs inside elements with class "pw" reach KeyDown; PreventDown
            // "key+none" asks the interceptor to suppress the browser default for Enter pressed
            // without modifiers.
            await KeyInterceptor.SubscribeAsync("form", new KeyInterceptorOptions()
            {
                TargetClass = "pw",
                Keys =
                {
                    new KeyOptions() { Key = "Enter", PreventDown = "key+none", SubscribeDown = true },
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
        // Dispose is synchronous, so the returned task is discarded rather than awaited, and the
        // base disposal runs without waiting for the unsubscribe to finish.
        _ = KeyInterceptor.UnsubscribeAsync("form");
        base.Dispose(disposing);
    }
    
    private async Task ResetPassword(ResetDto reset)
    {
        // Validate runs every field rule, including on an email that was never edited, before
        // IsValid is read. If the form has not rendered yet, FormRef is null and the method does
        // nothing.
        FormRef?.Validate();

        if (FormRef?.IsValid ?? false)
        {
            ResponseResult result = await Service.ResetPassword(reset);

            // A null result, or one whose ReturnState is not true, takes the error branch.
            if (result?.ReturnState == true)
            {
                ShowResetResponse = true;
                // An explicit re-render is needed because calls from KeyDown come through the
                // interceptor callback and not a Blazor EventCallback, so nothing re-renders the
                // page automatically after them.
                StateHasChanged();
            }
            else
            {
                // A null result or a null message shows an empty message rather than throwing.
                Snackbar.InitSnackbar(result?.ReturnMessage ?? "",
                    Severity.Error,
                    "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 28 28\"><g id=\"Group_480\" data-name=\"Group 480\" transform=\"translate(-1398 -422)\"><circle id=\"Ellipse_186\" data-name=\"Ellipse 186\" cx=\"14\" cy=\"14\" r=\"14\" transform=\"translate(1398 422)\" fill=\"#c33b3d\"/><path id=\"Path_942\" data-name=\"Path 942\" d=\"M321.052,321.053a1.073,1.073,0,0,1-1.516,0l-.147-.146-3.383-3.38-3.526,3.529a1.072,1.072,0,1,1-1.516-1.516l3.526-3.529-3.529-3.526a1.072,1.072,0,1,1,1.516-1.516l3.529,3.526,3.526-3.529a1.074,1.074,0,0,1,1.516,0,1.073,1.073,0,0,1,0,1.516l-3.526,3.529,3.529,3.526a1.073,1.073,0,0,1,0,1.517\" transform=\"translate(1095.994 119.989)\" fill=\"#fcf2f3\"/></g></svg>",
                    3000);
            }
        }
    }

    /// <summary>
    /// async void fits the Action that SubscribeAsync takes for key-down, so an exception
    /// thrown by ResetPassword here is not observed by any caller. Shift+Enter is ignored; any
    /// other Enter submits the same model the button uses.
    /// </summary>
    private async void KeyDown(KeyboardEventArgs args)
    {
        if (args.ShiftKey)
            return;

        // The Enter path skips the disabled button, so the validation inside ResetPassword is what
        // stops an invalid email from being sent.
        await ResetPassword(ResetDto);
    }
}
