/*
 * Starts the Blazor WebAssembly client: it mounts App and HeadOutlet, then registers all services
 * through AddPortalClient, using the host's own address as the server base. The message handler is
 * a parameter, so the same registrations can be built around any handler.
 */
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
builder.Services.AddPortalClient(new Uri(builder.HostEnvironment.BaseAddress), new HttpClientHandler());

await builder.Build().RunAsync();

namespace CustomerPortal.Client
{
    public static class PortalClientServices
    {
        /// <summary>
        /// The client's services: one HttpClient on the server's address, whose requests pass the
        /// interceptor that HttpInterceptorService uses to renew tokens, then the given handler.
        /// </summary>
        public static IServiceCollection AddPortalClient(this IServiceCollection services, Uri baseAddress, HttpMessageHandler handler)
        {
            services.AddMudServices();
            services.AddFluxor(options => options.ScanAssemblies(typeof(PortalClientServices).Assembly));
            services.AddBlazoredLocalStorage();
            // The interceptor wraps the given handler, so each request passes through the
            // interceptor first and then reaches the inner handler.
            services.AddScoped(_ => new InterceptingHandler(handler));
            // Scoped registration gives every consumer in the app one shared HttpClient, so the
            // bearer header set by ApiAuthenticationStateProvider applies to all requests.
            services.AddScoped(sp => new HttpClient(sp.GetRequiredService<InterceptingHandler>()) { BaseAddress = baseAddress });
            services.AddScoped<AuthenticationStateProvider, ApiAuthenticationStateProvider>();
            services.AddScoped<IBackendService, BackendService>();
            services.AddScoped<ILanguageLoader, LanguageLoader>();
            services.AddScoped<TranslationService>();
            // Both interfaces resolve to the same scoped TranslationService instance, so texts
            // loaded through one are visible through the other.
            services.AddScoped<ITranslationProvider>(sp => sp.GetRequiredService<TranslationService>());
            services.AddScoped<ITranslationService>(sp => sp.GetRequiredService<TranslationService>());
            services.AddScoped<RefreshTokenService>();
            services.AddScoped<HttpInterceptorService>();
            // Exposes the runtime for synchronous JS calls; the cast works because the WebAssembly
            // IJSRuntime implements IJSInProcessRuntime.
            services.AddScoped(sp => (IJSInProcessRuntime)sp.GetRequiredService<IJSRuntime>());
            // Adds the authorization services that AuthorizeView and [Authorize] need on the
            // client.
            services.AddAuthorizationCore();
            return services;
        }
    }
}
