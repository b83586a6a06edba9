/*
 * Loads UI translation resources over HTTP and passes them to a caller-supplied callback. The
 * stored culture, or sv-SE when none is stored, is cut to its language part, which names a
 * Language/{code}/ folder with two JSON files: one carrying the langkey, the other a
 * TranslationDto. The result is cached in local storage under its langkey, and a cached sv-SE
 * entry is returned if loading fails.
 */
using System;
using System.Linq;
using System.Net.Http;
using Blazored.LocalStorage;
using CustomerPortal.Application.Shared.Dto.Translation;
using CustomerPortal.Application.Shared.Language;
using CustomerPortal.Client.Service.TranslationProvider;
using Newtonsoft.Json;

namespace CustomerPortal.Client.Service.Backend;

public class LanguageLoader : ILanguageLoader
{
    public const string CultureKey = "AdaptCulture";
    private const string LanguageApiRequestUri = "language.json";
    private readonly HttpClient _httpClient;
    private readonly ILocalStorageService _localStorage;

    /// <summary>
    /// Set to true and never changed here, so the cached-resource early return below is never taken
    /// and every call refetches.
    /// </summary>
    private bool IgnoreLocalStorage = true;

    public LanguageLoader(HttpClient httpClient, ILocalStorageService localStorage)
    {
        _httpClient = httpClient;
        _localStorage = localStorage;
    }

    /// <summary>
    /// As async void, this cannot be awaited by the caller and its exceptions cannot be caught
    /// there; setLanguage runs only after a successful load.
    /// </summary>
    public async void StartLoadLanguage(string languageCultureName, Action<LanguageResources> setLanguage,
        bool skipCache = false)
    {
        LanguageResources language = await SelectAndLoadLanguage(languageCultureName, skipCache).ConfigureAwait(false);
        setLanguage.Invoke(language);
    }

    private async Task<LanguageResources> SelectAndLoadLanguage(string languageCultureName, bool skipCache)
    {
        try
        {
            string currentCulture = await _localStorage.GetItemAsync<string>(CultureKey).ConfigureAwait(false) ??
                                    "sv-SE";
            // Keeps only the text before the first dash, so a stored sv-SE yields sv; a value with
            // no dash is kept whole.
            currentCulture = (currentCulture.Split("-").FirstOrDefault() ?? "");
            //Default language if nothing else is mentioned
            string response = await _httpClient.GetStringAsync($"Language/{currentCulture}/{LanguageApiRequestUri}?q={Guid.NewGuid():N}")
                .ConfigureAwait(false);
            
            // The random q parameter makes each URL unique, so a cached copy of the file is not
            // reused.
            string translationResponse = await _httpClient.GetStringAsync($"Language/{currentCulture}/language2.json?q={Guid.NewGuid():N}")
                .ConfigureAwait(false);
            
            // Example: with languageCultureName en-GB, both files are refetched from
            // Language/en-GB/, and the stored culture becomes the langkey parsed from that
            // response.
            if (!string.IsNullOrEmpty(languageCultureName) || string.IsNullOrEmpty(currentCulture))
            {
                response = await _httpClient
                    .GetStringAsync($"Language/{languageCultureName ?? currentCulture}/{LanguageApiRequestUri}?q={Guid.NewGuid():N}")
                    .ConfigureAwait(false);
                
                translationResponse = await _httpClient
                    .GetStringAsync($"Language/{languageCultureName ?? currentCulture}/language2.json?q={Guid.NewGuid():N}")
                    .ConfigureAwait(false);
                
                string culture = GetBetween(response, "\"langkey\": \"", "\"");
                await _localStorage.SetItemAsync(CultureKey, culture).ConfigureAwait(false);
                currentCulture = culture; //get between "langkey": "sv-SE", -> sv-SE
            }
            
            //Check if we already have language loaded
            if (await _localStorage.ContainKeyAsync(currentCulture).ConfigureAwait(false) && !skipCache && !IgnoreLocalStorage)
                return await _localStorage.GetItemAsync<LanguageResources>(currentCulture).ConfigureAwait(false);

            var translation = JsonConvert.DeserializeObject<TranslationDto>(translationResponse);

            if (translation is null || translation.TranslationJson is null)
            {
                throw new Exception("Failed to deserialize");
            }
            string ourLang = GetBetween(response, "\"langkey\": \"", "\"");
            
            var newResource = new LanguageResources
            {
                Language = ourLang,
                TranslationVersion = 550,
                TranslationsJson = translation.TranslationJson.ToString(),
                AvailableLanguages = new[] { "en", "sv" }
            };


            // Stored under the full langkey, such as sv-SE, which is the same key the catch block
            // reads.
            await _localStorage.SetItemAsync(ourLang, newResource).ConfigureAwait(false);
            return newResource;
        }
        catch (Exception)
        {
            // Any failure, including a failed deserialization, falls back to a cached sv-SE
            // resource; without one, the original exception is rethrown.
            LanguageResources swedish = await _localStorage.GetItemAsync<LanguageResources>("sv-SE").ConfigureAwait(false);

            if (swedish != null)
            {
                Console.WriteLine("Failed to get any language. Defaulting to en-GB");
                return swedish;
            }

            throw;
        }
    }

    /// <summary>
    /// Returns the text between the first startString and the next endString. For example,
    /// "langkey": "sv-SE" yields sv-SE; if either marker is absent, the result is an empty string.
    /// </summary>
    private static string GetBetween(string content, string startString, string endString)
    {
        int Start = 0;
        int End = 0;
        if (content.Contains(startString) && content.Contains(endString))
        {
            Start = content.IndexOf(startString, 0) + startString.Length;
            End = content.IndexOf(endString, Start);
            return content.Substring(Start, End - Start);
        }

        return string.Empty;
    }
}
