/*
 * Holds the texts, dialog type and arguments that ConfirmAsync passes to AlertDialog as its
 * DialogModel parameter.
 */
using CustomerPortal.Application.Shared.Enum;
namespace CustomerPortal.Client.Models;

public class AlertDialogModel
{
    public string? Title { get; set; }
    public string? Body { get; set; }
    public string? Confirm { get; set; }
    public string? Cancel { get; set; }
    public DialogTypes Type { get; set; }
    public string[]? Arguments { get; set; }
}
