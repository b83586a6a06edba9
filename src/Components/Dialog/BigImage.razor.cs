/*
 * Shows a set of attachments in a MudBlazor dialog as a carousel, one slide per attachment, under
 * a header with the selected file's name and delete, download and close buttons. BuildRenderTree
 * builds the dialog markup by hand, and RenderAttachment supplies each slide. Index, Id and Name
 * form the selection state: OnAfterRender fills Id and Name after the first render, and
 * IndexChanged keeps them in step whenever the carousel or a delete moves the selection. The
 * header buttons read Id when clicked, so they act on the slide shown at that moment. Closing
 * returns the current Attachments list as the dialog result.
 */
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CustomerPortal.Client.Components.Dialog;
public class BigImage : ComponentWithTranslations
{
    /// <summary>
    /// The icon constants are raw SVG markup handed to MudBlazor Icon parameters and rendered as
    /// given; CloseIcon holds only path elements with no svg wrapper.
    /// </summary>
    private const string TrashIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20.305 22.339\"><g id=\"Icon_feather-trash-2\" data-name=\"Icon feather-trash-2\" transform=\"translate(-3.5 -2)\"><path id=\"Path_164\" data-name=\"Path 164\" d=\"M4.5,9H22.8\" transform=\"translate(0 -1.932)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_165\" data-name=\"Path 165\" d=\"M21.737,7.068V21.3A2.034,2.034,0,0,1,19.7,23.339H9.534A2.034,2.034,0,0,1,7.5,21.3V7.068m3.051,0V5.034A2.034,2.034,0,0,1,12.585,3h4.068a2.034,2.034,0,0,1,2.034,2.034V7.068\" transform=\"translate(-0.966)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_166\" data-name=\"Path 166\" d=\"M15,16.5v6.1\" transform=\"translate(-3.382 -4.348)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_167\" data-name=\"Path 167\" d=\"M21,16.5v6.1\" transform=\"translate(-5.314 -4.348)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/></g></svg>";

    private const string DownloadIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 18 18\"><g id=\"Icon_feather-download\" data-name=\"Icon feather-download\" transform=\"translate(-3.5 -3.5)\"><path id=\"Path_168\" data-name=\"Path 168\" d=\"M20.5,22.5v3.556a1.778,1.778,0,0,1-1.778,1.778H6.278A1.778,1.778,0,0,1,4.5,26.056V22.5\" transform=\"translate(0 -7.333)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_169\" data-name=\"Path 169\" d=\"M10.5,15l4.444,4.444L19.389,15\" transform=\"translate(-2.444 -4.278)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_170\" data-name=\"Path 170\" d=\"M18,15.167V4.5\" transform=\"translate(-5.5)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/></g></svg>";

    private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    private const string NoPreviewIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 154.56 175.63\"><defs><style>.prev-1,.prev-2,.prev-3{fill:#0c3939;}.prev-1,.prev-4,.prev-3{stroke-width:0px;}.prev-2{stroke:#fff;stroke-miterlimit:10;stroke-width:10px;}.prev-4{fill:#fff;}.prev-3{opacity:.17;}</style></defs><g id=\"Lager_1-2\"><path class=\"prev-3\"d=\"m57.4,31.69l-18.57,7.43-30.47,12.19-.29.12c-6.57,2.63-9.77,10.09-7.14,16.66l.12.29,7.18,17.95,22.08,55.18c2.7,6.73,10.33,10,17.07,7.31l9.14-3.66-.04-.11c.48-.12.96-.26,1.44-.45l40.19-16.08c5.64-2.26,8.39-8.66,6.13-14.310l-11.49-28.71c-.09-.23-.2-.45-.31-.68h.03s-10.97-27.44-10.970-27.44h-.02c-.04-.11-.07-.22-.12-.33l-7.3-18.24c-2.63-6.57-10.09-9.77-16.66-7.14Z\"/><path class=\"prev-2\" d=\"m135.99,10.29l-23.07-1.97-37.85-3.24-.36-.03c-8.16-.7-15.35,5.35-16.04,13.52l-.03.36-1.91,22.3-5.86,68.53c-.71,8.36,5.49,15.71,13.84,16.43l11.35.97,1.73.15,49.92,4.27c7.01.6,13.17-4.6,13.77-11.6l3.05-35.65c.02-.29.02-.57.03-.86h.04s2.91-34.06,2.91-34.06h-.02c.02-.14.04-.27.06-.41l1.94-22.66c.7-8.16-5.35-15.35-13.52-16.04Z\"/><path class=\"prev-1\" d=\"m122.45,170.13c-4.83,0-8.87-1.55-12.02-4.62-3.19-3.1-4.8-7.26-4.8-12.37s1.61-9.26,4.78-12.39c3.15-3.11,7.2-4.68,12.04-4.68s8.89,1.57,12.04,4.68c3.17,3.13,4.78,7.3,4.78,12.39s-1.62,9.27-4.8,12.37c-3.15,3.06-7.19,4.62-12.02,4.62Zm0-34.38c-3.92,0-7.33-1.41-9.86-4.07-2.44-2.57-3.75-6.27-3.9-11l-2.15-62.71c-.29-6.01,1.08-10.73,4.08-13.94,2.98-3.2,7.07-4.89,11.83-4.89s8.83,1.68,11.84,4.86c3.04,3.22,4.44,7.94,4.15,14.04l-2.15,62.65c-.23,4.77-1.57,8.440-3.98,10.99-2.53,2.67-5.94,4.07-9.86,4.07Z\"/><path class=\"prev-4\" d=\"m122.45,44.65c3.25,0,5.87,1.05,7.85,3.14,1.98,2.1,2.86,5.43,2.64,10l-2.15,62.72c-.17,3.36-.99,5.82-2.48,7.4-1.49,1.57-3.44,2.35-5.87,2.35s-4.38-.79-5.87-2.35c-1.49-1.57-2.29-4.04-2.4-7.4l-2.15-62.72c-.22-4.57.65-7.9,2.6-10,1.95-2.09,4.56-3.14,7.81-3.14m0,96.93c3.36,0,6.09,1.03,8.18,3.1,2.09,2.07,3.14,4.89,3.14,8.47s-1.05,6.39-3.14,8.43c-2.1,2.04-4.82,3.06-8.18,3.06s-6.09-1.02-8.18-3.06c-2.1-2.04-3.14-4.85-3.14-8.43s1.05-6.4,3.14-8.47c2.09-2.06,4.82-3.1,8.18-3.1m0-107.93c-6.32,0-11.8,2.29-15.85,6.63-4.03,4.32-5.9,10.36-5.55,17.95l2.15,62.65c.2,5.96,1.94,10.79,5.18,14.35-.64.5-1.25,1.04-1.83,1.61-2.93,2.89-6.42,8.06-6.42,16.3s3.52,13.45,6.47,16.32c4.14,4.03,9.63,6.17,15.85,6.17s11.7-2.13,15.85-6.17c2.95-2.87,6.47-8.03,6.47-16.31s-3.49-13.41-6.41-16.3c-.59-.58-1.2-1.12-1.84-1.62,3.2-3.51,4.97-8.28,5.26-14.18v-.08s0-.08,0-.08l2.15-62.65c.35-7.62-1.55-13.68-5.65-18.01-4.08-4.3-9.55-6.58-15.84-6.58h0Z\"/></g></svg>";

    /// <summary>
    /// Supplied by the enclosing dialog host; OnCancel tolerates it being null.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    [Inject] private IDialogService Dialog { get; set; }
    [Inject] private IBackendService Backend { get; set; }
    [Inject] private IJSRuntime Js { get; set; }

    /// <summary>
    /// The slides of the carousel. DeleteAttachment removes entries from this list and may later
    /// replace it with the list the backend returns.
    /// </summary>
    [Parameter] public List<AttachmentsDto> Attachments { get; set; }
    /// <summary>
    /// Needed by delete and download; when it is null, both actions return without doing anything.
    /// </summary>
    [Parameter] public string IssueId { get; set; }

    /// <summary>
    /// Position of the selected slide in Attachments. It seeds the carousel and is rewritten by
    /// IndexChanged; it has to be a valid position when Attachments is set, because OnAfterRender
    /// and IndexChanged read Attachments[Index] directly.
    /// </summary>
    [Parameter] public int Index { get; set; }

    /// <summary>
    /// Id and Name describe the selected attachment for the header; they keep their defaults until
    /// the first OnAfterRender, so the first pass shows an empty title.
    /// </summary>
    public int Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// The numbers passed to each builder call are Blazor sequence numbers that match old and new
    /// render trees during diffing; they must stay literal and distinct for each call site, not
    /// computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "ContentClass", "h-full");
        // A backdrop click closes the same way as the close button, with an Ok result carrying the
        // list rather than a cancelled result.
        builder.AddAttribute(2, "OnBackdropClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "d-flex justify-space-between pa-4");

            content.OpenComponent<MudText>(6);
            content.AddAttribute(7, "Style", "max-width: 800px; word-break: break-all");
            content.AddAttribute(8, "Typo", Typo.h4);
            // Name is empty until OnAfterRender runs, and afterwards it follows the selection.
            content.AddAttribute(9, "ChildContent", (RenderFragment)(title => title.AddContent(10, Name)));
            content.CloseComponent();
            content.AddMarkupContent(11, "\n                     ");

            content.OpenElement(12, "div");
            content.AddAttribute(13, "class", "d-flex flex-row align-center gap-4");

            content.OpenComponent<MudIconButton>(14);
            // The lambda reads Id when clicked, not when rendered, so it deletes whichever
            // attachment IndexChanged or OnAfterRender last selected.
            content.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => DeleteAttachment(Id)));
            content.AddAttribute(16, "Size", Size.Small);
            content.AddAttribute(17, "Class", "rounded-circle pa-2");
            content.AddAttribute(18, "DropShadow", false);
            content.AddAttribute(19, "Icon", TrashIcon);
            content.CloseComponent();
            content.AddMarkupContent(20, "\n                         ");

            content.OpenComponent<MudIconButton>(21);
            content.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => DownloadAttachment(Id)));
            content.AddAttribute(23, "Color", Color.Default);
            content.AddAttribute(24, "Size", Size.Small);
            content.AddAttribute(25, "DropShadow", false);
            content.AddAttribute(26, "Class", "rounded-circle pa-2");
            content.AddAttribute(27, "Icon", DownloadIcon);
            content.CloseComponent();
            content.AddMarkupContent(28, "\n                         ");

            content.OpenComponent<MudIconButton>(29);
            content.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            content.AddAttribute(31, "Size", Size.Small);
            content.AddAttribute(32, "Class", "pa-2");
            content.AddAttribute(33, "Icon", CloseIcon);
            content.CloseComponent();

            // Closes the button row, then the outer header div.
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(34, "\n        ");

            content.OpenComponent<MudCarousel<AttachmentsDto>>(35);
            content.AddAttribute(36, "ShowBullets", true);
            content.AddAttribute(37, "BulletsColor", (Color?)Color.Secondary);
            content.AddAttribute(38, "Class", "test123");
            // SelectedIndex and SelectedIndexChanged together bind the carousel to Index; each
            // slide change runs IndexChanged, which updates Id and Name for the header.
            content.AddAttribute(39, "SelectedIndex", Index);
            content.AddAttribute(40, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, IndexChanged));
            content.AddAttribute(41, "ItemsSource", Attachments);
            content.AddAttribute(42, "Style", "height: 1000px");
            content.AddAttribute(43, "ShowArrows", true);
            content.AddAttribute(44, "AutoCycle", false);
            content.AddAttribute(45, "EnableSwipeGesture", true);
            // The template receives each AttachmentsDto as context and returns a fragment; item
            // here is that fragment's builder, not an attachment, and both are handed to
            // RenderAttachment.
            content.AddAttribute(46, "ItemTemplate", (RenderFragment<AttachmentsDto>)(context => item => RenderAttachment(item, context)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The branch is picked by MimeType first: octet-stream files are sorted by file extension,
    /// PDFs are embedded, and every other type, null included, falls to the default and is shown as
    /// an image. For example, "image/png" reaches the default branch, while
    /// "application/octet-stream" with "demo.zip" gets the no-preview panel.
    /// </summary>
    private void RenderAttachment(RenderTreeBuilder builder, AttachmentsDto context)
    {
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "d-flex justify-center align-center h-full");
        builder.AddAttribute(49, "style", "max-width: 950px; max-height: 950px; margin: auto; overflow: hidden; border-radius: 10px");

        switch (context.MimeType)
        {
            case "application/octet-stream":
                // EndsWith ignores case here, so "clip.MP4" is a video. A null FileName falls
                // through to the no-preview panel.
                if (context.FileName?.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    // An mp4 plays in a native video element with browser controls at a fixed 500
                    // by 500 size.
                    builder.OpenElement(50, "video");
                    builder.AddAttribute(51, "controls");
                    builder.AddAttribute(52, "height", "500");
                    builder.AddAttribute(53, "width", "500");
                    builder.OpenElement(54, "source");
                    builder.AddAttribute(55, "type", "video/mp4");
                    builder.AddAttribute(56, "src", context.EncodedUrl);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (context.FileName?.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    // GIFs are shown like images through MudImage; the extension decides here
                    // because the MIME type alone does not say what the file is.
                    builder.OpenComponent<MudImage>(57);
                    builder.AddAttribute(58, "Fluid", true);
                    builder.AddAttribute(59, "ObjectFit", ObjectFit.Contain);
                    builder.AddAttribute(60, "Align", Align.Center);
                    builder.AddAttribute(61, "Class", "mx-auto");
                    builder.AddAttribute(62, "Src", context.EncodedUrl);
                    builder.CloseComponent();
                }
                else
                {
                    // Fallback panel with an icon, three translated messages and a download
                    // button, for octet-stream files that are neither mp4 nor gif.
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "d-flex flex-column justify-center align-center");

                    builder.OpenComponent<MudIcon>(65);
                    builder.AddAttribute(66, "Style", "height: 150px; width: 150px;");
                    builder.AddAttribute(67, "Icon", NoPreviewIcon);
                    builder.AddAttribute(68, "Size", Size.Large);
                    builder.CloseComponent();
                    builder.AddMarkupContent(69, "\n                                    ");

                    builder.OpenElement(70, "div");
                    builder.AddAttribute(71, "class", "mb-4");

                    builder.OpenComponent<MudText>(72);
                    builder.AddAttribute(73, "Align", Align.Center);
                    builder.AddAttribute(74, "Typo", Typo.h6);
                    builder.AddAttribute(75, "ChildContent", (RenderFragment)(text => text.AddContent(76, Translation["PHRASES.SOMETHING_WENT_WRONG"])));
                    builder.CloseComponent();
                    builder.AddMarkupContent(77, "\n                                        ");

                    builder.OpenComponent<MudText>(78);
                    builder.AddAttribute(79, "Class", "mt-2");
                    builder.AddAttribute(80, "Align", Align.Center);
                    builder.AddAttribute(81, "Typo", Typo.h6);
                    builder.AddAttribute(82, "ChildContent", (RenderFragment)(text => text.AddContent(83, Translation["PHRASES.COULD_NOT_GENERATE_PREVIEW"])));
                    builder.CloseComponent();
                    builder.AddMarkupContent(84, "\n                                        ");

                    builder.OpenComponent<MudText>(85);
                    builder.AddAttribute(86, "Class", "mt-2");
                    builder.AddAttribute(87, "Align", Align.Center);
                    builder.AddAttribute(88, "Typo", Typo.h6);
                    builder.AddAttribute(89, "ChildContent", (RenderFragment)(text => text.AddContent(90, Translation["PHRASES.TRY_DOWNLOADING"])));
                    builder.CloseComponent();

                    builder.CloseElement();
                    builder.AddMarkupContent(91, "\n                                    ");

                    builder.OpenComponent<CustomButton>(92);
                    // Captures context.Id, so this button downloads the attachment of its own
                    // slide, whatever the header selection is.
                    builder.AddAttribute(93, "OnClick", EventCallback.Factory.Create(this, () => DownloadAttachment(context.Id)));
                    builder.AddAttribute(94, "Color", Color.Secondary);
                    builder.AddAttribute(95, "Text", Translation["GENERAL.DOWNLOAD"]);
                    builder.CloseComponent();

                    builder.CloseElement();
                }
                break;
            case "application/pdf":
                // The PDF is embedded through an object element and drawn by the browser; the
                // inner paragraph shows only when the browser cannot display the object.
                builder.OpenElement(96, "object");
                builder.AddAttribute(97, "id", "pdf_content");
                builder.AddAttribute(98, "width", "100%");
                builder.AddAttribute(99, "height", "800px");
                builder.AddAttribute(100, "type", "application/pdf");
                builder.AddAttribute(101, "trusted", "yes");
                builder.AddAttribute(102, "application", "yes");
                builder.AddAttribute(103, "title", "Assembly");
                // The part after # is a URL fragment read by the browser's PDF viewer, setting 100
                // percent zoom, showing the scrollbar and hiding the toolbar; fragments are not
                // sent to the server.
                builder.AddAttribute(104, "data", context.EncodedUrl + "#zoom=100&scrollbar=1&toolbar=0");
                builder.AddMarkupContent(105, "<p>System Error - This PDF cannot be displayed, please contact IT.</p>");
                builder.CloseElement();
                break;
            default:
                // Any other MIME type is treated as an image loaded from EncodedUrl and scaled to
                // fit by ObjectFit.Contain.
                builder.OpenComponent<MudImage>(106);
                builder.AddAttribute(107, "Fluid", true);
                builder.AddAttribute(108, "ObjectFit", ObjectFit.Contain);
                builder.AddAttribute(109, "Align", Align.Center);
                builder.AddAttribute(110, "Class", "mx-auto");
                builder.AddAttribute(111, "Src", context.EncodedUrl);
                builder.CloseComponent();
                break;
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Id and Name are filled here, after rendering, so the header is blank on the first pass; the
    /// StateHasChanged call forces a second render that shows the name. Later renders skip this
    /// block, and IndexChanged keeps the selection current instead.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender) 
        {
            if (Attachments != null) 
            {
                var element = Attachments[Index];
                // The returned task is not awaited; the call logs the selected DTO to the browser
                // console.
                Js.InvokeVoidAsync("console.log", element);
                Id = element.Id;
                Name  = element.FileName;

                StateHasChanged();
            }
        }
        
        base.OnAfterRender(firstRender);
    }

    /// <summary>
    /// Closes with an Ok result carrying Attachments, so the opener receives the list as it stands
    /// after any deletions made here.
    /// </summary>
    private void OnCancel()
    {
        MudDialog?.Close(DialogResult.Ok(Attachments));
    }
    /// <summary>
    /// Asks for confirmation, removes the attachment from the local list and moves the selection,
    /// and closes the dialog when nothing remains. It then asks the backend to remove the
    /// attachment and takes the returned list as the new Attachments. The local removal and
    /// re-render come before the backend call, so the slide disappears without waiting for the
    /// server.
    /// </summary>
    private async Task DeleteAttachment(int attachmentId)
    {
        if (IssueId is null)
            return;

        // Only a result that is not cancelled and whose Data is the boolean true continues; any
        // other data type, or false, stops here.
        var result = await Dialog.ConfirmAsync(new AlertDialogModel
        {
            Type = DialogTypes.Error,
            Title = "DIALOG.REMOVE_ATTACHMENT_TITLE",
            Body = "DIALOG.REMOVE_ATTACHMENT_BODY",
            Confirm = "GENERAL.REMOVE"
        });

        if (result.Canceled)
            return;

        if (result.Data is not bool resultConfirmed)
            return;

        if (!resultConfirmed)
            return;

        // RemoveAll drops every entry with this Id, so duplicates go too; an Id that is not
        // present removes nothing.
        Attachments?.RemoveAll(x => x.Id == attachmentId);

        if (Attachments == null)
            return;

        // After a delete the selection jumps to the last slide, for example 5 items minus one
        // leaves Index 3. Id and Name follow it, so the header names the slide shown.
        if (Attachments.Count > 0)
            IndexChanged(Attachments.Count - 1);

        StateHasChanged();

        // Closing does not end the method, and the backend call below still runs afterwards. For
        // example, deleting the only attachment closes the dialog with an empty list and then
        // removes the attachment on the server.
        if (Attachments.Count < 1)
            OnCancel();

        var attachments = await Backend.RemoveAttachment(IssueId, attachmentId);
        if (attachments != null)
        {
            // ToList builds a new list from the returned sequence, so Attachments no longer refers
            // to the list it held before.
            Attachments = attachments.ToList();
            StateHasChanged();
        }
    }
    /// <summary>
    /// Asks the backend for a download URL and file name, then hands both to the JavaScript
    /// function extensions.downloadFile; it does nothing when IssueId is null or the backend
    /// returns null.
    /// </summary>
    private async Task DownloadAttachment(int attachmentId)
    {
        if (null == IssueId)
            return;

        var downloadDto = await Backend.DownloadAttachment(IssueId, attachmentId);

        if (null == downloadDto)
            return;

        await Js.InvokeVoidAsync("extensions.downloadFile", downloadDto.DownloadUrl, downloadDto.DownloadName);
    }

    /// <summary>
    /// Shared by the carousel binding and DeleteAttachment: it stores the new position and copies
    /// Id and Name from that entry, so the header and its buttons follow the slide. The index must
    /// lie within Attachments whenever the list is not null.
    /// </summary>
    private void IndexChanged(int index)
    {
        Index = index;
        if (Attachments != null)
        {
            var element = Attachments[Index];
            Id = element.Id;
            Name = element.FileName;
        }

        StateHasChanged();
    }
}
