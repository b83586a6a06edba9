using System.Buffers.Text;
using System.Text;
using System.Text.Json.Nodes;
using Bunit;
using Bunit.Rendering;
using CustomerPortal.Application.Shared.Dto.Account;
using CustomerPortal.Client.Service.Backend;
using Fluxor.Blazor.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MudBlazor;
using MudBlazor.Services;
using PortalServer;

namespace CustomerPortal.Client.Tests.Helpers;

/// <summary>
/// The client as Program wires it, in bUnit: its HTTP goes to the test's own answers, then to the
/// server stand-in started in-process, and the browser's local storage is a dictionary.
/// </summary>
public sealed class Portal : IDisposable
{
    public static readonly string Root = FindRoot();
    private readonly WebApplicationFactory<PortalData>? _server;

    public Portal(bool withServer = true, int tokenMinutes = 30)
    {
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        BrowserStorage.Emulate(Ctx.JSInterop, Storage);
        if (withServer)
        {
            _server = new WebApplicationFactory<PortalData>().WithWebHostBuilder(b => b.UseSetting("TokenMinutes", tokenMinutes.ToString()));
        }
        Http = new FakeHttp(_server?.Server.CreateHandler());
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "src/wwwroot/Language"), "*.json", SearchOption.AllDirectories))
        {
            Http.On($"GET {Path.GetRelativePath(Path.Combine(Root, "src/wwwroot"), file)}", File.ReadAllText(file));
        }
        // The program's own authorization, not bUnit's placeholders.
        Ctx.Services.RemoveAll<IAuthorizationService>();
        Ctx.Services.RemoveAll<IAuthorizationPolicyProvider>();
        Ctx.Services.AddPortalClient(new Uri("http://localhost/"), Http);
        Ctx.Services.AddSupplyValueFromQueryProvider();
        Ctx.Services.AddSingleton<NavigationManager>(new BrowserNavigation(Ctx));
        Ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddJsonFile(Path.Combine(Root, "src/wwwroot/appsettings.json")).Build());
    }

    public BunitContext Ctx { get; } = new();
    public FakeHttp Http { get; }
    public Dictionary<string, string> Storage { get; } = new();
    public NavigationManager Navigation => Ctx.Services.GetRequiredService<NavigationManager>();
    public IBackendService Backend => Ctx.Services.GetRequiredService<IBackendService>();
    public T Get<T>() where T : notnull => Ctx.Services.GetRequiredService<T>();

    /// <summary>
    /// Presses Enter as the key interceptor's script reports it: from a field inside an element of
    /// the subscription's target class, within the subscribed element ("form" on the sign-in pages).
    /// </summary>
    public async Task PressEnter(IRenderedComponent<ContainerFragment> cut)
    {
        var subscription = Ctx.JSInterop.Invocations["mudKeyInterceptor.connect"].Last(i => Equals(i.Arguments[1], "form")).Arguments;
        Assert.NotEmpty(cut.FindAll($"#{subscription[1]} .{((KeyInterceptorOptions)subscription[2]!).TargetClass} input"));
        // The script calls the service's [JSInvokable] OnKeyDown through the reference it was given.
        var service = subscription[0]!.GetType().GetProperty("Value")!.GetValue(subscription[0])!;
        await cut.InvokeAsync(() => (Task)service.GetType().GetMethod("OnKeyDown")!.Invoke(service, new object[] { subscription[1]!, new KeyboardEventArgs { Key = "Enter" } })!);
    }

    /// <summary>
    /// Sets the stored token's exp an hour back: lapsed to the client, and refused by the server.
    /// </summary>
    public void LapseToken()
    {
        var token = Storage["authToken"].Trim('"').Split('.');
        var payload = JsonNode.Parse(Base64Url.DecodeFromChars(token[1]))!;
        payload["exp"] = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds();
        Storage["authToken"] = $"\"{token[0]}.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()))}.{token[2]}\"";
    }

    public async Task SignIn(string email, string password) =>
        Assert.True((await Backend.Login(new LoginModelDTO { Email = email, Password = password })).ReturnState);

    /// <summary>
    /// Renders a component as App does: inside the MudBlazor providers, the store and the
    /// authentication state.
    /// </summary>
    public IRenderedComponent<ContainerFragment> Render<TComponent>(Action<RenderTreeBuilder>? parameters = null) where TComponent : IComponent =>
        Ctx.Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<MudSnackbarProvider>(2);
            builder.CloseComponent();
            builder.OpenComponent<StoreInitializer>(3);
            builder.CloseComponent();
            builder.OpenComponent<CascadingAuthenticationState>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<TComponent>(6);
                parameters?.Invoke(content);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        });

    public void Dispose()
    {
        Ctx.DisposeAsync().AsTask().GetAwaiter().GetResult();
        _server?.Dispose();
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "CustomerPortal.sln")))
        {
            dir = dir.Parent!;
        }
        return dir.FullName;
    }
}
