/*
 * One password-rule result from RegisterExtension: rule code, failure flag and rule order.
 */
namespace CustomerPortal.Client.Models;

public class ErrorModel
{
    public string? Error { get; set; }
    public bool IsError { get; set; }
    public int Order { get; set; }
}
