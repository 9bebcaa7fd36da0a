using BlazorMonaco.Editor;
using MudBlazor;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components;

/// <summary>
/// The state of the one app window: open request tabs, the active one, the active environment,
/// the theme and the side bar. Each change raises the event its readers listen to.
/// </summary>
public class SolveliaAppState
{
    private bool _sideBarOpen;
    private bool _isDarkMode;
    private string? _activeEnvironment;
    private SolveliaNetworkRequest? _active;
    private MudThemeProvider? _themeProvider;

    public event Action? OnChange;
    public event Action<bool>? OnDarkModeChanged;
    public event Action<string?>? OnActiveEnvironmentChanged;
    public event Action<SolveliaAppState>? OnAppStateChanged;
    public event Action<SolveliaNetworkRequest?>? OnActiveNetworkRequestChanged;
    public event Action? OnNetworkRequestsChanged;
    public event Action<int>? OnNetworkRequestIndexChanged;

    /// <summary>Raised by Edit › Format Request; the request editor formats its body.</summary>
    public event Func<Task>? OnFormatRequest;

    /// <summary>Set by the request editor: returns its live body text and model.</summary>
    public Func<Task<(string bodyContent, TextModel? editorModel)>>? BodyContentProvider { get; set; }

    public List<SolveliaNetworkRequest> NetworkRequests { get; } = [];

    public bool SideBarOpen
    {
        get => _sideBarOpen;
        set
        {
            _sideBarOpen = value;
            OnChange?.Invoke();
        }
    }

    public bool IsDarkMode
    {
        get => _isDarkMode;
        set
        {
            if (_isDarkMode == value) return;
            _isDarkMode = value;
            OnDarkModeChanged?.Invoke(value);
        }
    }

    public string? ActiveEnvironment
    {
        get => _activeEnvironment;
        set
        {
            _activeEnvironment = value;
            OnActiveEnvironmentChanged?.Invoke(value);
        }
    }

    /// <summary>Setting it, even to the same instance, raises OnAppStateChanged.</summary>
    public SolveliaNetworkRequest? Active
    {
        get => _active;
        set
        {
            _active = value;
            OnAppStateChanged?.Invoke(this);
        }
    }

    public void ToggleSideBar() => SideBarOpen = !SideBarOpen;

    public void SetThemeProvider(MudThemeProvider provider) => _themeProvider = provider;

    public async Task SetSystemColorMode()
    {
        if (_themeProvider != null)
            IsDarkMode = await _themeProvider.GetSystemDarkModeAsync();
    }

    public void AddNetworkRequest(SolveliaNetworkRequest request)
    {
        NetworkRequests.Add(request);
        OnNetworkRequestsChanged?.Invoke();
    }

    public void RemoveNetworkRequest(Guid id)
    {
        var index = NetworkRequests.FindIndex(r => r.Id == id);
        if (index < 0) return;
        NetworkRequests.RemoveAt(index);
        if (_active?.Id == id)
            _active = null;
        OnNetworkRequestsChanged?.Invoke();
    }

    /// <summary>Makes the request with this id active and moves the tab strip to it.</summary>
    public void SetActive(Guid id)
    {
        var index = NetworkRequests.FindIndex(r => r.Id == id);
        if (index < 0) return;
        SetActive(NetworkRequests[index]);
        OnNetworkRequestIndexChanged?.Invoke(index);
    }

    /// <summary>Makes the request active (null clears it) and tells every reader to reload it.</summary>
    public void SetActive(SolveliaNetworkRequest? request)
    {
        _active = request;
        OnActiveNetworkRequestChanged?.Invoke(request);
        OnAppStateChanged?.Invoke(this);
    }

    public void NotifyActiveRequestChanged() => OnAppStateChanged?.Invoke(this);

    /// <summary>The live body text of the request editor, or the stored body when no editor is shown.</summary>
    public async Task<(string bodyContent, TextModel? editorModel)> RequestBodyContentAsync()
    {
        if (BodyContentProvider != null)
            return await BodyContentProvider();
        return (_active?.Request?.RawBody ?? "", null);
    }

    public void TriggerFormatRequest() => OnFormatRequest?.Invoke();
}
