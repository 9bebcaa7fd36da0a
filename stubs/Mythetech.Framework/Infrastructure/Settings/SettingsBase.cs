// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
namespace Mythetech.Framework.Infrastructure.Settings;

/// <summary>
/// A group of settings shown as one section of the settings panel. Its [Setting] properties are
/// edited there and saved as JSON under settings/&lt;SettingsId&gt;.json in the app-data folder.
/// </summary>
public abstract class SettingsBase
{
    public abstract string SettingsId { get; }

    public virtual string DisplayName => SettingsId;

    public virtual string Icon => "";

    public virtual int Order => 100;
}

[AttributeUsage(AttributeTargets.Property)]
public class SettingAttribute : Attribute
{
    public string Label { get; set; } = "";

    public string Description { get; set; } = "";

    /// <summary>A component that edits the property, given Settings, Property, Attribute and OnValueChanged.</summary>
    public Type? CustomEditor { get; set; }
}
