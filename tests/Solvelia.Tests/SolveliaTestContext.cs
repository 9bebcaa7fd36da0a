using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Solvelia.App;

namespace Solvelia.Tests;

/// <summary>
/// A bunit context with the services registered as the app registers them, the app-data folder in
/// a temporary directory, and MudBlazor's popover and dialog providers mounted.
/// </summary>
public class SolveliaTestContext : BunitContext
{
    public string DataDirectory { get; } = Directory.CreateTempSubdirectory("solvelia-tests").FullName;

    public SolveliaTestContext(Dictionary<string, string?>? settings = null)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        var values = new Dictionary<string, string?> { ["Solvelia:DataDirectory"] = DataDirectory };
        foreach (var (key, value) in settings ?? [])
            values[key] = value;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddSolvelia(configuration);
    }

    public IRenderedComponent<MudPopoverProvider> RenderPopovers() => Render<MudPopoverProvider>();

    public new async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
    }
}
