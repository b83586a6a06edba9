namespace CustomerPortal.Client.Service.TranslationProvider;

/// <summary>
/// Looks up interface texts by their dotted key; a missing key gives the key itself.
/// </summary>
public interface ITranslationService
{
    string this[string name] { get; }
    string this[string name, params object[] arguments] { get; }
    event EventHandler LanguageChanged;
}
