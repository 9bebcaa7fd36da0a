// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using System.Reflection;
using System.Runtime.Loader;

namespace Mythetech.Framework.Infrastructure.Plugins;

/// <summary>Loads a plugin DLL in an AssemblyLoadContext of its own.</summary>
public class PluginLoader
{
    /// <summary>The plugin in the DLL, or null when the file is no plugin or can't be loaded.</summary>
    public PluginInfo? LoadPlugin(string dllPath)
    {
        try
        {
            var path = Path.GetFullPath(dllPath);
            var assembly = new PluginLoadContext(path).LoadFromAssemblyPath(path);
            var types = assembly.GetExportedTypes();
            var manifestType = types.FirstOrDefault(t => typeof(PluginManifest).IsAssignableFrom(t) && !t.IsAbstract);
            if (manifestType == null)
                return null;
            return new PluginInfo
            {
                Manifest = (PluginManifest)Activator.CreateInstance(manifestType)!,
                AssemblyPath = path,
                MenuComponents = types.Where(t => t.GetCustomAttribute<PluginMenuAttribute>() != null).ToList(),
                ContextPanelComponentsMetadata = types
                    .Select(t => (Type: t, Panel: t.GetCustomAttribute<PluginContextPanelAttribute>()))
                    .Where(x => x.Panel != null)
                    .Select(x => new PluginComponentMetadata(x.Panel!.Title, x.Panel.Icon, x.Type))
                    .ToList(),
            };
        }
        catch (Exception e) when (e is IOException or BadImageFormatException or ReflectionTypeLoadException or TypeLoadException or MissingMethodException)
        {
            return null;
        }
    }

    /// <summary>Shares every assembly the app has; the plugin's own dependencies come from its folder.</summary>
    private class PluginLoadContext(string pluginPath) : AssemblyLoadContext(Path.GetFileName(pluginPath))
    {
        protected override Assembly? Load(AssemblyName name)
        {
            try
            {
                return Default.LoadFromAssemblyName(name);
            }
            catch (FileNotFoundException)
            {
                var local = Path.Combine(Path.GetDirectoryName(pluginPath)!, name.Name + ".dll");
                return File.Exists(local) ? LoadFromAssemblyPath(local) : null;
            }
        }
    }
}
