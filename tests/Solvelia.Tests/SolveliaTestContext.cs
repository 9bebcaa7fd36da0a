using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Solvelia.App;
using Solvelia.Components;

namespace Solvelia.Tests;

/// <summary>
/// A bunit context with the services registered as the app registers them and the app-data folder
/// in a temporary directory; tests start where the user does, in the app's layout.
/// </summary>
public class SolveliaTestContext : BunitContext
{
    public string DataDirectory { get; } = Directory.CreateTempSubdirectory("solvelia-tests").FullName;

    static SolveliaTestContext() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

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

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The app's layout as the router mounts it, with the page (or an empty one) as its body.</summary>
    public IRenderedComponent<MainLayout> RenderLayout(Type? page = null) =>
        Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b =>
        {
            if (page == null)
                b.AddContent(0, "page");
            else
            {
                b.OpenComponent(1, page);
                b.CloseComponent();
            }
        })));

    /// <summary>Opens the app bar menu and its sub-menus along the path, then clicks the last item.</summary>
    public static void ClickMenu(IRenderedComponent<MainLayout> layout, params string[] path)
    {
        layout.WaitForAssertion(() => layout.FindAll(".mud-appbar .mud-menu-activator").Single(a => a.TextContent.Trim() == path[0]).Click());
        foreach (var label in path[1..^1])
            layout.WaitForAssertion(() => layout.FindAll(".mud-popover-open .mud-menu-sub-menu-activator").Last(a => a.TextContent.Trim() == label).Click());
        layout.WaitForAssertion(() => layout.FindAll(".mud-popover-open .mud-menu-item").Last(i => i.TextContent.Trim() == path[^1]).Click());
    }

    /// <summary>Opens a side panel as a user does: the layout, then the side item's button.</summary>
    public IRenderedComponent<MainLayout> OpenSideItem(string title)
    {
        var layout = RenderLayout();
        layout.WaitForAssertion(() => layout.Find($".app-context-panel button[aria-label='{title}']").Click());
        return layout;
    }

    /// <summary>
    /// Waits, up to ten seconds, for work that components finish after rendering; a read that throws
    /// because the renderer is changing what it reads is tried again.
    /// </summary>
    public static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 500; i++)
        {
            try
            {
                if (condition())
                    return;
            }
            catch (InvalidOperationException) { }
            await Task.Delay(20);
        }
        Assert.True(condition());
    }

    public new async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
    }
}
