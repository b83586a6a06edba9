/*
 * A mutable holder for an element id, variant, value and edited flag.
 */
namespace CustomerPortal.Client.Models;

public class SaveState
{
    public string? ElementId { get; set; }
    public string? Variant { get; set; }
    public string? Value { get; set; }
    public bool IsEdited { get; set; }
}
