/*
 * Renders one attachment as a clickable card by building its render tree in code instead of
 * markup. BuildRenderTree chooses the card's state: an upload spinner, a delete spinner, or the
 * presentation. RenderPresentation lays out the preview, the file name, the creation time and an
 * action strip. RenderPreview chooses between RenderImage and RenderFileIcon from the MIME type,
 * and from the file-name suffix through GetFileIcon and FileNameEndsWith. The strip's buttons run
 * Delete and Download, which only pass the attachment id to the parent's callbacks; Delete first
 * asks for confirmation. Each helper opens its own region, so its sequence numbers can restart at
 * 0 without clashing with the caller's.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CustomerPortal.Client.Components.Shared.Spinner;
using CustomerPortal.Application.Shared.Dto.Attatchment;
using CustomerPortal.Client.Extensions;
using CustomerPortal.Client.Models;
using MudBlazor;
using CustomerPortal.Application.Shared.Enum;
using CustomerPortal.Client.Service.Backend;
using UploadingSpinner = CustomerPortal.Client.Components.Shared.Spinner.Uploading;

namespace CustomerPortal.Client.Components.Board.Imagecard
{
    /// <summary>
    /// Holds no state of its own beyond its parameters, the injected services and the Deleting flag
    /// that Delete sets; everything shown is recomputed from these on each render.
    /// </summary>
    public class ImageCard : ComponentBase
    {
        /// <summary>
        /// Inline CSS for the deleting spinner. It sizes the spinner to the whole card, stacks it
        /// at z-index 3, and blurs whatever lies behind it; the -webkit- line repeats the blur for
        /// browsers that read only the prefixed property.
        /// </summary>
        private const string DeletingStyles = "height: 100%; width: 100%; z-index: 3; backdrop-filter: blur(2px); -webkit-backdrop-filter: blur(2px);";

        /// <summary>
        /// Every img rendered by RenderImage gets this same alt text, whatever the attachment is.
        /// </summary>
        private const string ImageAlt = "Image from jira";

        /// <summary>
        /// The file-type previews are complete inline SVG documents used as the Icon value of
        /// MudIcon in RenderFileIcon. PdfIcon is picked directly by RenderPreview from the MIME
        /// type; the other previews come through GetFileIcon.
        /// </summary>
        private const string PdfIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 91.16 169.08\"><defs><style>.pdf-1{fill:#fff;}.pdf-1,.pdf-2{stroke-width:0px;}.pdf-2{fill:#f4ae39;}</style></defs><g id=\"Lager_1-2\"><path class=\"pdf-2\" d=\"m8.3,136.78c0-1.28.27-2.2.82-2.78.55-.57,1.34-.86,2.37-.86h6.57c3.97,0,7,.94,9.1,2.83,2.1,1.88,3.15,4.59,3.15,8.11s-1.05,6.26-3.15,8.13c-2.1,1.87-5.13,2.8-9.1,2.8h-3.56v10.58c0,2.32-1.04,3.49-3.11,3.49s-3.090-1.16-3.09-3.49v-28.81Zm14.21,11.46c1.04-.88,1.56-2.28,1.56-4.21s-.51-3.3-1.54-4.16c-1.03-.86-2.52-1.29-4.48-1.290h-3.54v10.98h3.51c1.96,0,3.46-.44,4.49-1.32Z\"/><path class=\"pdf-2\" d=\"m34.54,136.78c0-1.28.27-2.2.82-2.78.55-.57,1.34-.86,2.37-.86h5.75c5.16,0,9.1,1.42,11.82,4.26,2.71,2.84,4.07,7.06,4.07,12.68v1.79c0,5.59-1.36,9.82-4.07,12.69-2.71,2.86-6.65,4.3-11.82,4.3h-5.78c-1.01,0-1.79-.29-2.34-.87-.55-.58-.82-1.5-.82-2.76v-28.44Zm18.5,14.84v-1.27c0-3.98-.79-6.86-2.37-8.64-1.58-1.78-4.050-2.66-7.42-2.66h-2.52v23.91h2.52c3.37,0,5.84-.9,7.42-2.69,1.58-1.79,2.37-4.67,2.37-8.64Z\"/><path class=\"pdf-2\" d=\"m64.26,136.78c0-1.28.27-2.2.82-2.78.55-.57,1.34-.86,2.39-.86h11.98c2.27,0,3.41.97,3.41,2.91s-1.14,2.94-3.41,2.94h-8.96v9.26h7.6c2.12,0,3.19.91,3.19,2.71s-1.06,2.74-3.19,2.74h-7.6v11.88c0,2.32-1.05,3.49-3.14,3.49s-3.09-1.16-3.09-3.49v-28.81Z\"/><path class=\"pdf-2\" d=\"m60.76,37.98c-4.19,0-7.58-3.41-7.58-7.6V0H15.19C6.81,0,0,6.81,0,15.19v91.16c0,8.39,6.81,15.19,15.19,15.19h11.4v-.13c.57.08,1.15.13,1.74.13h50.1c7.03,0,12.74-5.7,12.74-12.74v-35.78c0-.29-.02-.57-.04-.86h.04v-34.19h-30.4Z\"/><polygon class=\"pdf-2\" points=\"60.77 0 60.77 30.39 91.16 30.39 60.77 0\"/><path class=\"pdf-1\" d=\"m45.6,106.38c-8.83,0-17.65.02-26.48,0-5.02-.02-6.6-2.78-4.04-7.14,3.46-5.91,6.97-11.78,10.55-17.62,2.6-4.24,5.69-4.16,8.47.1q2.46,3.76,5.06,0c2.84-4.12,5.6-8.3,8.51-12.37,2.59-3.62,5.29-3.65,7.84.01,6.92,9.94,13.73,19.96,20.61,29.93,1.13,1.63,1.72,3.25.71,5.14-1.05,1.97-2.85,1.99-4.76,1.98-8.83-.04-17.65-.02-26.48-.02Z\"/><path class=\"pdf-1\" d=\"m21.75,66.83c-4.66-.06-7.93-3.31-7.94-7.9-.02-4.73,3.4-8.01,8.28-7.95,4.66.06,7.93,3.31,7.94,7.9.02,4.73-3.4,8.01-8.28,7.95Z\"/></g></svg>";

        private const string ZipIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 91.16 169.07\"><defs><style>.zip-1{fill:#fff;}.zip-1,.zip-2{stroke-width:0px;}.zip-2{fill:#3e7e31;}</style></defs><g id=\"Lager_1-2\"><path class=\"zip-2\" d=\"m33.67,162.87h-10.63l13.74-24.43c.48-.86.72-1.68.72-2.46s-.26-1.47-.78-2.02c-.52-.55-1.32-.82-2.38-.82h-14.92c-2.25,0-3.38.99-3.38,2.99s1.13,2.98,3.38,2.98h10.16l-13.72,24.46c-.48.88-.72,1.69-.72,2.44,0,.8.27,1.47.8,2.02.53.54,1.33.82,2.39.82h15.34c2.26,0,3.39-1,3.39-2.99s-1.13-2.99-3.39-2.99Z\"/><path class=\"zip-2\" d=\"m44.96,132.91c-2.07,0-3.11,1.17-3.11,3.52v29.16c0,2.32,1.04,3.48,3.11,3.48s3.11-1.16,3.11-3.48v-29.16c0-2.35-1.03-3.52-3.11-3.52Z\"/><path class=\"zip-2\" d=\"m72.88,135.96c-2.1-1.88-5.14-2.82-9.11-2.82h-6.57c-1.03,0-1.82.28-2.37.86-.54.57-.82,1.5-.82,2.77v28.82c0,2.32,1.03,3.48,3.09,3.48s3.11-1.16,3.11-3.48v-10.59h3.56c3.97,0,7.01-.93,9.11-2.8,2.1-1.87,3.15-4.58,3.15-8.13s-1.05-6.22-3.15-8.11Zm-4.66,12.27c-1.04.88-2.54,1.32-4.5,1.32h-3.51v-10.98h3.54c1.96,0,3.45.43,4.48,1.29,1.03.86,1.55,2.25,1.55,4.16s-.52,3.33-1.56,4.21Z\"/><path id=\"file-pdf-solid\" class=\"zip-2\" d=\"m60.78,0v30.39h30.38L60.78,0Zm0,37.99h-.02c-4.19-.01-7.58-3.41-7.58-7.6V0H15.2C6.81.01.01,6.81,0,15.2v91.16c.01,8.38,6.81,15.18,15.2,15.19h11.39v-34.19c0-1.43.2-2.81.58-4.12.98-3.51,3.2-6.5,6.15-8.48,2.42-1.63,5.34-2.58,8.47-2.59h49.37v-34.18h-30.38Z\"/><rect class=\"zip-2\" x=\"15.59\" y=\"60.3\" width=\"75.57\" height=\"61.25\" rx=\"12.74\" ry=\"12.74\"/><path class=\"zip-1\" d=\"m46.47,75.82l-.95-3.65-3.09-11.87-3.5-13.42c-.23-.88-1.02-1.49-1.93-1.49h-13.75c-.91,0-1.7.61-1.93,1.49l-7.55,28.94c-.04.17-.06.34-.06.51v17.1c0,1.06.83,1.93,1.88,1.98.03.01.07.01.11.01h28.85c1.1,0,1.99-.89,1.99-1.99v-17.1c0-.17-.02-.34-.07-.51Zm-7.75,5.43c0,1.1-.89,1.99-1.99,1.99h-13.21c-1.1,0-1.99-.89-1.99-1.99v-4.49c0-1.11.89-2,1.99-2h13.21c1.1,0,1.99.89,1.99,2v4.49Z\"/><rect class=\"zip-1\" x=\"21.53\" y=\"29.27\" width=\"17.19\" height=\"8\" rx=\".6\" ry=\".6\"/><rect class=\"zip-1\" x=\"21.53\" y=\"13.14\" width=\"17.19\" height=\"8\" rx=\".6\" ry=\".6\"/><path class=\"zip-1\" d=\"m38.72,0v4.42c0,.33-.27.6-.6.6h-15.99c-.33,0-.6-.27-.6-.6V0h17.19Z\"/></g></svg>";

        private const string VideoIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 91.16 169.08\"><defs><style>.mov-1{fill:#fff;}.mov-1,.mov-2{stroke-width:0px;}.mov-2{fill:#f5c519;}</style></defs><g id=\"Lager_1-2\"><path class=\"mov-2\" d=\"m2.95,137.38c0-1.66.35-2.82,1.05-3.47s1.6-.98,2.71-.98,1.94.31,2.63.92c.69.61,1.28,1.7,1.78,3.26l6.85,18.5,6.82-18.5c.5-1.56,1.1-2.65,1.81-3.26.71-.61,1.59-.92,2.65-.92,1.13,0,2.03.33,2.7.98.67.66,1.01,1.81,1.01,3.47v28.44c0,1.13-.25,1.96-.76,2.48-.51.52-1.21.78-2.1.78s-1.65-.25-2.22-.75c-.56-.5-.85-1.33-.85-2.49v-20.59l-6.05,16.44c-.6,1.74-1.59,2.61-2.99,2.61s-2.38-.87-2.96-2.61l-6.15-16.34v20.49c0,1.16-.28,1.99-.83,2.49s-1.29.75-2.2.75-1.62-.26-2.13-.78c-.51-.52-.76-1.35-.76-2.48v-28.44Z\"/><path class=\"mov-2\" d=\"m38.89,136.78c0-1.28.27-2.2.82-2.78.55-.57,1.34-.86,2.37-.86h6.57c3.97,0,7,.94,9.1,2.83,2.1,1.88,3.15,4.59,3.15,8.11s-1.05,6.26-3.15,8.13c-2.1,1.87-5.13,2.8-9.1,2.8h-3.56v10.58c0,2.32-1.04,3.49-3.11,3.49s-3.09-1.16-3.09-3.49v-28.81Zm14.21,11.46c1.04-.88,1.56-2.28,1.56-4.21s-.51-3.3-1.54-4.16c-1.03-.86-2.52-1.29-4.48-1.29h-3.54v10.98h3.51c1.96,0,3.46-.44,4.49-1.32Z\"/><path class=\"mov-2\" d=\"m70.36,154.76h7.52l.55-8.12c.13-.95.41-1.68.85-2.22.43-.53,1.07-.8,1.92-.8,1.74,0,2.61,1.04,2.61,3.11v8.02h1.2c.98,0,1.76.24,2.34.71.58.47.87,1.18.87,2.13s-.29,1.66-.87,2.13c-.58.47-1.36.71-2.34.71h-1.2v5.15c0,2.32-1.03,3.49-3.09,3.49s-3.09-1.16-3.09-3.49v-5.15h-10.96c-2.13,0-3.19-.93-3.19-2.79,0-.4.05-.82.16-1.27s.25-.9.41-1.37l3.74-9.56c1.25-3.19,2.49-6.37,3.74-9.54.33-1.03.73-1.78,1.2-2.27.46-.48,1.09-.72,1.87-.72.83,0,1.55.26,2.15.77.61.51.91,1.230.91,2.14,0,.55-.12,1.14-.37,1.77l-6.92,17.16Z\"/><path class=\"mov-2\" d=\"m60.76,37.98c-4.19,0-7.58-3.41-7.58-7.6V0H15.19C6.81,0,0,6.81,0,15.19v91.16c0,8.39,6.81,15.19,15.19,15.19h11.4v-.13c.57.08,1.15.13,1.74.13h50.1c7.03,0,12.74-5.7,12.74-12.74v-35.78c0-.29-.02-.57-.04-.86h.04v-34.19h-30.4Z\"/><polygon class=\"mov-2\" points=\"60.77 0 60.77 30.39 91.16 30.39 60.77 0\"/><path class=\"mov-1\" d=\"m46.68,66.02c-8.01-.07-16.02-.08-24.03,0-4.47.05-7.57,2.79-7.69,7.28-.22,8.26-.23,16.54,0,24.8.13,4.6,3.32,7.22,8.09,7.28,3.94.05,7.88.01,11.82.01,3.94,0,7.88.05,11.82-.01,4.7-.08,7.79-2.79,7.9-7.48.2-8.13.2-16.28,0-24.41-.12-4.69-3.2-7.43-7.91-7.47Z\"/><path class=\"mov-1\" d=\"m78.32,86.08c0-4.06,0-8.12,0-12.18,0-1.68-.36-3.18-2.11-3.83-2.26-.85-13.81,6.65-14.06,9.16-.89,8.7-.94,17.05,9.4,20.67.36.13.64.45.98.64,3.39,1.95,5.64.81,5.76-3.07.12-3.8.03-7.6.03-11.4Z\"/></g></svg>";

        private const string ExcelIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 91.16 169.08\"><defs><style>.xls-1{fill:#6b4e9b;}.xls-1,.xls-2{stroke-width:0px;}.xls-2{fill:#fff;}</style></defs><g id=\"Lager_1-2\"><path class=\"xls-1\" d=\"m17.71,150.13l-6.62-12.05c-.76-1.38-.9-2.62-.41-3.72.49-1.1,1.46-1.66,2.93-1.66.65,0,1.21.16,1.69.49.48.32.9.87,1.27,1.63l5.85,11.01,5.85-11.01c.36-.76.78-1.31,1.26-1.63.47-.32,1.04-.49,1.71-.49,1.44,0,2.42.55,2.91,1.66.5,1.1.36,2.35-.4,3.72l-6.67,12.05,7.47,13.57c.43.78.61,1.57.55,2.37-.07.8-.36,1.46-.87,1.99-.51.53-1.26.8-2.24.8-.68,0-1.28-.17-1.79-.51-.51-.34-1-.96-1.47-1.86l-6.38-11.93-6.38,11.93c-.45.9-.93,1.52-1.43,1.86-.51.34-1.09.51-1.76.51-.96,0-1.7-.27-2.22-.8-.51-.53-.8-1.2-.85-1.99s.13-1.58.55-2.37l7.45-13.57Z\"/><path class=\"xls-1\" d=\"m38.98,136.21c0-2.34,1.04-3.51,3.11-3.51s3.11,1.17,3.11,3.51v26.45h9.24c2.24,0,3.36,1,3.36,2.99s-1.12,2.99-3.36,2.99h-12.28c-1.03,0-1.82-.29-2.37-.87-.55-.58-.82-1.52-.82-2.81v-28.74Z\"/><path class=\"xls-1\" d=\"m78.37,166.19c-2.06,1.93-5.07,2.89-9.04,2.89-1.21,0-2.38-.09-3.5-.27-1.12-.18-2.1-.42-2.93-.72-1.81-.68-2.71-1.72-2.71-3.11,0-.78.23-1.46.69-2.03.46-.57,1.13-.86,2.03-.86.75,0,1.65.2,2.71.59,1.06.39,2.38.58,3.96.58,3.75,0,5.63-1.52,5.63-4.56,0-1.25-.29-2.22-.88-2.93-.59-.71-1.67-1.42-3.25-2.15l-3.06-1.44c-2.31-1.13-4.12-2.54-5.44-4.25-1.32-1.7-1.98-3.71-1.98-6.01,0-3,1.05-5.33,3.14-6.97s4.99-2.47,8.69-2.47c1.21,0,2.26.07,3.14.22.88.15,1.68.36,2.42.62,1.83.65,2.74,1.69,2.74,3.11,0,.78-.22,1.46-.66,2.03-.44.57-1.1.86-1.98.86-.78,0-1.61-.18-2.48-.55-.87-.36-2.05-.55-3.55-.55-1.61,0-2.88.3-3.81.91-.93.61-1.39,1.55-1.39,2.83,0,.96.3,1.83.91,2.61.61.78,1.66,1.54,3.15,2.27l3.19,1.52c2.49,1.23,4.34,2.63,5.55,4.2,1.21,1.57,1.82,3.56,1.82,5.96,0,3.19-1.03,5.74-3.09,7.67Z\"/><path class=\"xls-1\" d=\"m60.76,37.98c-4.19,0-7.58-3.41-7.58-7.6V0H15.19C6.81,0,0,6.81,0,15.19v91.16c0,8.39,6.81,15.19,15.19,15.19h11.4v-.13c.57.08,1.15.13,1.74.13h50.1c7.03,0,12.74-5.7,12.74-12.74v-35.78c0-.29-.02-.57-.04-.86h.04v-34.19h-30.4Z\"/><polygon class=\"xls-1\" points=\"60.77 0 60.77 30.39 91.16 30.39 60.77 0\"/><path class=\"xls-2\" d=\"m39.41,77.63l-8.71-15.84c-1-1.81-1.18-3.44-.54-4.89.64-1.45,1.93-2.18,3.85-2.18.85,0,1.59.21,2.23.64.63.42,1.19,1.14,1.67,2.14l7.69,14.47,7.69-14.47c.48-1,1.03-1.72,1.65-2.14.62-.43,1.37-.64,2.24-.64,1.9,0,3.17.73,3.83,2.18.65,1.45.48,3.08-.52,4.89l-8.77,15.84,9.82,17.84c.57,1.03.81,2.06.72,3.11-.09,1.05-.47,1.92-1.15,2.62-.68.7-1.66,1.05-2.95,1.05-.9,0-1.68-.22-2.36-.67-.68-.45-1.32-1.26-1.93-2.44l-8.38-15.68-8.38,15.68c-.59,1.18-1.22,1.99-1.88,2.44-.67.45-1.43.67-2.31.67-1.27,0-2.24-.35-2.91-1.05-.68-.7-1.05-1.57-1.11-2.62s.17-2.08.72-3.11l9.79-17.84Z\"/></g></svg>";

        private const string CsvIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 91.16 169.08\"><defs><style>.csv-1{fill:#3baea4;}.csv-1,.csv-2{stroke-width:0px;}.csv-2{fill:#fff;}</style></defs><g id=\"Lager_1-2\"><path class=\"csv-1\" d=\"m7.12,152.75v-3.96c0-5.51,1.16-9.61,3.49-12.29,2.32-2.68,5.54-4.02,9.64-4.02,3.52,0,6.21.93,8.07,2.78,1.86,1.85,2.85,4.22,2.96,7.11.1,2.62-.9,3.93-2.99,3.93-.86,0-1.52-.26-1.98-.78-.46-.52-.78-1.27-.96-2.23-.22-1.54-.74-2.72-1.57-3.52-.83-.81-2.04-1.21-3.64-1.21-2.16,0-3.81.81-4.97,2.43-1.15,1.62-1.73,4.33-1.73,8.13v3.34c0,3.8.58,6.51,1.74,8.13,1.16,1.62,2.85,2.43,5.08,2.43,1.78,0,3.05-.4,3.82-1.2.77-.8,1.26-1.93,1.46-3.39.18-.93.51-1.63.98-2.1s1.14-.71,2-.71c.95,0,1.68.32,2.19.95.51.63.74,1.61.67,2.94-.07,1.79-.51,3.42-1.34,4.87-.83,1.45-2.05,2.6-3.66,3.45-1.61.85-3.62,1.27-6.03,1.27-4.15,0-7.4-1.34-9.74-4.03s-3.51-6.79-3.51-12.3Z\"/><path class=\"csv-1\" d=\"m52.83,166.19c-2.06,1.93-5.07,2.89-9.04,2.89-1.21,0-2.38-.09-3.5-.27-1.12-.18-2.1-.42-2.93-.72-1.81-.68-2.71-1.72-2.71-3.11,0-.78.23-1.46.69-2.03.46-.57,1.13-.86,2.03-.86.75,0,1.65.2,2.71.59,1.06.39,2.38.58,3.96.58,3.75,0,5.63-1.52,5.63-4.56,0-1.25-.29-2.22-.88-2.93-.59-.71-1.67-1.42-3.25-2.15l-3.06-1.44c-2.31-1.13-4.12-2.54-5.44-4.25-1.32-1.7-1.98-3.71-1.98-6.01,0-3,1.05-5.33,3.14-6.97s4.99-2.47,8.69-2.47c1.21,0,2.26.07,3.14.22.88.15,1.68.36,2.42.62,1.83.65,2.74,1.69,2.74,3.11,0,.78-.22,1.46-.66,2.03-.44.57-1.1.86-1.98.86-.78,0-1.61-.18-2.48-.55-.87-.36-2.05-.55-3.55-.55-1.61,0-2.88.3-3.81.91-.93.61-1.39,1.55-1.39,2.83,0,.96.3,1.83.91,2.61.61.78,1.66,1.54,3.15,2.27l3.19,1.52c2.49,1.23,4.34,2.63,5.55,4.2,1.21,1.57,1.82,3.56,1.82,5.96,0,3.19-1.03,5.74-3.09,7.67Z\"/><path class=\"csv-1\" d=\"m58.32,137.38c-.4-1.48-.31-2.63.26-3.45.57-.82,1.49-1.23,2.75-1.23.93,0,1.63.27,2.12.8.48.53.84,1.34,1.07,2.42l6.62,26.17,6.6-26.17c.23-1.08.58-1.88,1.05-2.42.46-.53,1.15-.8,2.07-.8,1.25,0,2.15.41,2.7,1.23.56.82.63,1.97.24,3.45l-7.77,27.22c-.45,1.56-1.08,2.66-1.89,3.3-.81.64-1.83.96-3.06.96s-2.3-.32-3.1-.96c-.81-.64-1.43-1.74-1.88-3.3l-7.77-27.22Z\"/><path class=\"csv-1\" d=\"m60.76,37.98c-4.19,0-7.58-3.41-7.58-7.6V0H15.19C6.81,0,0,6.81,0,15.19v91.16c0,8.39,6.81,15.19,15.19,15.19h11.4v-.13c.57.08,1.15.13,1.74.13h50.1c7.03,0,12.74-5.7,12.74-12.74v-35.78c0-.29-.02-.57-.04-.86h.04v-34.19h-30.4Z\"/><polygon class=\"csv-1\" points=\"60.77 0 60.77 30.39 91.16 30.39 60.77 0\"/><path class=\"csv-2\" d=\"m39.41,77.63l-8.71-15.84c-1-1.81-1.18-3.44-.54-4.89.64-1.45,1.93-2.18,3.85-2.18.85,0,1.59.21,2.23.64.63.42,1.19,1.14,1.67,2.14l7.69,14.47,7.69-14.47c.48-1,1.03-1.72,1.65-2.14.62-.43,1.37-.64,2.24-.64,1.9,0,3.17.73,3.83,2.18.65,1.45.48,3.08-.52,4.89l-8.77,15.84,9.82,17.84c.57,1.03.81,2.06.72,3.11-.09,1.05-.47,1.92-1.15,2.62-.68.7-1.66,1.05-2.95,1.05-.9,0-1.68-.22-2.36-.67-.68-.45-1.32-1.26-1.93-2.44l-8.38-15.68-8.38,15.68c-.59,1.18-1.22,1.99-1.88,2.44-.67.45-1.43.67-2.31.67-1.27,0-2.24-.35-2.91-1.05-.68-.7-1.05-1.57-1.11-2.62s.17-2.08.72-3.11l9.79-17.84Z\"/></g></svg>";

        private const string WordIcon = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><svg id=\"Lager_2\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 91.16 169.08\"><defs><style>.doc-1{fill:#fff;}.doc-1,.doc-2{stroke-width:0px;}.doc-2{fill:#c33089;}</style></defs><g id=\"Lager_1-2\"><path class=\"doc-2\" d=\"m3.76,136.56c0-1.28.27-2.2.82-2.78.55-.57,1.34-.86,2.37-.86h5.75c5.16,0,9.1,1.42,11.82,4.26,2.71,2.84,4.07,7.06,4.07,12.68v1.79c0,5.59-1.36,9.82-4.07,12.69-2.71,2.86-6.65,4.3-11.82,4.3h-5.78c-1.01,0-1.79-.29-2.34-.87-.55-.58-.82-1.5-.82-2.76v-28.44Zm18.5,14.84v-1.27c0-3.98-.79-6.86-2.37-8.64-1.58-1.78-4.05-2.66-7.42-2.66h-2.52v23.91h2.52c3.37,0,5.84-.9,7.42-2.69,1.58-1.79,2.37-4.67,2.37-8.64Z\"/><path class=\"doc-2\" d=\"m59.08,148.79v3.98c0,5.5-1.18,9.59-3.55,12.28-2.37,2.69-5.61,4.03-9.72,4.03s-7.36-1.34-9.72-4.03c-2.37-2.69-3.55-6.78-3.55-12.28v-3.98c0-5.49,1.18-9.59,3.55-12.28,2.37-2.69,5.61-4.03,9.72-4.03s7.36,1.34,9.72,4.02c2.37,2.68,3.55,6.78,3.55,12.29Zm-20.22.32v3.34c0,3.8.59,6.51,1.77,8.13,1.18,1.62,2.9,2.43,5.18,2.43s4-.81,5.17-2.43c1.17-1.62,1.76-4.33,1.76-8.13v-3.34c0-3.8-.58-6.51-1.76-8.13-1.17-1.62-2.89-2.43-5.17-2.43s-4,.81-5.18,2.43c-1.18,1.62-1.77,4.33-1.77,8.13Z\"/><path class=\"doc-2\" d=\"m63.11,152.75v-3.96c0-5.51,1.16-9.61,3.49-12.29,2.32-2.68,5.54-4.02,9.64-4.02,3.52,0,6.21.93,8.07,2.78,1.86,1.85,2.85,4.22,2.96,7.11.1,2.62-.9,3.93-2.99,3.93-.86,0-1.52-.26-1.98-.78-.46-.52-.78-1.27-.96-2.23-.22-1.54-.74-2.72-1.57-3.52-.83-.81-2.04-1.21-3.64-1.21-2.16,0-3.81.81-4.97,2.43-1.15,1.62-1.73,4.33-1.73,8.13v3.34c0,3.8.58,6.51,1.74,8.13,1.16,1.62,2.85,2.43,5.08,2.43,1.78,0,3.05-.4,3.82-1.2.77-.8,1.26-1.93,1.46-3.39.18-.93.51-1.63.98-2.1s1.14-.71,2-.71c.95,0,1.68.32,2.19.95.51.63.74,1.61.67,2.94-.07,1.79-.51,3.42-1.34,4.87-.83,1.45-2.05,2.6-3.66,3.45-1.61.85-3.62,1.27-6.03,1.27-4.15,0-7.4-1.34-9.74-4.03s-3.51-6.79-3.51-12.3Z\"/><path class=\"doc-2\" d=\"m60.76,37.98c-4.19,0-7.58-3.41-7.58-7.6V0H15.19C6.81,0,0,6.81,0,15.19v91.16c0,8.39,6.81,15.19,15.19,15.19h11.4v-.13c.57.08,1.15.13,1.74.13h50.1c7.03,0,12.74-5.7,12.74-12.74v-35.78c0-.29-.02-.57-.04-.86h.04v-34.19h-30.4Z\"/><polygon class=\"doc-2\" points=\"60.77 0 60.77 30.39 91.16 30.39 60.77 0\"/><rect class=\"doc-1\" x=\"22.38\" y=\"90.28\" width=\"46.41\" height=\"7.52\" rx=\"3.76\" ry=\"3.76\"/><rect class=\"doc-1\" x=\"22.38\" y=\"74.7\" width=\"46.41\" height=\"7.52\" rx=\"3.76\" ry=\"3.76\"/><rect class=\"doc-1\" x=\"22.38\" y=\"59.11\" width=\"46.41\" height=\"7.52\" rx=\"3.76\" ry=\"3.76\"/></g></svg>";

        /// <summary>
        /// TrashIcon and DownloadIcon are used only as the Icon values of the two MudIconButton
        /// controls in the action strip.
        /// </summary>
        private const string TrashIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20.305 22.339\"><g id=\"Icon_feather-trash-2\" data-name=\"Icon feather-trash-2\" transform=\"translate(-3.5 -2)\"><path id=\"Path_164\" data-name=\"Path 164\" d=\"M4.5,9H22.8\" transform=\"translate(0 -1.932)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_165\" data-name=\"Path 165\" d=\"M21.737,7.068V21.3A2.034,2.034,0,0,1,19.7,23.339H9.534A2.034,2.034,0,0,1,7.5,21.3V7.068m3.051,0V5.034A2.034,2.034,0,0,1,12.585,3h4.068a2.034,2.034,0,0,1,2.034,2.034V7.068\" transform=\"translate(-0.966)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_166\" data-name=\"Path 166\" d=\"M15,16.5v6.1\" transform=\"translate(-3.382 -4.348)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_167\" data-name=\"Path 167\" d=\"M21,16.5v6.1\" transform=\"translate(-5.314 -4.348)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/></g></svg>";

        private const string DownloadIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 18 18\"><g id=\"Icon_feather-download\" data-name=\"Icon feather-download\" transform=\"translate(-3.5 -3.5)\"><path id=\"Path_168\" data-name=\"Path 168\" d=\"M20.5,22.5v3.556a1.778,1.778,0,0,1-1.778,1.778H6.278A1.778,1.778,0,0,1,4.5,26.056V22.5\" transform=\"translate(0 -7.333)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_169\" data-name=\"Path 169\" d=\"M10.5,15l4.444,4.444L19.389,15\" transform=\"translate(-2.444 -4.278)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/><path id=\"Path_170\" data-name=\"Path 170\" d=\"M18,15.167V4.5\" transform=\"translate(-5.5)\" fill=\"none\" stroke=\"#42526e\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\"/></g></svg>";

        /// <summary>
        /// The card reads FileName, Created, MimeType, EncodedUrl and Id from this. When it is null
        /// and Uploading is false, the card renders as an empty clickable div.
        /// </summary>
        [Parameter] public AttachmentsDto? Attachment { get; set; }

        /// <summary>
        /// Receives the attachment's id, only after the user confirms the dialog in Delete; a null
        /// Attachment sends 0.
        /// </summary>
        [Parameter] public EventCallback<int> HandleDelete { get; set; }

        /// <summary>
        /// Receives the attachment's id straight from the download button, with no confirmation; a
        /// null Attachment sends 0.
        /// </summary>
        [Parameter] public EventCallback<int> HandleDownload { get; set; }

        [Parameter] public EventCallback OnClick { get; set; }

        /// <summary>
        /// Takes precedence over everything else: while true, only the upload spinner shows, even
        /// if Attachment is set or Deleting is true.
        /// </summary>
        [Parameter] public bool Uploading { get; set; }

        /// <summary>
        /// Set by the parent and also set to true inside Delete. The parent's value replaces it
        /// whenever the parent supplies parameters again.
        /// </summary>
        [Parameter] public bool Deleting { get; set; }

        [Inject] private IBackendService Backend { get; set; } = null!;

        /// <summary>
        /// Supplies the confirmation dialog that Delete awaits before it notifies the parent.
        /// </summary>
        [Inject] private IDialogService Dialog { get; set; } = null!;

        /// <summary>
        /// States are chosen in this order: Uploading, then a null Attachment (empty card), then
        /// Deleting, then the presentation. For example, Uploading false, an attachment set and
        /// Deleting true gives the delete spinner with its blur overlay and no preview or buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, so the diff can match frames between renders.
            // Each branch uses its own range: 3–4 for uploading, 5–8 for deleting, 9 for the
            // presentation region.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "img-card");
            // Clicks on the card outside its action strip raise OnClick, including while a spinner
            // is showing.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));

            if (Uploading)
            {
                builder.OpenComponent<UploadingSpinner>(3);
                builder.AddAttribute(4, "Absolute", true);
                builder.CloseComponent();
            }
            else if (Attachment != null)
            {
                if (Deleting)
                {
                    // Unlike the upload spinner, this one gets the Deleting flag and
                    // DeletingStyles, so it covers the card rather than replacing its layout.
                    builder.OpenComponent<UploadingSpinner>(5);
                    builder.AddAttribute(6, "Deleting", true);
                    builder.AddAttribute(7, "ExtraStyles", DeletingStyles);
                    builder.AddAttribute(8, "Absolute", true);
                    builder.CloseComponent();
                }
                else
                {
                    // The presentation occupies a single region at sequence 9; its inner numbers
                    // restart at 0.
                    RenderPresentation(builder, 9);
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Builds a presentation div with two children. The first is imageContent, holding the
        /// preview, a blanket layer and an imageInfo block with name and time. The second is
        /// action-container, holding the delete and download buttons. Callers must pass a sequence
        /// number that is unique in their own tree.
        /// </summary>
        private void RenderPresentation(RenderTreeBuilder builder, int sequence)
        {
            // The region scopes sequences 0–21 below to this helper, so they cannot collide with
            // the 0–9 used in BuildRenderTree.
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "presentation");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "imageContent");

            // The preview may render nothing at all, for an octet-stream file whose suffix
            // GetFileIcon does not know; the blanket and info still render.
            RenderPreview(builder, 4);

            // AddMarkupContent inserts this HTML as-is, as a static element with no attributes
            // from the data.
            builder.AddMarkupContent(5, "<div class=\"blanket\"></div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "imageInfo");

            builder.OpenComponent<MudText>(8);
            builder.AddAttribute(9, "clas", true);
            builder.AddAttribute(10, "Typo", Typo.caption);
            // The fragment reads Attachment when it runs, not when it is created, so it always
            // shows the current file name; a null name renders no text.
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, Attachment?.FileName)));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(12);
            builder.AddAttribute(13, "Typo", Typo.caption);
            // The format gives a four-digit year, month and day, then hours on a 24-hour clock and
            // minutes. A null Created yields null content, leaving the caption empty.
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, Attachment?.Created?.ToString("yyyy-MM-dd HH:mm"))));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Sequences 15–21 belong to the action strip. Its handlers run from inner
            // MudIconButton components, while the stop-propagation attribute on this div keeps the
            // click from reaching the card.
            builder.OpenElement(15, "div");
            // A click in the action strip stops here, so it does not reach the card's OnClick.
            builder.AddEventStopPropagationAttribute(16, "onclick", true);
            builder.AddAttribute(17, "class", "action-container");
            builder.OpenElement(18, "span");
            builder.OpenElement(19, "div");
            // Delete renders before Download. Each button gets its own region sequence, 20 and 21,
            // because both reuse 0–4 inside RenderActionButton.
            RenderActionButton(builder, 20, Delete, TrashIcon);
            RenderActionButton(builder, 21, Download, DownloadIcon);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the presentation div opened at sequence 0.
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Picks the preview with its own sequences 0–3, one per outcome. For example, MimeType
        /// "application/octet-stream" with FileName "Report.XLSX" fails ".gif", skips the zip, rar
        /// and video checks, fails ".xls", matches ".xlsx" ignoring case, and gets ExcelIcon. With
        /// "notes.txt" no icon is found and nothing is rendered.
        /// </summary>
        private void RenderPreview(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // MIME types are compared as exact, case-sensitive strings. A null MimeType or null
            // Attachment matches no case and falls to default, which renders an img.
            switch (Attachment?.MimeType)
            {
                case "application/pdf":
                    RenderFileIcon(builder, 0, PdfIcon);
                    break;
                case "application/octet-stream":
                    // A .gif sent as a generic binary type is still shown through an img from
                    // EncodedUrl, not as an icon.
                    if (FileNameEndsWith(".gif"))
                    {
                        RenderImage(builder, 1);
                    }
                    else
                    {
                        var icon = GetFileIcon();
                        if (icon != null)
                        {
                            RenderFileIcon(builder, 2, icon);
                        }
                    }
                    break;
                default:
                    // Every MIME type other than the two listed is treated as displayable through
                    // an img, whatever the file name.
                    RenderImage(builder, 3);
                    break;
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Checks suffixes in a fixed order and returns the first match, or null when none match.
        /// The zip and rar checks have no leading dot, so any name ending in those three letters
        /// matches, for example "archive.zip" and "backupzip" alike.
        /// </summary>
        private string? GetFileIcon()
        {
            if (FileNameEndsWith("zip") || FileNameEndsWith("rar"))
            {
                return ZipIcon;
            }

            if (FileNameEndsWith(".mp4") || FileNameEndsWith(".mov"))
            {
                return VideoIcon;
            }

            if (FileNameEndsWith(".xls") || FileNameEndsWith(".xlsx"))
            {
                return ExcelIcon;
            }

            if (FileNameEndsWith(".csv"))
            {
                return CsvIcon;
            }

            if (FileNameEndsWith(".doc") || FileNameEndsWith(".docx"))
            {
                return WordIcon;
            }

            return null;
        }

        private bool FileNameEndsWith(string suffix)
        {
            // A null attachment or file name counts as no match. Case is ignored, so "PHOTO.GIF"
            // ends with ".gif".
            return Attachment?.FileName?.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// Emits a bare img whose src is the attachment's EncodedUrl; no size or class is set here.
        /// </summary>
        private void RenderImage(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", Attachment?.EncodedUrl);
            builder.AddAttribute(2, "alt", ImageAlt);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Static because it reads only its arguments. Wraps the MudIcon in an icon-wrapper div and
        /// always renders it at Size.Large.
        /// </summary>
        private static void RenderFileIcon(RenderTreeBuilder builder, int sequence, string icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "icon-wrapper");
            builder.OpenComponent<MudIcon>(2);
            builder.AddAttribute(3, "Icon", icon);
            builder.AddAttribute(4, "Size", Size.Large);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps the plain Action in an EventCallback with this component as receiver, so the
        /// component re-renders after the handler returns. Because Download and Delete are async
        /// void, the callback sees each one return at its first await, not when it finishes.
        /// </summary>
        private void RenderActionButton(RenderTreeBuilder builder, int sequence, Action onClick, string icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "Size", Size.Small);
            builder.AddAttribute(3, "Class", "rounded-circle");
            builder.AddAttribute(4, "Icon", icon);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Forwards the id to the parent without touching any state here; the parent does the
        /// actual download.
        /// </summary>
        private async void Download()
        {
            await HandleDownload.InvokeAsync(Attachment?.Id ?? 0);
        }

        /// <summary>
        /// Runs in this order: show a warning dialog, stop on cancel, then on confirmation set
        /// Deleting, re-render, and only then notify the parent. Because the re-render happens
        /// first, the delete spinner is on screen while the parent's HandleDelete runs.
        /// </summary>
        private async void Delete()
        {
            var modal = await Dialog.ConfirmAsync(new AlertDialogModel
            {
                Type = DialogTypes.Warning,
                Title = "DIALOG.REMOVE_ATTACHMENT_TITLE",
                Body = "DIALOG.REMOVE_ATTACHMENT_BODY",
                Confirm = "GENERAL.REMOVE"
            });

            // A canceled dialog ends here. A dialog that closes with any Data other than the
            // boolean true also does nothing, because the check below fails.
            if (modal.Canceled) return;
            if (modal.Data is true)
            {
                Deleting = true;
                // Goes through InvokeAsync so that StateHasChanged runs on the renderer's
                // dispatcher, as the code after an await may be running elsewhere. The await makes
                // the spinner render before HandleDelete starts.
                await InvokeAsync(StateHasChanged);
                // A null Attachment sends id 0. The component never resets Deleting itself; only
                // new parameters from the parent change it back.
                await HandleDelete.InvokeAsync(Attachment?.Id ?? 0);
            }
        }
    }
}
