using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components.Theme;

namespace Solvelia.Components.History;

public class HistorySettings : SettingsBase
{
    public override string SettingsId => "History";
    public override string DisplayName => "History";
    public override string Icon => SolveliaIcons.History;
    public override int Order => 30;

    [Setting(Label = "Save HTTP Content", Description = "Keep the request and the response of each history entry (needed for HAR export)")]
    public bool SaveHttpContent { get; set; }
}
