using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.JSInterop.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using ZallaTor.Blazor;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Tests;

// Shared by the job tests: the client's services joined by Program.AddServices, over the API stand-in hosted in-process;
// local storage and the page's JS functions through bUnit's JS interop.
public abstract class PortalTest : BunitContext
{
    private readonly WebApplicationFactory<global::Program> _api = new();
    protected readonly Dictionary<string, string> LocalStorage = new();
    protected const string NoServer = "The server cannot be reached.";
    protected bool Offline; // set by a test: every call to the API then fails as when the server is down

    protected PortalTest()
    {
        // bUnit registers placeholder services, such as its HttpClient, and these are removed so
        // that only the registrations below answer.
        foreach (var placeholder in Services.Where(x => x.ImplementationType?.Name.StartsWith("Placeholder") == true).ToList())
            Services.Remove(placeholder);
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // In loose mode, unplanned JS calls return defaults instead of failing, and every call is
        // still recorded, which is what Notifications reads.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // bUnit picks a handler by result type as well as by name, so string getItem calls reach
        // the read handler even though the write handler matches every localStorage call.
        JSInterop.AddInvocationHandler(new LocalStorageRead(LocalStorage));
        JSInterop.AddInvocationHandler(new LocalStorageWrite(LocalStorage));
        // Offline is read on every send, so a test can switch it mid-flow and the next request
        // follows.
        Services.AddScoped(_ => _api.CreateDefaultClient(new Uri("http://localhost/api/"), new Unreachable(() => Offline)));
        ZallaTor.Blazor.Program.AddServices(Services);
    }

    // The messages handed to blazor.notification.show, as "type: message".
    protected List<string> Notifications => JSInterop.Invocations["blazor.notification.show"].Select(x => $"{x.Arguments[0]}: {x.Arguments[1]}").ToList();

    protected async Task SignIn(string email = "power@zallator.local", string password = "Passw0rd!")
    {
        var response = await Services.GetRequiredService<IAuthService>().SignIn(new SignInRequestDto { EmailAddress = email, Password = password });
        // The token goes straight where the app reads it, so tests skip the sign-in page; a
        // refused sign-in throws here.
        LocalStorage["Token"] = response!.JwToken!;
    }

    // Finds the element and raises its event in one turn of the renderer, so that no render comes in between.
    protected Task Do(Func<Task> action) => Renderer.Dispatcher.InvokeAsync(action);

    protected NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    // The whole app at an address, as the browser opens it.
    protected IRenderedComponent<App> Open(string address)
    {
        // Navigating before the render makes the router show this address first.
        Nav.NavigateTo(address);
        return Render<App>();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // The API host is disposed only after base disposal has released the services holding its
        // clients.
        if (disposing) _api.Dispose();
    }

    private sealed class Unreachable(Func<bool> offline) : DelegatingHandler
    {
        /// <summary>
        /// The request never reaches the host, and the message is the NoServer text the tests
        /// expect to see shown.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            offline() ? throw new HttpRequestException(NoServer) : base.SendAsync(request, cancellationToken);
    }

    private sealed class LocalStorageRead(Dictionary<string, string> items)
        : JSRuntimeInvocationHandlerBase<string?>(new InvocationMatcher(x => x.Identifier == "localStorage.getItem"), false)
    {
        protected override Task<string?> HandleAsync(JSRuntimeInvocation invocation) =>
            Task.FromResult(items.GetValueOrDefault((string)invocation.Arguments[0]!));
    }

    private sealed class LocalStorageWrite(Dictionary<string, string> items)
        : JSRuntimeInvocationHandlerBase<IJSVoidResult>(new InvocationMatcher(x => x.Identifier.StartsWith("localStorage.")), false)
    {
        protected override Task<IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            var key = (string)invocation.Arguments[0]!;
            // Any localStorage call other than setItem is treated as removing its key.
            if (invocation.Identifier == "localStorage.setItem") items[key] = (string)invocation.Arguments[1]!;
            else items.Remove(key);
            // Void calls need no value; null stands for the empty result.
            return Task.FromResult<IJSVoidResult>(null!);
        }
    }
}
