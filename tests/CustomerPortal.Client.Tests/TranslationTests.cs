/*
 * Checks that TranslationService loads Swedish texts through LanguageLoader and the fake HTTP
 * layer, and that it reloads when the language changes. Each language is served as two files: one
 * naming its locale key and one holding the nested TranslationJson that keys like PHRASES.WELCOME
 * point into.
 */
using Blazored.LocalStorage;
using Bunit;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Service.TranslationProvider;
using CustomerPortal.Client.Tests.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace CustomerPortal.Client.Tests;

public class TranslationTests
{
    private static readonly string Swedish = "{\"Language\":\"sv-SE\",\"TranslationJson\":{\"PHRASES\":{\"WELCOME\":\"Välkommen\",\"HELLO\":\"Hej {0}, du har {1:N1} timmar\"}}}";
    private static readonly string English = "{\"Language\":\"en-GB\",\"TranslationJson\":{\"PHRASES\":{\"WELCOME\":\"Welcome\"}}}";

    /// <summary>
    /// These are the four routes the loader fetches, in pairs per language.
    /// </summary>
    public static FakeHttp Languages(FakeHttp http) => http
        .On("GET Language/sv/language.json", "{\n  \"langkey\": \"sv-SE\"\n}")
        .On("GET Language/sv/language2.json", Swedish)
        .On("GET Language/en/language.json", "{\n  \"langkey\": \"en-GB\"\n}")
        .On("GET Language/en/language2.json", English);

    [Fact]
    public async Task Texts_come_from_the_nested_language_file_and_another_language_loads_on_request()
    {
        using var ctx = new BunitContext();
        // Loose mode answers any JS call, including Blazored localStorage, without explicit setup.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddBlazoredLocalStorage();
        ctx.Services.AddSingleton(new HttpClient(Languages(new FakeHttp())) { BaseAddress = new Uri("http://localhost/") });
        ctx.Services.AddScoped<ILanguageLoader, LanguageLoader>();
        ctx.Services.AddScoped<TranslationService>();
        var service = ctx.Services.GetRequiredService<TranslationService>();
        // Translations load asynchronously after the service is created, so the test waits for a
        // known text.
        await Wait.Until(() => service["PHRASES.WELCOME"] == "Välkommen");
        // A missing key returns the key itself.
        Assert.Equal("NO.SUCH_KEY", service["NO.SUCH_KEY"]);
        // Arguments fill the placeholders, and {1:N1} formats 1.5 with one decimal. The expected
        // decimal comma shows the Swedish culture is applied.
        Assert.Equal("Hej Anna, du har 1,5 timmar", service["PHRASES.HELLO", "Anna", 1.5]);
        Assert.Equal("sv-SE", service.SelectedLanguage.Name);

        // ChangeLanguage starts a reload, so the test waits again before checking the selected
        // language.
        service.ChangeLanguage("en");
        await Wait.Until(() => service["PHRASES.WELCOME"] == "Welcome");
        Assert.Equal("en-GB", service.SelectedLanguage.Name);
    }
}
