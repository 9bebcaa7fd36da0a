// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
namespace Mythetech.Framework.Infrastructure.Plugins;

/// <summary>
/// What a plugin DLL declares about itself: the DLL holds one public class deriving from this one.
/// Its components marked [PluginMenu] go into the plugin's menu, those marked [PluginContextPanel]
/// into the side panel.
/// </summary>
public abstract class PluginManifest
{
    public abstract string Id { get; }

    public abstract string Name { get; }

    public virtual string Version => "1.0.0";

    public virtual string Author => "";

    public virtual string Description => "";

    /// <summary>SVG markup of the plugin's icon, or null for the default icon.</summary>
    public virtual string? Icon => null;

    /// <summary>Addresses of stylesheets the page loads while the plugin is enabled.</summary>
    public virtual IEnumerable<string> Stylesheets => [];
}

[AttributeUsage(AttributeTargets.Class)]
public class PluginMenuAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public class PluginContextPanelAttribute(string title, string icon) : Attribute
{
    public string Title { get; } = title;

    public string Icon { get; } = icon;
}

public record PluginComponentMetadata(string Title, string Icon, Type ComponentType);

/// <summary>Handed to a plugin's menu components.</summary>
public class PluginContext;

public class PluginInfo
{
    public PluginManifest? Manifest { get; init; }

    public string AssemblyPath { get; init; } = "";

    public bool IsEnabled { get; set; } = true;

    public IEnumerable<Type> MenuComponents { get; init; } = [];

    public List<Type> ContextPanelComponents => ContextPanelComponentsMetadata.Select(m => m.ComponentType).ToList();

    public IReadOnlyList<PluginComponentMetadata> ContextPanelComponentsMetadata { get; init; } = [];
}
