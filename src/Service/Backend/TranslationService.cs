/*
 * Serves translated strings by key, falling back to the key itself, and tracks the selected
 * culture and the cultures on offer. The language loader does the loading and calls back into
 * LoadLanguage with the resources. The constructor starts the first load, and ChangeLanguage
 * starts each later one.
 */
using CustomerPortal.Application.Shared.Dto.Translation;
using CustomerPortal.Application.Shared.Language;
using CustomerPortal.Client.Service.TranslationProvider;

namespace CustomerPortal.Client.Service.Backend
{
    public class TranslationService : ITranslationProvider, ITranslationService
    {
        private readonly ILanguageLoader _languageLoader;
        private IReadOnlyDictionary<string, string> _translations;
        public System.Globalization.CultureInfo SelectedLanguage { get; private set; } =
            System.Globalization.CultureInfo.InvariantCulture;

        public TranslationService(ILanguageLoader languageLoader)
        {
            _languageLoader = languageLoader;

            // Until the loader calls LoadLanguage, _translations stays null and every lookup
            // returns its key unchanged.
            _languageLoader.StartLoadLanguage(null, LoadLanguage, false);
        }

        public string this[string name]
        {
            get { return GetString(name); }
        }

        public string this[string name, params object[] arguments]
        {
            get { return GetString(name, arguments); }
        }

        public IReadOnlyCollection<System.Globalization.CultureInfo> AvailableLanguages { get; private set; }
        public int TranslationVersion { get; private set; }

        public event EventHandler LanguageChanged;

        public void ChangeLanguage(string languageCultureName, bool skipCache = false)
        {
            if (string.IsNullOrEmpty(languageCultureName))
            {
                ChangeLanguage("sv-SE", true);
                return;
            }

            // The comparison with false also catches a null AvailableLanguages, so an unknown
            // culture or a list not yet loaded falls back to sv-SE; the fallback passes skipCache
            // true, which skips this check and ends the recursion.
            if (AvailableLanguages?.All(ci => ci.Name != languageCultureName) != false
                && !skipCache)
            {
                ChangeLanguage("sv-SE", true);
                return;
            }

            _languageLoader.StartLoadLanguage(languageCultureName, LoadLanguage, skipCache);
        }

        private void LoadLanguage(LanguageResources resources)
        {
            _translations = new LanguageHelper().ParseLanguageToDictionary(resources.TranslationsJson);
            SelectedLanguage = new System.Globalization.CultureInfo(resources.Language);
            AvailableLanguages = resources.AvailableLanguages.Select(n => new System.Globalization.CultureInfo(n)).ToList();

            // Handlers run before TranslationVersion is updated, so they still read the previous
            // version.
            LanguageChanged?.Invoke(this, EventArgs.Empty);
            TranslationVersion = resources.TranslationVersion;
        }

        private string GetString(string name, params object[] arguments)
        {
            if (_translations == null || !_translations.TryGetValue(name, out var translation))
                translation = name;

            // Without arguments, braces in the text are left as they are; with them, "Total {0}"
            // and 5 give "Total 5" under SelectedLanguage.
            if (arguments.Length != 0)
                translation = string.Format(SelectedLanguage, translation, arguments);

            return translation;
        }
    }
}
