/*
 * Tests for the plugin loading, plugin menu and update feed of the desktop framework, each run
 * against a fresh SolveliaTestContext with its own data directory. CopyToData places files from
 * the test output folder into that data directory before the layout renders, which is how plugins
 * are supplied. Restarts are simulated by building a second context that points at the same data
 * directory.
 */
using Bunit;

namespace Solvelia.Tests.Framework;

public class FrameworkTests
{
    /// <summary>
    /// Copies a file from the test output folder into a subfolder of the context's data directory,
    /// creating the folder first, and returns the new path. File.Copy throws if the target already
    /// exists, so each file is copied once per context.
    /// </summary>
    private static string CopyToData(SolveliaTestContext ctx, string folder, string file)
    {
        var path = Path.Combine(ctx.DataDirectory, folder, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.Copy(Path.Combine(AppContext.BaseDirectory, file), path);
        return path;
    }

    [Fact]
    public async Task A_plugin_in_the_plugins_folder_shows_its_side_item_until_disabled_from_the_menu_also_after_a_restart()
    {
        await using var ctx = new SolveliaTestContext();
        CopyToData(ctx, "plugins", "Solvelia.Tests.Plugin.dll");
        // xunit.core.dll is copied next to the plugin assembly into the plugins folder.
        CopyToData(ctx, "plugins", "xunit.core.dll");
        // The framework's addStylesheet call is made to throw, so startup is expected to carry on
        // despite a failing stylesheet load.
        ctx.JSInterop.SetupModule("./_content/Mythetech.Framework/framework.js").SetupVoid("addStylesheet", _ => true).SetException(new Microsoft.JSInterop.JSException("blocked"));
        var layout = ctx.RenderLayout();
        // The splash being hidden exactly once marks that startup has finished.
        await SolveliaTestContext.WaitUntil(() => ctx.JSInterop.Invocations["solveliaSplash.hide"].Count == 1);

        layout.WaitForAssertion(() => layout.Find(".app-context-panel button[aria-label=Sample]").Click());
        layout.WaitForAssertion(() => Assert.Contains("Sample panel", layout.Markup));
        SolveliaTestContext.ClickMenu(layout, "Tools", "Plugins", "Sample Plugin", "Disable");
        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll(".app-context-panel button[aria-label=Sample]")));

        // The second context reuses the first one's data directory, so it starts from the plugin
        // state saved there, and Enable from the menu is expected to bring the side item back.
        await using var restarted = new SolveliaTestContext(new() { ["Solvelia:DataDirectory"] = ctx.DataDirectory });
        var next = restarted.RenderLayout();
        SolveliaTestContext.ClickMenu(next, "Tools", "Plugins", "Sample Plugin", "Enable");
        next.WaitForAssertion(() => next.Find(".app-context-panel button[aria-label=Sample]"));
    }

    [Fact]
    public async Task With_no_plugins_the_plugin_menu_imports_one_that_can_be_disabled_and_enabled_again()
    {
        await using var ctx = new SolveliaTestContext();
        // The assembly goes to an import folder, not plugins, so the app starts with no plugins
        // and the file is only loaded through the menu.
        var dll = CopyToData(ctx, "import", "Solvelia.Tests.Plugin.dll");
        var layout = ctx.RenderLayout();
        bool SideItemShown() => layout.FindAll(".app-context-panel button[aria-label=Sample]").Count == 1;

        SolveliaTestContext.ClickMenu(layout, "Tools", "Plugins", "Import Plugin...");
        // The selector accepts either a textarea or an input, so the path can be typed into
        // whichever the file dialog renders.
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
        // The feed path is a local file whose content the app is expected to reject as an update
        // feed.
        File.WriteAllText(feed, """{"version": 99}""");
        await using var ctx = new SolveliaTestContext(new() { ["Updates:FeedUrl"] = feed });

        var layout = ctx.RenderLayout();

        // Startup must still reach the splash hide, and no update may be reported.
        await SolveliaTestContext.WaitUntil(() => ctx.JSInterop.Invocations.Any(i => i.Identifier == "solveliaSplash.hide"));
        Assert.Null(ctx.Get<Mythetech.Framework.Desktop.Updates.FeedUpdateService>().AvailableUpdate);
        File.Delete(feed);
    }
}
