using Microsoft.FluentUI.AspNetCore.Components;
using MudBlazor.Services;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.App;
using Solvelia.App.Components;
using Solvelia.Components;
using Solvelia.Components.Configuration;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddSolvelia(builder.Configuration);

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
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
            return services;
        }
    }
}
