namespace CustomerPortal.Client.Extensions;

/// <summary>
/// CSS classes and inline styles for the three parts of a card: its wrapper, header and body.
/// </summary>
public static class HtmlElementProperties
{
    public class CssClass
    {
        public string? Wrapper { get; set; }
        public string? Header { get; set; }
        public string? Body { get; set; }
    }

    public class Style
    {
        public string? Wrapper { get; set; }
        public string? Header { get; set; }
        public string? Body { get; set; }
    }
}
