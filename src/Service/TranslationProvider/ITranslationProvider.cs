using System.Globalization;

namespace CustomerPortal.Client.Service.TranslationProvider;

/// <summary>
/// Which language is loaded, which others can be, and the switch between them.
/// </summary>
public interface ITranslationProvider
{
    CultureInfo SelectedLanguage { get; }
    IReadOnlyCollection<CultureInfo> AvailableLanguages { get; }
    int TranslationVersion { get; }
    event EventHandler LanguageChanged;
    void ChangeLanguage(string languageCultureName, bool skipCache = false);
}
