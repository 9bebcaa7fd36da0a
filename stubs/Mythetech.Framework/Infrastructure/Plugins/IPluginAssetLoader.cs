// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using Microsoft.JSInterop;

namespace Mythetech.Framework.Infrastructure.Plugins;

public interface IPluginAssetLoader
{
    /// <summary>Adds the plugin's stylesheets to the page; each only once.</summary>
    Task LoadPluginAssetsAsync(PluginInfo plugin);
}

public class JsPluginAssetLoader(IJSRuntime js) : IPluginAssetLoader
{
    private readonly HashSet<string> _loaded = [];

    public async Task LoadPluginAssetsAsync(PluginInfo plugin)
    {
        var stylesheets = (plugin.Manifest?.Stylesheets ?? []).Where(_loaded.Add).ToList();
        if (stylesheets.Count == 0)
            return;
        var module = await js.InvokeAsync<IJSObjectReference>("import", "./_content/Mythetech.Framework/framework.js");
        foreach (var href in stylesheets)
            await module.InvokeVoidAsync("addStylesheet", href);
    }
}
