// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using Mythetech.Framework.Infrastructure.Settings;

namespace Mythetech.Framework.Infrastructure.Plugins;

public class PluginSettings : SettingsBase
{
    public override string SettingsId => "Plugins";

    public override string DisplayName => "Plugins";

    public override string Icon => MudBlazor.Icons.Material.Rounded.Extension;

    public override int Order => 90;

    [Setting(Label = "Custom Plugin Directory", Description = "Another folder to load plugins from at start")]
    public string? CustomPluginDirectory { get; set; }
}
