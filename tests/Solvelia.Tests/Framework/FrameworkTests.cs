using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Mythetech.Framework.Components.Settings;
using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Settings;

namespace Solvelia.Tests.Framework;

public class FrameworkTests
{
    public class SampleSettings : SettingsBase
    {
        public override string SettingsId => "Sample";

        [Setting(Label = "Flag")]
        public bool Flag { get; set; }
    }

    [Fact]
    public async Task A_setting_edited_in_the_panel_is_dropped_on_revert_and_kept_on_commit()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Services.AddSettings<SampleSettings>();
        var live = ctx.Services.GetRequiredService<SampleSettings>();
        ctx.RenderPopovers();
        var panel = ctx.Render<SettingsPanel>();
        Assert.NotNull(panel.Find("#section-Sample"));

        panel.Find("#section-Sample input[type=checkbox]").Change(true);
        await panel.InvokeAsync(panel.Instance.RevertChanges);
        Assert.False(live.Flag);
        Assert.Null(panel.Find("#section-Sample input[type=checkbox]").GetAttribute("checked"));

        panel.Find("#section-Sample input[type=checkbox]").Change(true);
        Assert.False(live.Flag);
        await panel.InvokeAsync(panel.Instance.CommitChangesAsync);
        Assert.True(live.Flag);

        var reread = new JsonSettingsProvider(new AppDataFolder(ctx.DataDirectory), [new SettingsRegistration(typeof(SampleSettings))]);
        Assert.True(reread.GetSettings<SampleSettings>()!.Flag);
    }

    [Fact]
    public async Task A_plugin_dll_loads_and_its_disabled_state_survives_a_new_start()
    {
        await using var ctx = new SolveliaTestContext();
        var dll = Path.Combine(ctx.DataDirectory, "import", "Solvelia.Tests.Plugin.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(dll)!);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Solvelia.Tests.Plugin.dll"), dll);

        var loader = new PluginLoader();
        Assert.Null(loader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "xunit.core.dll")));
        var plugin = loader.LoadPlugin(dll)!;
        Assert.Equal("sample-plugin", plugin.Manifest!.Id);
        Assert.Equal("Sample", Assert.Single(plugin.ContextPanelComponentsMetadata).Title);

        var state = new PluginState(new AppDataFolder(ctx.DataDirectory), loader);
        await state.RegisterPluginAsync(plugin);
        await state.DisablePluginAsync("sample-plugin");
        Assert.False(state.PluginsActive);

        var next = new PluginState(new AppDataFolder(ctx.DataDirectory), loader);
        await next.InitializePluginsAsync(null);
        var reloaded = Assert.Single(next.Plugins);
        Assert.True(reloaded.IsEnabled);
        await next.LoadStateAsync();
        Assert.False(reloaded.IsEnabled);
    }
}
