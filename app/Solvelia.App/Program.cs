using Microsoft.FluentUI.AspNetCore.Components;
using MudBlazor.Services;
using Mythetech.Framework.Desktop.Updates;
using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.Files;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Secrets;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.App;
using Solvelia.App.Components;
using Solvelia.Components;
using Solvelia.Components.Collections;
using Solvelia.Components.Configuration;
using Solvelia.Components.History;
using Solvelia.Components.Infrastructure;
using Solvelia.Components.Infrastructure.Keyboard;
using Solvelia.Components.Http;
using Solvelia.Components.MockServer;
using Solvelia.Components.RequestContextPanel.Authentication;
using Solvelia.Components.SessionStats;
using Solvelia.Components.Settings;
using Solvelia.Components.Services;
using Solvelia.Components.Variables;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
// The app state is shared by the one window; a closed window's circuit is dropped at once, so its
// components stop listening to that state.
builder.Services.AddRazorComponents().AddInteractiveServerComponents(options => options.DisconnectedCircuitMaxRetained = 0);
builder.Services.AddSolvelia(builder.Configuration);

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(SolveliaAppState).Assembly);
app.Run();

namespace Solvelia.App
{
    /// <summary>Every service the components inject, registered once; the tests call this too.</summary>
    public static class SolveliaServices
    {
        public static IServiceCollection AddSolvelia(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddMudServices();
            services.AddFluentUIComponents();
            services.AddSingleton<IMessageBus, InMemoryMessageBus>();
            services.AddSingleton<SolveliaAppState>();
            services.AddSingleton(configuration.GetSection("Solvelia").Get<AppConfiguration>() ?? new AppConfiguration());
            services.AddSingleton(new AppDataFolder(configuration["Solvelia:DataDirectory"]
                ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Solvelia")));

            services.AddSingleton<ISettingsProvider, JsonSettingsProvider>();
            services.AddSettings<PluginSettings>();
            services.AddSingleton<PluginLoader>();
            services.AddSingleton<PluginState>();
            services.AddSingleton<PluginContext>();
            services.AddScoped<IPluginAssetLoader, JsPluginAssetLoader>();
            services.AddSingleton<ISecretManager, JsonFileSecretManager>();
            services.AddSingleton<SecretManagerState>();
            services.AddSingleton<FeedUpdateService>();
            services.AddSingleton<IUpdateService>(sp => sp.GetRequiredService<FeedUpdateService>());
            services.AddScoped<IFileOpenService, DialogFileOpenService>();
            services.AddScoped<ILinkOpenService, BrowserLinkOpenService>();

            services.AddSingleton<VariableState>();
            services.AddSingleton<IVariableService>(sp => sp.GetRequiredService<VariableState>());
            services.AddSingleton<IVariableSubstitutionService, VariableSubstitutionService>();

            services.AddSettings<RequestSettings>();
            services.AddSettings<HistorySettings>();
            services.AddSettings<SessionStatsSettings>();
            services.AddSettings<EnvironmentSettings>();
            services.AddSingleton<KeyboardShortcutsService>();
            services.AddSingleton<SettingsState>();
            services.AddSingleton<RequestAuthenticationState>();
            services.AddSingleton<SessionStatsState>();
            services.AddSingleton<IHistoryService, HistoryService>();
            services.AddSingleton<RequestSender>();
            services.AddSingleton<MockServerState>();
            services.AddSingleton<ICollectionsService, CollectionsService>();
            services.AddSingleton<ICurlImporter, CurlImporter>();
            services.AddSingleton<ICurlGenerator, CurlGenerator>();
            services.AddSingleton<IHarExporter, HarExporter>();
            services.AddSingleton<IAppAsyncInitializer, AppInitializer>();
            return services;
        }
    }
}
