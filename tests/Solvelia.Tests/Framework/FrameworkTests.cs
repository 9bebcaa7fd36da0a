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

    [Fact]
    public async Task With_no_plugins_the_plugin_menu_imports_one_that_can_be_disabled_and_enabled_again()
    {
        await using var ctx = new SolveliaTestContext();
        var dll = Path.Combine(ctx.DataDirectory, "import", "Solvelia.Tests.Plugin.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(dll)!);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Solvelia.Tests.Plugin.dll"), dll);
        var layout = ctx.RenderLayout();
        bool SideItemShown() => layout.FindAll(".app-context-panel button[aria-label=Sample]").Count == 1;

        SolveliaTestContext.ClickMenu(layout, "Tools", "Plugins", "Import Plugin...");
        layout.WaitForAssertion(() => layout.Find(".mud-dialog textarea, .mud-dialog input").Input(dll));
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Open").Click());
        layout.WaitForAssertion(() => Assert.True(SideItemShown()));

        SolveliaTestContext.ClickMenu(layout, "Tools", "Plugins", "Sample Plugin", "Disable");
        layout.WaitForAssertion(() => Assert.False(SideItemShown()));
        SolveliaTestContext.ClickMenu(layout, "Tools", "Plugins", "Sample Plugin", "Enable");
        layout.WaitForAssertion(() => Assert.True(SideItemShown()));
    }

    [Fact]
    public async Task A_malformed_update_feed_means_no_update_and_the_app_still_starts()
    {
        var feed = Path.Combine(Path.GetTempPath(), $"solvelia-feed-{Guid.NewGuid()}.json");
        File.WriteAllText(feed, """{"version": 99}""");
        await using var ctx = new SolveliaTestContext(new() { ["Updates:FeedUrl"] = feed });

        var layout = ctx.RenderLayout();

        await SolveliaTestContext.WaitUntil(() => ctx.JSInterop.Invocations.Any(i => i.Identifier == "solveliaSplash.hide"));
        Assert.Null(ctx.Get<Mythetech.Framework.Desktop.Updates.FeedUpdateService>().AvailableUpdate);
        File.Delete(feed);
    }
}
