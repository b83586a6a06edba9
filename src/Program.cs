using Blazored.LocalStorage;
using CustomerPortal.Client;
using CustomerPortal.Client.Authorization;
using CustomerPortal.Client.Service;
using CustomerPortal.Client.Service.Backend;
using CustomerPortal.Client.Service.TranslationProvider;
using Fluxor;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;
using MudBlazor.Services;
using Toolbelt.Blazor.HttpClientInterceptor;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddMudServices();
builder.Services.AddFluxor(options => options.ScanAssemblies(typeof(Program).Assembly));
builder.Services.AddBlazoredLocalStorage();
// One client on the host's address; the interceptor lets HttpInterceptorService renew tokens.
builder.Services.AddScoped(_ => new InterceptingHandler(new HttpClientHandler()));
builder.Services.AddScoped(sp => new HttpClient(sp.GetRequiredService<InterceptingHandler>()) { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddScoped<AuthenticationStateProvider, ApiAuthenticationStateProvider>();
builder.Services.AddScoped<IBackendService, BackendService>();
builder.Services.AddScoped<ILanguageLoader, LanguageLoader>();
builder.Services.AddScoped<TranslationService>();
builder.Services.AddScoped<ITranslationProvider>(sp => sp.GetRequiredService<TranslationService>());
builder.Services.AddScoped<ITranslationService>(sp => sp.GetRequiredService<TranslationService>());
builder.Services.AddScoped<RefreshTokenService>();
builder.Services.AddScoped<HttpInterceptorService>();
builder.Services.AddScoped(sp => (IJSInProcessRuntime)sp.GetRequiredService<IJSRuntime>());
builder.Services.AddAuthorizationCore();

await builder.Build().RunAsync();
