using Solvelia.Components.Settings.Editors;
using Solvelia.Components.Theme;
using Mythetech.Framework.Infrastructure.Settings;

namespace Solvelia.Components.Settings;

/// <summary>
/// Settings for environment management.
/// </summary>
public class EnvironmentSettings : SettingsBase
{
    public override string SettingsId => "Environment";
    public override string DisplayName => "Environment";
    public override string Icon => SolveliaIcons.Environment;
    public override int Order => 17;

    /// <summary>
    /// The environment ID to restore on application startup.
    /// </summary>
    [Setting(Label = "Default Environment", Description = "Environment restored on startup", CustomEditor = typeof(EnvironmentSelectEditor))]
    public string? DefaultEnvironment { get; set; }
}
