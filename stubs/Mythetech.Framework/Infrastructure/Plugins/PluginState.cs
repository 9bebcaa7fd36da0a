// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using System.Text.Json;

namespace Mythetech.Framework.Infrastructure.Plugins;

/// <summary>
/// The loaded plugins and which are enabled. Plugins live in the app-data "plugins" folder; the
/// disabled set is saved in plugins/state.json.
/// </summary>
public class PluginState(AppDataFolder folder, PluginLoader loader)
{
    private readonly List<PluginInfo> _plugins = [];

    public event EventHandler? StateChanged;

    public IReadOnlyList<PluginInfo> Plugins => _plugins;

    public IEnumerable<PluginInfo> EnabledPlugins => _plugins.Where(p => p.IsEnabled);

    public bool PluginsLoaded { get; private set; }

    /// <summary>The plugin system is running (the plugins folder has been read), with or without plugins enabled.</summary>
    public bool PluginsActive => PluginsLoaded;

    private string PluginsFolder => Path.GetDirectoryName(folder.File("plugins", "state.json"))!;

    /// <summary>Loads every plugin DLL of the plugins folder and of the custom folder, when given.</summary>
    public Task InitializePluginsAsync(string? customDirectory)
    {
        foreach (var directory in new[] { PluginsFolder, customDirectory }.Where(Directory.Exists))
        {
            foreach (var dll in Directory.GetFiles(directory!, "*.dll"))
                Add(loader.LoadPlugin(dll));
        }
        PluginsLoaded = true;
        OnStateChanged();
        return Task.CompletedTask;
    }

    /// <summary>Restores the saved enabled/disabled state.</summary>
    public async Task LoadStateAsync()
    {
        var path = folder.File("plugins", "state.json");
        var disabled = File.Exists(path) ? JsonSerializer.Deserialize<HashSet<string>>(await File.ReadAllTextAsync(path)) ?? [] : [];
        foreach (var plugin in _plugins)
            plugin.IsEnabled = !disabled.Contains(plugin.Manifest?.Id ?? "");
        OnStateChanged();
    }

    public Task EnablePluginAsync(string id) => SetEnabledAsync(id, true);

    public Task DisablePluginAsync(string id) => SetEnabledAsync(id, false);

    /// <summary>Adds an imported plugin and copies its DLL into the plugins folder, so it loads again next start.</summary>
    public async Task RegisterPluginAsync(PluginInfo plugin)
    {
        var target = Path.Combine(PluginsFolder, Path.GetFileName(plugin.AssemblyPath));
        if (!string.Equals(Path.GetFullPath(plugin.AssemblyPath), target, StringComparison.Ordinal))
            File.Copy(plugin.AssemblyPath, target, true);
        Add(plugin);
        await SaveStateAsync();
        OnStateChanged();
    }

    private void Add(PluginInfo? plugin)
    {
        if (plugin?.Manifest != null && _plugins.All(p => p.Manifest?.Id != plugin.Manifest.Id))
            _plugins.Add(plugin);
    }

    private async Task SetEnabledAsync(string id, bool enabled)
    {
        foreach (var plugin in _plugins.Where(p => p.Manifest?.Id == id))
            plugin.IsEnabled = enabled;
        await SaveStateAsync();
        OnStateChanged();
    }

    private Task SaveStateAsync()
    {
        var disabled = _plugins.Where(p => !p.IsEnabled).Select(p => p.Manifest!.Id);
        return File.WriteAllTextAsync(folder.File("plugins", "state.json"), JsonSerializer.Serialize(disabled));
    }

    private void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);
}
