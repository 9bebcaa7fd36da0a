/*
 * Settings page with order 10 for how durations and sizes are displayed and which method a new
 * request tab starts with. FormattingUtils reads TimeDisplay and SizeDisplay.
 */
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Settings;

public enum TimeDisplay
{
    /// <summary>
    /// Auto shows whole milliseconds below one second and seconds above that.
    /// </summary>
    Auto,
    Milliseconds,
    Seconds
}

public enum SizeDisplay
{
    /// <summary>
    /// Auto picks B, KB or MB depending on the value.
    /// </summary>
    Auto,
    Bytes,
    Kilobytes
}

/// <summary>The methods the request's method dropdown offers.</summary>
public enum RequestMethod
{
    GET,
    POST,
    PUT,
    DELETE,
    PATCH,
    OPTIONS,
    HEAD
}

/// <summary>How responses are shown, and the method of a new request.</summary>
public class RequestSettings : SettingsBase
{
    public override string SettingsId => "Requests";
    public override string DisplayName => "Requests";
    public override string Icon => SolveliaIcons.Request;
    public override int Order => 10;

    [Setting(Label = "Time Display", Description = "How durations are shown")]
    public TimeDisplay TimeDisplay { get; set; } = TimeDisplay.Auto;

    [Setting(Label = "Size Display", Description = "How sizes are shown")]
    public SizeDisplay SizeDisplay { get; set; } = SizeDisplay.Auto;

    [Setting(Label = "Default HTTP Method", Description = "Method of a new request tab")]
    public RequestMethod DefaultHttpMethod { get; set; } = RequestMethod.GET;
}
