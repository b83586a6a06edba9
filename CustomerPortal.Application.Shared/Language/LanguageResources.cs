namespace CustomerPortal.Application.Shared.Language;

/// <summary>
/// One loaded language: its culture name and its texts as nested JSON.
/// </summary>
public class LanguageResources
{
    public string Language { get; set; } = "sv-SE";
    public int TranslationVersion { get; set; }
    public string TranslationsJson { get; set; } = "{}";
    public string[] AvailableLanguages { get; set; } = Array.Empty<string>();
}
