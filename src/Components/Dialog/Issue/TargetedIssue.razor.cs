/*
 * Shows one issue, looked up by IssueKey, as a modal dialog. It checks access, loads the issue and
 * its attachments, and then lets the user edit the description, comments, assignee and reporter,
 * upload, open, download or delete attachments, and request a status move. Loading runs once,
 * after the first render. While it runs, the flags UnAuthorized, LoadingIssues and
 * LoadingAttachments decide which of the hand-written render branches appear. Every edit writes to
 * the shared Issue object, sends the change to the backend, and then replaces the local data with
 * whatever the server returns. IsNotSaved is set from script when an editor changes, and OnCancel
 * asks for confirmation before leaving while it is set.
 */
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Application.Shared.Dto.Comment;
using CustomerPortal.Application.Shared.Dto.Project;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Application.Shared.Result;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using CustomerPortal.Application.Shared.Dto.Issue;
using CustomerPortal.Client.Components.Board.Imagecard;
using CustomerPortal.Client.Components.Custom;
using CustomerPortal.Client.Components.Editor;
using CustomerPortal.Client.Components.Shared;
using CustomerPortal.Client.Components.Svg;
using CustomerPortal.Client.Service.Backend;
using Fluxor;
using Blazored.LocalStorage;
using Newtonsoft.Json;

namespace CustomerPortal.Client.Components.Dialog.Issue;

/// <summary>
/// The component builds its markup by hand in BuildRenderTree rather than from Razor markup. Each
/// block uses fixed sequence numbers, and the helpers take a base number plus fixed offsets, so the
/// ranges used by neighbouring blocks must not overlap.
/// </summary>
public class TargetedIssue : ComponentWithTranslations
{
    /// <summary>
    /// Inline SVG markup, passed as the Icon of the menu that RenderComment adds to the user's own
    /// comments.
    /// </summary>
    private const string EditIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\"  viewBox=\"0 0 19.801 19.629\"><g id=\"Icon_feather-edit\" data-name=\"Icon feather-edit\" transform=\"translate(1 1)\"><path id=\"Path_136\" data-name=\"Path 136\" d=\"M10.885,6H4.752A1.752,1.752,0,0,0,3,7.752V20.018A1.752,1.752,0,0,0,4.752,21.77H17.018a1.752,1.752,0,0,0,1.752-1.752V13.885\" transform=\"translate(-3 -4.141)\" fill=\"none\" stroke=\"#0b3938\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_137\" data-name=\"Path 137\" d=\"M21.2,3.362a1.859,1.859,0,1,1,2.628,2.628L15.5,14.314,12,15.19l.876-3.5Z\" transform=\"translate(-6.743 -2.818)\" fill=\"none\" stroke=\"#0b3938\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/></g></svg>";

    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog. It is used to close the dialog, with or without
    /// a result, and to shrink it for the unauthorized view.
    /// </summary>
    [CascadingParameter] private MudDialogInstance? MudDialog { set; get; } = null!;
    /// <summary>
    /// Filled through the reference-capture callback passed to RenderUserField for the assignee
    /// field.
    /// </summary>
    private MudAutocomplete<UserDTO>? AssigneeRef { get; set; }
    private MudAutocomplete<UserDTO>? ReporterRef { get; set; }
    public ResponseResult<IssuesDto>? IssueResponse { get; set; }
    public IssuesDto? Issue { get; set; }
    /// <summary>
    /// Text shown in the reporter autocomplete, kept as "First Last". GetCorrectInfo and FillText
    /// set it, and ClearText empties it on focus so the user can type a search.
    /// </summary>
    private string ReporterText { get; set; }
    /// <summary>
    /// Assignee counterpart of ReporterText. Any variant other than "reporter" sends ClearText and
    /// FillText here.
    /// </summary>
    private string AssigneeText { get; set; }
    /// <summary>
    /// While true, BuildRenderTree shows only the IssueSkeleton placeholder inside the dialog.
    /// </summary>
    private bool LoadingIssues { get; set; }
    /// <summary>
    /// While true, RenderAttachments shows one uploading placeholder card instead of the attachment
    /// list.
    /// </summary>
    private bool LoadingAttachments { get; set; }
    [Inject] private IDialogService Dialog { set; get; } = null!;
    [Inject] private NavigationManager NavigationManager { set; get; } = null!;
    [Inject] private IJSInProcessRuntime Js { set; get; } = null!;
    [Inject] private IBackendService Backend { set; get; } = null!;
    /// <summary>
    /// Key used for the access check, the initial fetch and the description and user updates. Other
    /// calls use Issue.Key instead.
    /// </summary>
    [Parameter] public string IssueKey { set; get; } = "";
    /// <summary>
    /// Statuses whose names replace the issue's own status name in GetCorrectInfo, matched by Id.
    /// </summary>
    [Parameter] public IEnumerable<ProjectStatusDto> AllowedStatuses { set; get; } = new List<ProjectStatusDto>();
    /// <summary>
    /// Number of attachment cards shown. It starts at 4, and ToggleCards switches it between 4 and
    /// the full count.
    /// </summary>
    private int _displayCount = 4;
    /// <summary>
    /// True while an upload request runs. It adds a placeholder card and hides the show more/less
    /// button.
    /// </summary>
    private bool _uploading;
    /// <summary>
    /// Captured when the description editor renders. UpdateDescription reads the edited HTML from
    /// it.
    /// </summary>
    private TinyEditor? _descriptionRef;
    /// <summary>
    /// Captured for the comment currently being edited. UpdateComment exports its content.
    /// </summary>
    private TinyEditor? _commentRef;
    /// <summary>
    /// Captured for the new-comment editor. CreateComment exports its content.
    /// </summary>
    private TinyEditor? _inputRef;
    /// <summary>
    /// Pixel cap for the attachment grid, derived from _displayCount. With 4 cards it is
    /// (4/4+1)*200 + (4/4+1)*8 = 416; with 9 cards integer division gives (2+1)*208 = 624.
    /// </summary>
    private int _maxHeight;
    /// <summary>
    /// Lets page script call back into this instance. TinyIsModified is the method it can reach.
    /// </summary>
    private DotNetObjectReference<TargetedIssue>? _dotNetReference;
    /// <summary>
    /// Starts as a bare key and is replaced with the translated copy prompt once access is
    /// confirmed. CopyToClipboard swaps it for the translated confirmation text, and no shown code
    /// changes it back.
    /// </summary>
    private string ToolTipText { set; get; } = "COPY_TO_CLIPBOARD";
    /// <summary>
    /// Set by TinyIsModified and cleared by the save and cancel paths. OnCancel reads it to decide
    /// whether to ask before closing.
    /// </summary>
    private bool IsNotSaved { set; get; } = false;
    public string Comment { get; set; } = null!;
    /// <summary>
    /// Set when the access check fails. From then on BuildRenderTree renders only the unauthorized
    /// view.
    /// </summary>
    public bool UnAuthorized { set; get; } = false;
    /// <summary>
    /// Current user, fetched after the access check. IsOwnComment compares comment authors against
    /// it.
    /// </summary>
    private UserDTO? Me { get; set; }
    [Inject] private ILocalStorageService LocalStorage { set; get; } = null!;

    /// <summary>
    /// All loading happens here, on the first render only. That first render therefore draws the
    /// full dialog with a null Issue: RenderIssue returns early and the title has no key. Later
    /// renders only pass through to the base class.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The reference is handed to page script before any data loads, so editor changes can
            // reach TinyIsModified.
            _dotNetReference = DotNetObjectReference.Create(this);
            await Js.InvokeVoidAsync("window.registerDotnetReference", _dotNetReference);
            StateHasChanged();
            // The permission check runs before any issue data is requested. A false result leads
            // only to the unauthorized view, and Me and Issue are never fetched.
            var isUserAllowedToSeeIssue = await Backend.IsUserAllowedToSeeIssue(IssueKey);
            if (isUserAllowedToSeeIssue)
            {
                Me = await Backend.GetMe();
                ToolTipText = Translation["GENERAL.COPY_TO_CLIPBOARD"];
                // Setting the flag and re-rendering before the fetch makes the skeleton appear
                // while the request runs.
                LoadingIssues = true;
                StateHasChanged();
                Issue = await Backend.GetIssue(IssueKey);
                // When the fetch yields nothing, loading stops and the component keeps the null
                // Issue. RenderIssue then draws no body, and attachments are never requested.
                if (Issue is null)
                {
                    LoadingIssues = false;
                    StateHasChanged();
                    return;
                }

                // Runs before the flag drops, so the status name and the person texts are already
                // resolved on the first full render.
                GetCorrectInfo(Issue);
                _maxHeight = (_displayCount / 4 + 1) * 200 + (_displayCount / 4 + 1) * 8; //altid ett kort till och startar med fyra
                LoadingIssues = false;
                LoadingAttachments = true;
                StateHasChanged();
                var issueAttachments = await Backend.GetIssueAttachments(Issue.Key);
                // A null attachment response keeps whatever Attachments the issue already carried.
                if (issueAttachments is not null) Issue.Attachments = issueAttachments.ToList();
                LoadingAttachments = false;
            }
            else
            {
                // Narrows the dialog so the short unauthorized message fills it.
                MudDialog?.SetOptions(new DialogOptions
                {
                    MaxWidth = MaxWidth.ExtraSmall,
                    FullWidth = true
                });
                UnAuthorized = true;
            }

            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Toggles the attachment grid between the first four cards and all cards. With 7 attachments,
    /// 4 becomes 7 and 7 becomes 4 again. The height cap is recomputed from the new count. It does
    /// nothing when there are no attachments.
    /// </summary>
    private void ToggleCards()
    {
        if (Issue?.Attachments == null) return;
        _displayCount = _displayCount >= Issue.Attachments.Count() ? 4 : Issue.Attachments.Count();
        _maxHeight = (_displayCount / 4 + 1) * 200 + (_displayCount / 4 + 1) * 8;
    }

    /// <summary>
    /// Closes the dialog by navigating to "Kanban" and closing it. It is reached from the backdrop,
    /// the header close and the unauthorized button.
    /// </summary>
    private async void OnCancel()
    {
        if (!IsNotSaved)
        {
            NavigationManager.NavigateTo("Kanban");
            MudDialog?.Close();
        }
        else
        {
            // In this confirmation the confirm action keeps editing and the cancel action discards
            // the changes.
            var confirmOptions = new AlertDialogModel()
            {
                Type = DialogTypes.Warning,
                Title = "DIALOG.UNSAVED_CHANGES_TITLE",
                Body = "DIALOG.UNSAVED_CHANGES_BODY",
                Confirm = "PHRASES.CONTINUE_EDIT",
                Cancel = "PHRASES.CONTINUE_WITHOUT_SAVING",
            };
            var confirmResult = await Dialog.ConfirmAsync(confirmOptions);
            // The dialog stays open when the confirmation itself is dismissed or returns true. It
            // leaves only when Data is the boolean false.
            if (confirmResult.Canceled)
            {
                return;
            }

            if (confirmResult.Data is bool result)
            {
                if (!result)
                {
                    NavigationManager.NavigateTo("Kanban");
                    MudDialog?.Close();
                }
            }
        }
    }

    /// <summary>
    /// Search function for both user autocompletes. It returns at most the first 50 matches, and a
    /// null backend response becomes an empty list so the autocomplete always gets a sequence.
    /// </summary>
    private async Task<IEnumerable<UserDTO>> GetAssignedProjectUsers(string arg)
    {
        var users = await Backend.SearchUsers(new PagedUserDto { Search = arg, TakeCount = 50, SkipCount = 0 });
        return users ?? new List<UserDTO>();
    }

    /// <summary>
    /// Runs on focus-in of a user field and empties its display text, so typing starts a fresh
    /// search. Any variant other than "reporter" clears the assignee text.
    /// </summary>
    private void ClearText(string variant = "reporter")
    {
        if (variant == "reporter")
            ReporterText = string.Empty;
        else
            AssigneeText = string.Empty;
        StateHasChanged();
    }

    /// <summary>
    /// Runs on focus-out and restores the text from the person currently on Issue. If nothing new
    /// was picked, the field shows the previous "First Last" again. A missing person leaves the
    /// text as it is.
    /// </summary>
    private void FillText(string variant = "reporter")
    {
        if (variant == "reporter")
        {
            if (Issue?.Reporter != null)
                ReporterText = Issue.Reporter.FirstName + ' ' + Issue.Reporter.LastName;
        }
        else
        {
            if (Issue?.Assignee != null)
                AssigneeText = Issue.Assignee.FirstName + ' ' + Issue.Assignee.LastName;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Entry point for page script through the registered reference. It marks the dialog as having
    /// unsaved edits.
    /// </summary>
    [JSInvokable]
    public void TinyIsModified()
    {
        IsNotSaved = true;
        StateHasChanged();
    }

    /// <summary>
    /// Handles a pick in either user autocomplete. The chosen user is set locally before the
    /// request, and the variant string is passed on to the backend as is. A null pick does nothing.
    /// </summary>
    private async void BindValue(UserDTO? userDto, string variant = "reporter")
    {
        if (userDto is null) return;
        ResponseResult<IssuesDto>? result;
        if (variant == "reporter")
        {
            Issue.Reporter = userDto;
            result = await Backend.UpdateIssueUsers(userDto, IssueKey, variant);
            // A null result, a null ReturnState or false all leave here. The optimistic local
            // assignment stays, and no re-render is requested.
            if (result?.ReturnState is not true)
            {
                return;
            }
        } else {
            Issue.Assignee = userDto;
            result = await Backend.UpdateIssueUsers(userDto, IssueKey, variant);
            if (result?.ReturnState is not true)
            {
                return;
            }
        }
        
        // On success both people are replaced from the server's copy, because the update may have
        // changed either one. GetCorrectInfo then rebuilds both display texts from them.
        if (result.Result != null)
        {
            Issue.Assignee = result.Result.Assignee;
            Issue.Reporter = result.Result.Reporter;
        }

        if (Issue != null)
            GetCorrectInfo(Issue);

        StateHasChanged();
    }

    /// <summary>
    /// Makes no backend call. It closes the dialog with a MovedTransitionDto carrying the literal
    /// ids as the Ok result, and the opener is left to carry out the move.
    /// </summary>
    private void TransitionIssue(string transitionId, string statusId)
    {
        var movedDto = new MovedTransitionDto()
        {
            TransitionId = transitionId,
            StatusId = statusId
        };
        NavigationManager.NavigateTo("Kanban");
        MudDialog?.Close(DialogResult.Ok(movedDto));
    }

    /// <summary>
    /// The tooltip changes before the script call, so the confirmation shows even while the copy is
    /// running. The script gets no arguments from this method.
    /// </summary>
    private async void CopyToClipboard()
    {
        ToolTipText = Translation["GENERAL.COPIED_TO_CLIPBOARD"];
        StateHasChanged();
        await Js.InvokeVoidAsync("extensions.CopyToClipboard");
    }

    /// <summary>
    /// Normalises an issue for display. When AllowedStatuses has an entry with the same Id, the
    /// status is replaced by a new StatusesDto holding that entry's name and id. Without a match
    /// the server's status stays. The person texts are also rebuilt as "First Last".
    /// </summary>
    private void GetCorrectInfo(IssuesDto issue)
    {
        var projectStatus = AllowedStatuses.FirstOrDefault(x => x.Id == issue.Status?.Id);
        if (projectStatus is not null)
        {
            issue.Status = new StatusesDto
            {
                Name = projectStatus.Name,
                Id = projectStatus.Id
            };
        }

        if (issue.Assignee != null)
        {
            AssigneeText = issue.Assignee.FirstName + ' ' + issue.Assignee.LastName;
        }

        if (issue.Reporter != null)
        {
            ReporterText = issue.Reporter.FirstName + ' ' + issue.Reporter.LastName;
        }
    }

    /// <summary>
    /// Opens BigImage with the whole attachment list and the index of the clicked card. If that
    /// dialog closes with a List&lt;AttachmentsDto&gt; as its data, the list replaces
    /// Issue.Attachments.
    /// </summary>
    private async void OpenImage(int index)
    {
        var options = new DialogOptions
        {
            NoHeader = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true
        };

        if (Issue is null)
            return;

        var parameters = new DialogParameters<BigImage>
        {
            { x => x.Attachments, Issue.Attachments },
            { x => x.IssueId, Issue.Id },
            { x => x.Index, index }
        };
        var dialog = await Dialog.ShowAsync<BigImage>("", parameters, options);
        var result = await dialog.Result;
        if (result.Data is List<AttachmentsDto> attachments)
        {
            Issue.Attachments = attachments;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Upload callback from MultipleDropUpload. Null entries are dropped, and an empty remainder
    /// sends no request. The upload flag is cleared whether or not the server returned a list, and
    /// a null response keeps the old attachments.
    /// </summary>
    private async Task AttachmentsChanged(List<UploadAttachmentInfoDto> files)
    {
        if (Issue is not null)
        {
            var sendAttachments = files.Where(file => file is not null).ToList();
            if (sendAttachments.Count > 0)
            {
                _uploading = true;
                // Goes through InvokeAsync so the placeholder card renders before the upload
                // request starts.
                await InvokeAsync(StateHasChanged);

                var attachments = await Backend.AddAttachments(Issue.Key ?? "", sendAttachments);
                if (attachments != null)
                {
                    Issue.Attachments = attachments.ToList();
                }

                _uploading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Marks which attachment's card shows its deleting state. RenderAttachments compares only the
    /// id part.
    /// </summary>
    private (bool deleting, int id) _deleting;

    /// <summary>
    /// Flags the card as deleting, asks the server to remove it, and adopts the returned list. A
    /// null response keeps the current list, but the deleting mark is reset either way.
    /// </summary>
    private async Task DeleteAttachment(int attachmentId)
    {
        if (Issue is not null)
        {
            _deleting = (true, attachmentId);
            await InvokeAsync(StateHasChanged);
            var updatedAttachments = await Backend.RemoveAttachment(Issue.Key ?? "", attachmentId);
            if (updatedAttachments != null)
            {
                Issue.Attachments = updatedAttachments.ToList();
            }

            _deleting = (false, 0);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Asks the backend for a download URL and file name, then hands both to page script. A null
    /// result does nothing.
    /// </summary>
    private async Task DownloadAttachment(int attachmentId)
    {
        if (Issue is not null)
        {
            var result = await Backend.DownloadAttachment(Issue.Key ?? "", attachmentId);
            if (result is null) return;
            await Js.InvokeVoidAsync("extensions.downloadFile", result.DownloadUrl, result.DownloadName);
        }
    }

    /// <summary>
    /// Switches the comment area between the new-comment editor and editing an existing comment.
    /// The two are kept exclusive: starting an edit closes the new-comment input, and starting a
    /// new comment resets the edited id to "0". Rendering matches only the id, never the bool.
    /// </summary>
    private void InitialiseComment(bool isEditComment, string commentId = "0")
    {
        if (isEditComment)
        {
            ActiveInput = false;
            _commentEditing = (false, commentId);
        }
        else
        {
            ActiveInput = true;
            _commentEditing = (false, "0");
        }


        StateHasChanged();
    }

    /// <summary>
    /// Closes the editor named by variant: "init" for a new comment, "edit" for a comment edit,
    /// "desc" for the description. Any variant clears IsNotSaved, even one that matches no case.
    /// </summary>
    public void CancelComment(string variant)
    {
        switch (variant)
        {
            case "init":
                ActiveInput = false;
                break;
            case "edit":
                _commentEditing = (false, "");
                break;
            case "desc":
                IsEdit = false;
                break;
        }

        IsNotSaved = false;
        StateHasChanged();
    }

    /// <summary>
    /// Id of the comment whose editor is open. The reset values "0" and "" are used as no-edit
    /// markers.
    /// </summary>
    private (bool editing, string? id) _commentEditing;

    /// <summary>
    /// Copies the edited HTML into the DTO that Issue.Comments already holds, so the change shows
    /// as soon as the editor closes, before the request finishes. A null response returns early, so
    /// IsNotSaved keeps its value and the local edit stays.
    /// </summary>
    private async void UpdateComment(CommentDto comment)
    {
        var commentHtml = _commentRef?.ExportContent();
        comment.CommentAsHtml = commentHtml;
        _commentEditing = (false, "0");
        StateHasChanged();
        var result = await Backend.UpdateComment(Issue.Key, comment);
        if (result is null) return;
        Issue.Comments = result.ToList();
        IsNotSaved = false;
        StateHasChanged();
    }

    /// <summary>
    /// Deletes a comment only after the warning dialog returns true. The comment is removed locally
    /// first, then the server's list replaces it. If the server returns null, the local removal
    /// stays.
    /// </summary>
    private async Task DeleteComment(string commentId)
    {
        if (commentId is null)
            return;
        if (Issue is not null)
        {
            var confirmOptions = new AlertDialogModel()
            {
                Type = DialogTypes.Warning,
                Title = "DIALOG.REMOVE_COMMENT_TITLE",
                Body = "DIALOG.REMOVE_COMMENT_BODY",
                Confirm = "GENERAL.REMOVE",
            };
            var confirmResult = await Dialog.ConfirmAsync(confirmOptions);
            if (confirmResult.Canceled)
            {
                return;
            }

            if (confirmResult.Data is bool result)
            {
                if (result)
                {
                    Issue.Comments.RemoveAll(x => x.Id == commentId);
                    StateHasChanged();
                    var comments = await Backend.RemoveComment(Issue.Key ?? "", commentId);
                    if (comments != null)
                    {
                        Issue.Comments = comments.ToList();
                        StateHasChanged();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Posts the new-comment editor's HTML. A null or empty export returns before anything changes,
    /// IsNotSaved included. On success the server's list replaces the comments and the input
    /// closes. IsNotSaved is cleared even when the response is null.
    /// </summary>
    private async void CreateComment()
    {
        var value = _inputRef?.ExportContent();
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        var createComment = new CreateCommentDto()
        {
            Body = value,
            IssueKey = Issue?.Key ?? ""
        };
        var result = await Backend.CreateComment(createComment);
        if (result != null)
        {
            Issue.Comments = result.ToList();
            Comment = "";
            ActiveInput = false;
            StateHasChanged();
        }

        IsNotSaved = false;
        StateHasChanged();
    }

    /// <summary>
    /// True while the description is shown in TinyEditor instead of as read-only markup.
    /// </summary>
    public bool IsEdit { get; set; } = false;

    private void EditDescription()
    {
        IsEdit = true;
        StateHasChanged();
    }

    /// <summary>
    /// True while the new-comment TinyEditor replaces the placeholder text field.
    /// </summary>
    public bool ActiveInput { get; set; } = false;

    /// <summary>
    /// The editor is closed and the new HTML is shown locally before the request. The server's
    /// returned HTML then replaces it, and a null response keeps the local version.
    /// </summary>
    private async Task UpdateDescription()
    {
        var descriptionTxt = _descriptionRef?.ExportContent();
        if (Issue is not null)
        {
            Issue.DescriptionAsHtml = descriptionTxt;
            IsEdit = false;
            IsNotSaved = false;
            StateHasChanged();
            var result = await Backend.UpdateDescription(IssueKey, Issue.DescriptionAsHtml);
            if (result is null) return;
            Issue.DescriptionAsHtml = result.DescriptionAsHtml;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Compares the current user's numeric id with the comment author's id string. A missing author
    /// becomes 0. A null Me makes the comparison false, and a non-numeric id makes int.Parse throw.
    /// </summary>
    private bool IsOwnComment(CommentDto comment)
    {
        return Me?.Id == int.Parse(comment.Author?.Id ?? "0");
    }

    /// <summary>
    /// Chooses one of three dialogs: unauthorized, skeleton while loading, or the full issue. Each
    /// branch uses its own sequence range, and all of them route backdrop clicks through OnCancel
    /// so the unsaved-changes prompt applies.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (UnAuthorized)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "OnBackdropClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderUnauthorized);
            builder.CloseComponent();
            return;
        }

        if (LoadingIssues)
        {
            builder.OpenComponent<MudDialog>(27);
            builder.AddAttribute(28, "OnBackdropClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.AddAttribute(29, "Class", "Dialog Sticky h-full w-full");
            builder.AddAttribute(30, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<IssueSkeleton>(31);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudDialog>(32);
        builder.AddAttribute(33, "OnBackdropClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddAttribute(34, "Class", "Dialog Sticky h-full w-full overflow-hidden");
        builder.AddAttribute(35, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(64, "DialogContent", (RenderFragment)RenderIssue);
        builder.CloseComponent();
    }

    /// <summary>
    /// Fixed, untranslated message with a 404 graphic and a button that returns through OnCancel.
    /// IsNotSaved is never set on this path, so that button navigates away at once.
    /// </summary>
    private void RenderUnauthorized(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.OpenComponent<Error404>(4);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(6);
        builder.AddAttribute(7, "Class", "my-4");
        builder.AddAttribute(8, "Typo", Typo.h3);
        builder.AddAttribute(9, "Align", Align.Center);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, "Å nej!")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(13);
        builder.AddAttribute(14, "Class", "mb-8");
        builder.AddAttribute(15, "Typo", Typo.h5);
        builder.AddAttribute(16, "Align", Align.Center);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, "Det verkar inte som att du har behörighet att se detta ärende.")));
        builder.CloseComponent();
        builder.OpenComponent<CustomButton>(20);
        builder.AddAttribute(21, "FullWidth", true);
        builder.AddAttribute(22, "Class", "mb-4");
        builder.AddAttribute(23, "Variant", Variant.Filled);
        builder.AddAttribute(24, "Color", Color.Primary);
        builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(26, "Text", "Tillbaka till min kanban");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Header with the close action. The issue key sits inside a tooltip and copies on click, and
    /// the summary is shown below it. Both read Issue through ?. because this also renders before
    /// the issue has loaded.
    /// </summary>
    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogHeader>(36);
        builder.AddAttribute(37, "Class", "pt-5");
        builder.AddAttribute(38, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenElement(40, "div");
            header.OpenComponent<MudTooltip>(41);
            header.AddAttribute(42, "Placement", Placement.Right);
            header.AddAttribute(43, "Text", ToolTipText);
            header.AddAttribute(44, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenElement(45, "div");
                tooltip.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipboard));
                tooltip.AddAttribute(47, "class", "titleLink");
                tooltip.OpenComponent<MudText>(48);
                tooltip.AddAttribute(49, "Class", "max-w-600");
                tooltip.AddAttribute(50, "Typo", Typo.h5);
                tooltip.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, Issue?.Key)));
                tooltip.CloseComponent();
                tooltip.OpenComponent<MudIcon>(54);
                tooltip.AddAttribute(55, "Size", Size.Small);
                tooltip.AddAttribute(56, "Icon", "fa-solid fa-link");
                tooltip.CloseComponent();
                tooltip.CloseElement();
            }));
            header.CloseComponent();
            header.OpenComponent<MudText>(58);
            header.AddAttribute(59, "Style", "word-break: break-word;");
            header.AddAttribute(60, "Class", "pb-4 overflow-hidden");
            header.AddAttribute(61, "Typo", Typo.h3);
            header.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, Issue?.Summary)));
            header.CloseComponent();
            header.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the description column, wrapped in the element with id "issue-description", beside
    /// the details column. Nothing renders while Issue is null.
    /// </summary>
    private void RenderIssue(RenderTreeBuilder builder)
    {
        if (Issue is null)
            return;

        builder.OpenComponent<MudContainer>(65);
        builder.AddAttribute(66, "Class", "d-flex justify-space-between issue-dialog px-0");
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudElement>(68);
            container.AddAttribute(69, "HtmlTag", "div");
            container.AddAttribute(70, "id", "issue-description");
            container.AddAttribute(71, "ChildContent", (RenderFragment)RenderDescriptionColumn);
            container.CloseComponent();
            RenderDetails(container);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the left column from top to bottom: heading, description, attachments, upload drop
    /// zone, divider, then comments.
    /// </summary>
    private void RenderDescriptionColumn(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(72);
        builder.AddAttribute(73, "Class", "mb-2 px-1rem");
        builder.AddAttribute(74, "Typo", Typo.h5);
        builder.AddAttribute(75, "ChildContent", (RenderFragment)(text => text.AddContent(76, Translation["GENERAL.DESCRIPTION"])));
        builder.CloseComponent();
        builder.OpenComponent<MudElement>(77);
        builder.AddAttribute(78, "HtmlTag", "div");
        builder.AddAttribute(79, "Class", "mb-4 break-word ");
        builder.AddAttribute(80, "ChildContent", (RenderFragment)RenderDescription);
        builder.CloseComponent();

        RenderAttachments(builder);

        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "my-4 px-1rem");
        builder.OpenComponent<MultipleDropUpload>(154);
        builder.AddAttribute(155, "OnFileUpload", EventCallback.Factory.Create<List<UploadAttachmentInfoDto>>(this, AttachmentsChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<MudDivider>(157);
        builder.AddAttribute(158, "Class", "my-4");
        builder.AddAttribute(159, "FlexItem", true);
        builder.CloseComponent();

        RenderComments(builder);
    }

    /// <summary>
    /// Clicking the read-only view enters edit mode. The editor starts from the current HTML, and
    /// its reference is captured for UpdateDescription. The read view inserts DescriptionAsHtml as
    /// markup rather than as text.
    /// </summary>
    private void RenderDescription(RenderTreeBuilder builder)
    {
        if (IsEdit)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "tabindex", "0");
            builder.AddAttribute(83, "class", "p1-rem");
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditDescription));
            builder.AddAttribute(85, "style", "min-height: 50px; width: 100%");
            builder.OpenComponent<TinyEditor>(86);
            builder.AddAttribute(87, "Id", "tinyEditorDescription");
            builder.AddAttribute(88, "Value", Issue!.DescriptionAsHtml);
            builder.AddComponentReferenceCapture(89, value => _descriptionRef = (TinyEditor)value);
            builder.CloseComponent();
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "mt-2");
            // Takes sequences 93 to 106, which is why the read-only branch starts at 107.
            RenderSaveAndCancel(builder, 93, EventCallback.Factory.Create(this, UpdateDescription), EventCallback.Factory.Create(this, () => CancelComment("desc")));
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "tabindex", "0");
        builder.AddAttribute(109, "class", "hover-input break-word px-1rem");
        builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditDescription));
        builder.AddAttribute(111, "style", "min-height: 50px; width: 100%");
        builder.AddContent(112, new MarkupString(Issue!.DescriptionAsHtml));
        builder.CloseElement();
    }

    /// <summary>
    /// Save and cancel buttons. They use sequence to sequence+13, so callers leave that range free.
    /// </summary>
    private void RenderSaveAndCancel(RenderTreeBuilder builder, int sequence, EventCallback onSave, EventCallback onCancel)
    {
        builder.OpenComponent<CustomButton>(sequence);
        builder.AddAttribute(sequence + 1, "Variant", Variant.Filled);
        builder.AddAttribute(sequence + 2, "FullWidth", false);
        builder.AddAttribute(sequence + 3, "Color", Color.Secondary);
        builder.AddAttribute(sequence + 4, "OnClick", onSave);
        builder.AddAttribute(sequence + 5, "Text", Translation["GENERAL.SAVE"]);
        builder.CloseComponent();
        builder.OpenComponent<CustomButton>(sequence + 7);
        builder.AddAttribute(sequence + 8, "Style", "color: #0B3938");
        builder.AddAttribute(sequence + 9, "Variant", Variant.Text);
        builder.AddAttribute(sequence + 10, "FullWidth", false);
        builder.AddAttribute(sequence + 11, "Color", Color.Default);
        builder.AddAttribute(sequence + 12, "OnClick", onCancel);
        builder.AddAttribute(sequence + 13, "Text", Translation["GENERAL.CANCEL"]);
        builder.CloseComponent();
    }

    /// <summary>
    /// The heading count uses Attachments?.Count, so a null list prints empty parentheses, like
    /// "Attachments ()".
    /// </summary>
    private void RenderAttachments(RenderTreeBuilder builder)
    {
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "style", "position: relative;");
        builder.AddAttribute(115, "class", "pt-4 px-1rem");
        builder.OpenComponent<MudText>(116);
        builder.AddAttribute(117, "Class", "mb-2");
        builder.AddAttribute(118, "Typo", Typo.h5);
        builder.AddAttribute(119, "ChildContent", (RenderFragment)(text => text.AddContent(120, $"{Translation["GENERAL.ATTACHMENTS"]} ({Issue!.Attachments?.Count})")));
        builder.CloseComponent();
        if (!LoadingAttachments)
        {
            var attachments = Issue!.Attachments;
            if (attachments != null)
            {
                builder.OpenElement(121, "div");
                builder.AddAttribute(122, "class", "image-container");
                builder.AddAttribute(123, "style", $"max-height: {_maxHeight}px; min-height: 42px;");
                // Cards show newest first, capped at _displayCount. The index passed to OpenImage
                // is the card's position in the unsorted Issue.Attachments, because that list is
                // what BigImage receives.
                foreach (var attachment in attachments.OrderByDescending(x => x.Created).Take(_displayCount))
                {
                    // Declared inside the loop, so each click lambda captures its own index.
                    var index = attachments.IndexOf(attachment);
                    builder.OpenComponent<ImageCard>(124);
                    builder.AddAttribute(125, "OnClick", EventCallback.Factory.Create(this, () => OpenImage(index)));
                    builder.AddAttribute(126, "Deleting", _deleting.id == attachment.Id);
                    builder.AddAttribute(127, "HandleDownload", EventCallback.Factory.Create<int>(this, DownloadAttachment));
                    builder.AddAttribute(128, "HandleDelete", EventCallback.Factory.Create<int>(this, DeleteAttachment));
                    builder.AddAttribute(129, "Attachment", attachment);
                    builder.CloseComponent();
                }

                if (_uploading)
                {
                    builder.OpenComponent<ImageCard>(130);
                    builder.AddAttribute(131, "Uploading", true);
                    builder.CloseComponent();
                }

                builder.CloseElement();
                // The toggle appears only with more than four attachments and no upload running.
                // Its label shows "less" once every card is visible.
                if (attachments.Count > 4 && !_uploading)
                {
                    builder.OpenElement(132, "div");
                    builder.AddAttribute(133, "class", "d-flex justify-center");
                    builder.OpenComponent<CustomButton>(134);
                    builder.AddAttribute(135, "FullWidth", false);
                    builder.AddAttribute(136, "OnClick", EventCallback.Factory.Create(this, ToggleCards));
                    builder.AddAttribute(137, "Color", Color.Default);
                    builder.AddAttribute(138, "Variant", Variant.Filled);
                    builder.AddAttribute(139, "Class", "ToggleButton textButton");
                    builder.AddAttribute(140, "ChildComponent", (RenderFragment)(button =>
                    {
                        if (_displayCount >= Issue!.Attachments!.Count)
                        {
                            button.OpenComponent<MudText>(141);
                            button.AddAttribute(142, "Typo", Typo.h5);
                            button.AddAttribute(143, "ChildContent", (RenderFragment)(text => text.AddContent(144, Translation["BUTTON.SHOW_LESS"])));
                            button.CloseComponent();
                            return;
                        }

                        button.OpenComponent<MudText>(145);
                        button.AddAttribute(146, "Typo", Typo.h5);
                        button.AddAttribute(147, "ChildContent", (RenderFragment)(text => text.AddContent(148, Translation["BUTTON.SHOW_MORE"])));
                        button.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
        else
        {
            builder.OpenComponent<ImageCard>(149);
            builder.AddAttribute(150, "Uploading", true);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The comment box stays sticky at the top of the list. Clicking anywhere on it opens a new
    /// comment. Until then a plain outlined text field stands in as a placeholder and is not bound
    /// to anything.
    /// </summary>
    private void RenderComments(RenderTreeBuilder builder)
    {
        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", "px-1rem");
        builder.AddAttribute(163, "style", "max-width: 630px");
        builder.OpenComponent<MudText>(164);
        builder.AddAttribute(165, "Class", "mb-2 ");
        builder.AddAttribute(166, "Typo", Typo.h5);
        builder.AddAttribute(167, "ChildContent", (RenderFragment)(text => text.AddContent(168, Translation["GENERAL.COMMENT"])));
        builder.CloseComponent();
        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "tabindex", "0");
        builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InitialiseComment(false, "0")));
        builder.AddAttribute(173, "style", "cursor: text; position: sticky;top: 0; z-index: 5; background: white;padding-bottom: 16px");
        if (ActiveInput)
        {
            builder.OpenElement(174, "div");
            builder.OpenComponent<TinyEditor>(175);
            // Both the new-comment editor and the comment-edit editor use this element id.
            builder.AddAttribute(176, "Id", "tinyEditorComment");
            builder.AddAttribute(177, "Value", "");
            builder.AddComponentReferenceCapture(178, value => _inputRef = (TinyEditor)value);
            builder.CloseComponent();
            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "mt-2");
            RenderSaveAndCancel(builder, 182, EventCallback.Factory.Create(this, CreateComment), EventCallback.Factory.Create(this, () => CancelComment("init")));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<CustomTextField<string>>(196);
            builder.AddAttribute(197, "Variant", Variant.Outlined);
            builder.AddAttribute(198, "Placeholder", Translation["PLACEHOLDER.WRITE_A_COMMENT"]);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "d-flex flex-column gap-4");
        // A null comment list shows a spinner in place of the comments. An empty list shows
        // nothing.
        if (Issue!.Comments != null)
        {
            foreach (var comment in Issue.Comments.OrderByDescending(x => x.Created))
            {
                // Only the comment whose id matches _commentEditing.id gets an editor. Its save
                // lambda captures that comment's DTO for UpdateComment.
                if (_commentEditing.id == comment.Id)
                {
                    builder.OpenElement(202, "div");
                    builder.OpenComponent<TinyEditor>(203);
                    builder.AddAttribute(204, "Id", "tinyEditorComment");
                    builder.AddAttribute(205, "Value", comment.CommentAsHtml);
                    builder.AddComponentReferenceCapture(206, value => _commentRef = (TinyEditor)value);
                    builder.CloseComponent();
                    builder.OpenElement(208, "div");
                    builder.AddAttribute(209, "class", "mt-2");
                    RenderSaveAndCancel(builder, 210, EventCallback.Factory.Create(this, () => UpdateComment(comment)), EventCallback.Factory.Create(this, () => CancelComment("edit")));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<Field>(224);
                    builder.AddAttribute(225, "Class", IsOwnComment(comment) ? "commentField exit hover" : "commentField exit");
                    builder.AddAttribute(226, "ChildContent", (RenderFragment)(field => RenderComment(field, comment)));
                    builder.CloseComponent();
                }
            }
        }
        else
        {
            builder.OpenComponent<CustomerPortal.Client.Components.Shared.Spinner.Uploading>(267);
            builder.AddAttribute(268, "Absolute", true);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The avatar name comes from splitting UserName on spaces and taking the first and last parts.
    /// A two-word name gives one part each, and a one-word name is used for both. The body HTML is
    /// inserted as markup, and the edit/delete menu appears only on the user's own comments.
    /// </summary>
    private void RenderComment(RenderTreeBuilder builder, CommentDto comment)
    {
        builder.OpenElement(227, "div");
        builder.AddAttribute(228, "class", "d-flex gap-4 align-center");
        builder.OpenComponent<Avatar>(229);
        builder.AddAttribute(230, "Style", "align-self: flex-start");
        builder.AddAttribute(231, "User", new UserDTO
        {
            FirstName = comment.Author?.UserName?.Split(" ").First(),
            LastName = comment.Author?.UserName?.Split(" ").Last(),
            Avatar = comment.AuthorIcon
        });
        builder.CloseComponent();
        builder.OpenElement(233, "div");
        builder.AddAttribute(234, "class", "w-full");
        builder.OpenComponent<MudText>(235);
        builder.AddAttribute(236, "Style", "font-size: 10px; color: #0B3938");
        builder.AddAttribute(237, "Typo", Typo.h6);
        builder.AddAttribute(238, "ChildContent", (RenderFragment)(text => text.AddContent(239, comment.Created?.ToString("yyyy-MM-dd HH:mm") ?? "")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(241);
        builder.AddAttribute(242, "Typo", Typo.h5);
        builder.AddAttribute(243, "ChildContent", (RenderFragment)(text => text.AddContent(244, comment.Author?.UserName)));
        builder.CloseComponent();
        builder.OpenElement(246, "div");
        if (comment.CommentAsHtml != null)
        {
            builder.AddContent(247, new MarkupString(comment.CommentAsHtml));
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(249, "div");
        builder.AddAttribute(250, "class", "d-flex justify-center align-center");
        if (IsOwnComment(comment))
        {
            builder.OpenComponent<MudMenu>(251);
            builder.AddAttribute(252, "Dense", true);
            builder.AddAttribute(253, "Class", "commentMenu");
            builder.AddAttribute(254, "Size", Size.Small);
            builder.AddAttribute(255, "Icon", EditIcon);
            builder.AddAttribute(256, "AnchorOrigin", Origin.BottomLeft);
            builder.AddAttribute(257, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<MudMenuItem>(258);
                menu.AddAttribute(259, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InitialiseComment(true, comment.Id)));
                menu.AddAttribute(260, "ChildContent", (RenderFragment)(text => text.AddContent(261, Translation["GENERAL.EDIT"])));
                menu.CloseComponent();
                menu.OpenComponent<MudMenuItem>(263);
                menu.AddAttribute(264, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteComment(comment.Id)));
                menu.AddAttribute(265, "ChildContent", (RenderFragment)(text => text.AddContent(266, Translation["GENERAL.DELETE"])));
                menu.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Right-hand column: status, the status-dependent transition buttons, type, priority, the two
    /// user fields, created date and, when present, original estimate.
    /// </summary>
    private void RenderDetails(RenderTreeBuilder builder)
    {
        builder.OpenElement(270, "div");
        builder.AddAttribute(271, "id", "issue-details");
        builder.OpenElement(272, "div");
        builder.AddAttribute(273, "class", "d-flex flex-column gap-8");

        builder.OpenElement(274, "div");
        RenderDetailLabel(builder, 275, "font-size: 12px;", "GENERAL.STATUS");
        builder.OpenComponent<MudText>(282);
        builder.AddAttribute(283, "Style", "font-size: 16px;");
        builder.AddAttribute(284, "Typo", Typo.h5);
        builder.AddAttribute(285, "ChildContent", (RenderFragment)(text => text.AddContent(286, Issue!.Status?.Name)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(288, "div");
        // Both transition rows are always rendered and shown or hidden by CSS class. This row
        // becomes d-flex only when Status.Id equals the literal "10400".
        builder.AddAttribute(289, "class", "flex-row gap-2 " + (Issue!.Status?.Id == "10400" ? "d-flex" : "d-none"));
        // The two literal ids are passed on unchanged to TransitionIssue, and from there to the
        // dialog result.
        RenderTransitionButton(builder, 290, "status-button-reopen", Color.Secondary, "171", "4", "BUTTON.TEST_REOPEN", "fa-solid fa-arrow-left", true);
        RenderTransitionButton(builder, 309, "status-button-ok", Color.Success, "71", "10207", "BUTTON.TEST_OK", "fa-solid fa-arrow-right", false);
        builder.CloseElement();

        builder.OpenElement(328, "div");
        // Shown only when Status.Id equals the literal "10602". It offers a single transition
        // button.
        builder.AddAttribute(329, "class", "flex-row gap-2 " + (Issue!.Status?.Id == "10602" ? "d-flex" : "d-none"));
        RenderTransitionButton(builder, 330, "status-button-ok", Color.Success, "61", "10400", "BUTTON.TEST_ONGOING", "fa-solid fa-arrow-right", false);
        builder.CloseElement();

        builder.OpenElement(349, "div");
        RenderDetailLabel(builder, 350, "font-size: 12px", "ISSUE.ISSUE_TYPE");
        builder.OpenComponent<MudText>(357);
        builder.AddAttribute(358, "Style", "font-size: 16px;");
        builder.AddAttribute(359, "Class", "prio");
        builder.AddAttribute(360, "Typo", Typo.h5);
        builder.AddAttribute(361, "ChildContent", (RenderFragment)(text =>
        {
            text.OpenElement(362, "img");
            text.AddAttribute(363, "height", "15");
            text.AddAttribute(364, "width", "15");
            text.AddAttribute(365, "src", Issue!.IssueType?.IconUrl);
            text.AddAttribute(366, "alt", "alt name");
            text.CloseElement();
            text.AddContent(367, Issue!.IssueType?.Name);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(369, "div");
        RenderDetailLabel(builder, 370, "font-size: 12px", "ISSUE.PRIORITY");
        builder.OpenComponent<MudText>(377);
        builder.AddAttribute(378, "Style", "font-size: 16px;");
        builder.AddAttribute(379, "Typo", Typo.h5);
        builder.AddAttribute(380, "Class", "prio");
        builder.AddAttribute(381, "ChildContent", (RenderFragment)(text =>
        {
            text.OpenElement(382, "img");
            text.AddAttribute(383, "height", "15");
            text.AddAttribute(384, "width", "15");
            text.AddAttribute(385, "src", Issue!.Priority?.IconUrl);
            text.AddAttribute(386, "alt", "alt name");
            text.CloseElement();
            text.AddContent(387, " ");
            // Falls back to the fixed English text when the priority or its name is missing.
            text.AddContent(388, Issue!.Priority?.Name ?? "Priority not found");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The two user fields start 45 apart because each one uses sequence to sequence+43.
        RenderUserField(builder, 390, "GENERAL.ASSIGNEE", Issue!.Assignee, AssigneeText, "assignee", value => AssigneeRef = value);
        RenderUserField(builder, 435, "GENERAL.REPORTER", Issue!.Reporter, ReporterText, "reporter", value => ReporterRef = value);

        builder.OpenComponent<MudDivider>(480);
        builder.AddAttribute(481, "Style", "flex-grow: 0");
        builder.AddAttribute(482, "FlexItem", true);
        builder.CloseComponent();

        builder.OpenElement(484, "div");
        RenderDetailLabel(builder, 485, "font-size: 12px;", "GENERAL.CREATED");
        builder.OpenComponent<MudText>(492);
        builder.AddAttribute(493, "Style", "font-size: 16px; font-weight: bold;");
        builder.AddAttribute(494, "Typo", Typo.h5);
        builder.AddAttribute(495, "Class", "semi-bold prio");
        // Uses slashes in the date, while comments use dashes.
        builder.AddAttribute(496, "ChildContent", (RenderFragment)(text => text.AddContent(497, Issue!.Created?.ToString("yyyy/MM/dd HH:mm"))));
        builder.CloseComponent();
        builder.CloseElement();

        // The estimate block is left out entirely when there is no time tracking or no original
        // estimate.
        if (Issue!.TimeTracking?.OriginalEstimate != null)
        {
            builder.OpenElement(498, "div");
            RenderDetailLabel(builder, 499, "font-size: 12px;", "GENERAL.ORIGINAL_EST");
            builder.OpenComponent<MudText>(506);
            builder.AddAttribute(507, "Style", "font-size: 16px; font-weight: bold;");
            builder.AddAttribute(508, "Typo", Typo.h5);
            builder.AddAttribute(509, "Class", "semi-bold prio");
            builder.AddAttribute(510, "ChildContent", (RenderFragment)(text => text.AddContent(511, Issue!.TimeTracking?.OriginalEstimate)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Translated small label. It uses sequence to sequence+5.
    /// </summary>
    private void RenderDetailLabel(RenderTreeBuilder builder, int sequence, string style, string translationKey)
    {
        builder.OpenComponent<MudText>(sequence);
        builder.AddAttribute(sequence + 1, "Style", style);
        builder.AddAttribute(sequence + 2, "Class", "mb-2");
        builder.AddAttribute(sequence + 3, "Typo", Typo.h5);
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 5, Translation[translationKey])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Status move button. It uses sequence to sequence+17, and call sites in RenderDetails are
    /// spaced 19 or 20 apart. iconFirst swaps which child takes the +9 slot and which takes the +14
    /// slot, and each call site passes a constant value, so a slot always holds the same kind of
    /// child.
    /// </summary>
    private void RenderTransitionButton(RenderTreeBuilder builder, int sequence, string cssClass, Color color, string transitionId, string statusId, string textKey, string icon, bool iconFirst)
    {
        builder.OpenComponent<CustomButton>(sequence);
        builder.AddAttribute(sequence + 1, "Class", cssClass);
        builder.AddAttribute(sequence + 2, "Color", color);
        builder.AddAttribute(sequence + 3, "FullWidth", true);
        builder.AddAttribute(sequence + 4, "OnClick", EventCallback.Factory.Create(this, () => TransitionIssue(transitionId, statusId)));
        builder.AddAttribute(sequence + 5, "Variant", Variant.Filled);
        builder.AddAttribute(sequence + 6, "ChildComponent", (RenderFragment)(content =>
        {
            content.OpenElement(sequence + 7, "div");
            content.AddAttribute(sequence + 8, "class", "d-flex align-center justify-center gap-2");
            if (iconFirst)
            {
                RenderButtonIcon(content, sequence + 9, icon);
                RenderButtonText(content, sequence + 14, textKey);
            }
            else
            {
                RenderButtonText(content, sequence + 9, textKey);
                RenderButtonIcon(content, sequence + 14, icon);
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Small icon. It uses sequence to sequence+3.
    /// </summary>
    private void RenderButtonIcon(RenderTreeBuilder builder, int sequence, string icon)
    {
        builder.OpenComponent<MudIcon>(sequence);
        builder.AddAttribute(sequence + 1, "Size", Size.Small);
        builder.AddAttribute(sequence + 2, "Style", "height: 16px;width: 16px");
        builder.AddAttribute(sequence + 3, "Icon", icon);
        builder.CloseComponent();
    }

    /// <summary>
    /// Translated button caption. It uses sequence to sequence+3.
    /// </summary>
    private void RenderButtonText(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenComponent<MudText>(sequence);
        builder.AddAttribute(sequence + 1, "Typo", Typo.h5);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 3, Translation[textKey])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Without a person, it renders fixed "unassigned" text and an image, with no picker. With one,
    /// it renders an autocomplete whose displayed text comes from the AssigneeText or ReporterText
    /// passed in, and ClearText and FillText manage that text on focus. A pick goes to BindValue
    /// with the same variant. The component reference is handed back through captureRef.
    /// </summary>
    private void RenderUserField(RenderTreeBuilder builder, int sequence, string labelKey, UserDTO? user, string text, string variant, Action<MudAutocomplete<UserDTO>> captureRef)
    {
        builder.OpenElement(sequence, "div");
        RenderDetailLabel(builder, sequence + 1, "font-size: 12px;", labelKey);
        if (user != null)
        {
            builder.OpenElement(sequence + 7, "div");
            builder.AddAttribute(sequence + 8, "style", "border-radius: 5px; box-shadow: 0 3px 6px rgba(0, 0, 0, 0.16);");
            builder.AddAttribute(sequence + 9, "class", "d-flex align-center");
            builder.OpenComponent<MudAutocomplete<UserDTO>>(sequence + 10);
            builder.AddAttribute(sequence + 11, "ToStringFunc", new Func<UserDTO, string>(x => x.FirstName + " " + x.LastName));
            builder.AddAttribute(sequence + 12, "Text", text);
            builder.AddAttribute(sequence + 13, "Immediate", true);
            builder.AddAttribute(sequence + 14, "CoerceText", true);
            builder.AddAttribute(sequence + 15, "CoerceValue", true);
            builder.AddAttribute(sequence + 16, "Class", "border-none clearOutline");
            builder.AddAttribute(sequence + 17, "Adornment", Adornment.None);
            builder.AddAttribute(sequence + 18, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => ClearText(variant)));
            builder.AddAttribute(sequence + 19, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => FillText(variant)));
            builder.AddAttribute(sequence + 20, "Value", user);
            // The cancellation token is ignored, so every keystroke search runs to completion.
            builder.AddAttribute(sequence + 21, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<UserDTO>>>((text, _) => GetAssignedProjectUsers(text)));
            builder.AddAttribute(sequence + 22, "Margin", Margin.Dense);
            builder.AddAttribute(sequence + 23, "Variant", Variant.Outlined);
            builder.AddAttribute(sequence + 24, "Dense", true);
            builder.AddAttribute(sequence + 25, "ValueChanged", EventCallback.Factory.Create<UserDTO>(this, x => BindValue(x, variant)));
            builder.AddAttribute(sequence + 26, "ItemTemplate", (RenderFragment<UserDTO>)(item => template =>
            {
                template.OpenComponent<MudElement>(sequence + 27);
                template.AddAttribute(sequence + 28, "HtmlTag", "div");
                template.AddAttribute(sequence + 29, "Class", "d-flex align-center gap-3");
                template.AddAttribute(sequence + 30, "ChildContent", (RenderFragment)(element =>
                {
                    element.OpenComponent<Avatar>(sequence + 31);
                    element.AddAttribute(sequence + 32, "User", item);
                    element.AddAttribute(sequence + 33, "Size", Size.Small);
                    element.CloseComponent();
                    element.OpenComponent<MudText>(sequence + 35);
                    element.AddAttribute(sequence + 36, "Typo", Typo.body1);
                    element.AddAttribute(sequence + 37, "ChildContent", (RenderFragment)(name => name.AddContent(sequence + 38, item.FirstName + " " + item.LastName)));
                    element.CloseComponent();
                }));
                template.CloseComponent();
            }));
            // Uses the top of this helper's range, sequence+39, so the fallback branch can start
            // at +40.
            builder.AddComponentReferenceCapture(sequence + 39, value => captureRef((MudAutocomplete<UserDTO>)value));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MudText>(sequence + 40);
            builder.AddAttribute(sequence + 41, "Class", "semi-bold assigned");
            builder.AddAttribute(sequence + 42, "ChildContent", (RenderFragment)(unassigned => unassigned.AddMarkupContent(sequence + 43, "<img alt src=\"/images/no-image.jpg\"> Otilldelad")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
