using Mythetech.Framework.Infrastructure.Settings;

namespace Solvelia.Components.Settings;

/// <summary>The app's settings as the components read them; SettingsChanged follows each save in the dialog.</summary>
public class SettingsState(ISettingsProvider provider)
{
    public event Action<SettingsState>? SettingsChanged;

    private RequestSettings Requests => provider.GetSettings<RequestSettings>()!;

    public TimeDisplay TimeDisplay => Requests.TimeDisplay;

    public SizeDisplay SizeDisplay => Requests.SizeDisplay;

    public string? DefaultHttpMethod => Requests.DefaultHttpMethod;

    public Task NotifyChangedAsync()
    {
        SettingsChanged?.Invoke(this);
        return Task.CompletedTask;
    }
}
