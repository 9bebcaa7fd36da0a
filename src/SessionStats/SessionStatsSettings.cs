/*
 * Settings page with order 40 and the stats icon, whose single switch shows the Session Stats
 * panel in the side bar; the switch is on by default.
 */
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components.Theme;

namespace Solvelia.Components.SessionStats;

public class SessionStatsSettings : SettingsBase
{
    public override string SettingsId => "SessionStats";
    public override string DisplayName => "Session Stats";
    public override string Icon => SolveliaIcons.Stats;
    public override int Order => 40;

    [Setting(Label = "Show Session Stats", Description = "Show the Session Stats panel in the side bar")]
    public bool ShowSessionStats { get; set; } = true;
}
