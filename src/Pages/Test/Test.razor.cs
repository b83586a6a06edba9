/*
 * Page at /Test that inherits ComponentWithTranslations, has the MudBlazor dialog service injected
 * and holds no logic of its own.
 */
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;

namespace CustomerPortal.Client.Pages.Test;

[Route("/Test")]
public partial class Test : ComponentWithTranslations
{
    [Inject] private IDialogService Dialog { get; set; }

}
