using Mythetech.Framework.Infrastructure.Settings;

namespace Solvelia.Components.Settings;

/// <summary>The app's settings as the components read them; SettingsChanged follows each save in the dialog.</summary>
public class SettingsState(ISettingsProvider provider)
{
    public event Action<SettingsState>? SettingsChanged;

    private RequestSettings Requests => provider.GetSettings<RequestSettings>()!;

    public TimeDisplay TimeDisplay => Requests.TimeDisplay;

    public SizeDisplay SizeDisplay => Requests.SizeDisplay;

    public string? DefaultHttpMethod => Requests.DefaultHttpMethod.ToString();

    private EnvironmentSettings Environment => provider.GetSettings<EnvironmentSettings>()!;

    /// <summary>The environment restored at start: the Environment section's Default Environment, saved on each change.</summary>
    public string? LastActiveEnvironment
    {
        get => Environment.DefaultEnvironment;
        set
        {
            Environment.DefaultEnvironment = value;
            provider.SaveAsync(Environment).GetAwaiter().GetResult();
        }
    }

    public Task NotifyChangedAsync()
    {
        SettingsChanged?.Invoke(this);
        return Task.CompletedTask;
    }
}
