using CustomerPortal.Application.Shared.Language;

namespace CustomerPortal.Client.Service.TranslationProvider;

/// <summary>
/// Loads a language in the background and hands it to setLanguage once it is there.
/// </summary>
public interface ILanguageLoader
{
    void StartLoadLanguage(string languageCultureName, Action<LanguageResources> setLanguage, bool skipCache = false);
}
