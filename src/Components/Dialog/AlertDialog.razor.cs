/*
 * Renders a MudBlazor alert dialog by hand-building the render tree, choosing an icon, a
 * translated message and one or two buttons from the model's dialog type. BuildRenderTree wraps
 * RenderDialogContent, which picks a branch and calls the shared icon, body and button helpers
 * with a starting sequence number, each helper offsetting from it. Every button closes the
 * cascaded dialog instance with an Ok result carrying a true or false flag.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using CustomerPortal.Client.Shared;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Application.Shared.Extensions;
namespace CustomerPortal.Client.Components.Dialog;

public class AlertDialog : ComponentWithTranslations
{
    /// <summary>
    /// Cascaded from the enclosing MudBlazor dialog; Submit closes the dialog through it.
    /// </summary>
    [CascadingParameter] private MudDialogInstance? MudDialog { get; set; }
    [Parameter] public Models.AlertDialogModel? DialogModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "Gutters", false);
        builder.AddAttribute(2, "Class", "pa-0 ma-0 DialogContent");
        // An empty fragment, so the dialog shows no title text.
        builder.AddAttribute(3, "TitleContent", (RenderFragment)(_ => { }));
        builder.AddAttribute(4, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "style", "padding: 0 40px 40px 40px");
        // With no model, typeDescription is null and concatenates as empty, giving "alert alert--
        // d-flex …" around an empty div.
        var typeDescription = DialogModel == null ? null : FileExtensions.GetDescription(DialogModel.Type);
        builder.AddAttribute(7, "class", "alert alert--" + typeDescription + " d-flex flex-column align-center");

        if (DialogModel != null)
        {
            switch (DialogModel.Type)
            {
                // Each branch owns its own sequence range (Success 8–25, Error 26–43, Information
                // and Warning 44–68); a new branch or helper call must use numbers outside these
                // ranges.
                case DialogTypes.Success:
                    RenderIcon<Svg.Success>(builder, 8);
                    RenderBody(builder, 11);
                    builder.AddMarkupContent(17, "\n                        ");
                    // Success and Error always render a Confirm button; if Confirm is blank it is
                    // still rendered but hidden by the inline style.
                    RenderButton(builder, 18, DialogModel.Confirm, "display:none;", true, "mt-10 successButton", Variant.Filled, Color.Default);
                    break;
                case DialogTypes.Error:
                    RenderIcon<Svg.Error>(builder, 26);
                    RenderBody(builder, 29);
                    builder.AddMarkupContent(35, "\n                        ");
                    RenderButton(builder, 36, DialogModel.Confirm, "display:none;", true, "mt-10 errorButton", Variant.Filled, Color.Default);
                    break;
                case DialogTypes.Information:
                case DialogTypes.Warning:
                    RenderIcon<Svg.Information>(builder, 44);
                    RenderBody(builder, 47);
                    // IsNullOrEmpty lets a whitespace-only Confirm through, and RenderButton then
                    // hides it with display:none.
                    if (!string.IsNullOrEmpty(DialogModel.Confirm))
                    {
                        RenderButton(builder, 53, DialogModel.Confirm, "display:none;", true, "mt-10", Variant.Filled, Color.Default);
                    }
                    if (!string.IsNullOrEmpty(DialogModel.Cancel))
                    {
                        RenderButton(builder, 61, DialogModel.Cancel, "display:none;", false, "mt-2 textButton", Variant.Text, Color.Inherit);
                    }
                    break;
                default:
                    // A type with no case here throws during rendering rather than showing an
                    // empty dialog.
                    throw new ArgumentOutOfRangeException();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence+2, so a caller must leave three numbers free, e.g. 8–10 before
    /// RenderBody at 11.
    /// </summary>
    private static void RenderIcon<TIcon>(RenderTreeBuilder builder, int sequence) where TIcon : IComponent
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "style", "height: 200px; width: 200px");
        builder.OpenComponent<TIcon>(sequence + 2);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence+5, e.g. 11–16 for Success, so the next call starts at 17.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder, int sequence)
    {
        builder.AddMarkupContent(sequence, "\n                        ");
        builder.OpenComponent<MudText>(sequence + 1);
        builder.AddAttribute(sequence + 2, "Align", Align.Center);
        builder.AddAttribute(sequence + 3, "Typo", Typo.h5);
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content =>
            content.AddContent(sequence + 5, Translation[DialogModel!.Body ?? "", DialogModel.Arguments ?? new object[] { "" }])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence to sequence+7; Success's button at 18 ends at 25, matching its range.
    /// </summary>
    private void RenderButton(RenderTreeBuilder builder, int sequence, string? text, string hiddenStyle, bool shouldSave, string cssClass, Variant variant, Color color)
    {
        builder.OpenComponent<Custom.CustomButton>(sequence);
        builder.AddAttribute(sequence + 1, "Style", string.IsNullOrWhiteSpace(text) ? hiddenStyle : "");
        // Both Confirm and Cancel buttons close the dialog as Ok; the caller tells them apart only
        // by the boolean, true for Confirm and false for Cancel.
        builder.AddAttribute(sequence + 2, "OnClick", EventCallback.Factory.Create(this, () => Submit(shouldSave)));
        builder.AddAttribute(sequence + 3, "Class", cssClass);
        builder.AddAttribute(sequence + 4, "FullWidth", true);
        builder.AddAttribute(sequence + 5, "Variant", variant);
        builder.AddAttribute(sequence + 6, "Color", color);
        // A null text is translated as the empty key.
        builder.AddAttribute(sequence + 7, "Text", Translation[text ?? ""]);
        builder.CloseComponent();
    }
    
    private void Submit(bool shouldSave = true) => MudDialog.Close(DialogResult.Ok(shouldSave));

    private void Cancel() => MudDialog.Cancel();
}
