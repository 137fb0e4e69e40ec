/*
 * Starts the WebAssembly client. It mounts the root components and registers an HttpClient aimed
 * at the configured API base address. It then adds the app's services through AddServices and runs
 * the host. In WebAssembly, scoped services live as long as the app, so the scoped services below
 * act much like the one singleton, the event publisher.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.FluentUI.AspNetCore.Components;
using ZallaTor.Blazor.Services.EventAction;
using ZallaTor.Blazor.Services.Implementation;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;

namespace ZallaTor.Blazor;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        // The factory runs when HttpClient is first resolved. ApiBaseUrl must be set: the
        // null-forgiving operator hides a missing value, and the Uri constructor then throws at
        // that point.
        builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.Configuration["ApiBaseUrl"]!) });
        AddServices(builder.Services);

        await builder.Build().RunAsync();
    }

    // Every registration but the HttpClient, in one place that the tests call too.
    public static void AddServices(IServiceCollection services)
    {
        // Local storage, Fluent UI and authorization-core registrations come first, and IStorage
        // below depends on the local storage service.
        services.AddBlazoredLocalStorage();
        services.AddFluentUIComponents();
        services.AddAuthorizationCore();
        services.AddScoped<IStorage, Storage>();
        services.AddScoped<IProxy, Proxy>();
        // Registered under the framework's AuthenticationStateProvider type, so authorization
        // components ask AuthStateProvider for the current user.
        services.AddScoped<AuthenticationStateProvider, AuthStateProvider>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IAnalyticService, AnalyticService>();
        services.AddScoped<ICommentService, CommentService>();
        services.AddScoped<ICompanyService, CompanyService>();
        services.AddScoped<IEngagementService, EngagementService>();
        services.AddScoped<IMarketAreaService, MarketAreaService>();
        services.AddSingleton<EventPublisherService>();
    }
}
