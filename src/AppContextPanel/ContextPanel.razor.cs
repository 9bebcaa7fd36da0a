/*
 * Manages a side panel of titled items, keeping the open drawer and the selected item in step with
 * shared app state, and opens the settings and about dialogs. It subscribes to app, plugin and
 * settings change events when initialized, re-renders on each, and unsubscribes on dispose. Item
 * clicks and the public Open*Panel methods, which look items up by title, raise DrawerToggled to
 * the parent and track the active item. Color mode choices are written straight to the app state.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure.Plugins;
using Solvelia.Components.Collections;
using Solvelia.Components.History;
using Solvelia.Components.MockServer;
using Solvelia.Components.SessionStats;
using Solvelia.Components.Settings;
using Solvelia.Components.Theme;
using Solvelia.Components.Variables;

namespace Solvelia.Components.AppContextPanel;

public partial class ContextPanel : ComponentBase, IDisposable
{
    [Inject]
    protected SolveliaAppState AppState { get; set; } = null!;

    [Inject]
    protected PluginState Plugins { get; set; } = null!;

    [Inject]
    protected SettingsState Settings { get; set; } = null!;

    [Inject]
    protected SessionStatsSettings SessionStatsSettings { get; set; } = null!;

    [Inject]
    protected IDialogService DialogService { get; set; } = null!;

    [Parameter]
    public bool IsDarkMode { get; set; }
    [Parameter]
    public EventCallback DarkModeToggled { get; set; }
    [Parameter]
    public EventCallback DrawerToggled { get; set; }
    
    [Parameter]
    public string DrawerBackgroundColor { get; set; } = "background-color:#FFFFFF";

    /// <summary>
    /// Derived only from AppState.IsDarkMode, so after a "system" choice this reports whichever of
    /// light or dark resulted.
    /// </summary>
    private string SelectedColorMode
    {
        get
        {
            if (AppState.IsDarkMode) return "dark";
            return "light";
        }
    }
    
    /// <summary>
    /// Keyed by item title. OpenPanel looks titles up here with an exact, case-sensitive match, and
    /// a title with no entry does nothing.
    /// </summary>
    private Dictionary<string, ContextPanelItem> _contextPanelItems = new();
    /// <summary>
    /// Null means no item is selected. SideBarChanged resets it whenever app state reports the
    /// sidebar open.
    /// </summary>
    private ContextPanelItem? _activeItem = null;

    /// <summary>
    /// "light" sets light mode, "system" follows the system's preference, any other value sets
    /// dark mode.
    /// </summary>
    protected async Task HandleColorModeChanged(string s)
    {
        // Already light and asked for light, so nothing is written and no re-render happens.
        if (!AppState.IsDarkMode && s.Equals("light", StringComparison.OrdinalIgnoreCase))
            return;
            
        if (s.Equals("light", StringComparison.OrdinalIgnoreCase))
        {
            AppState.IsDarkMode = false;
        }
        else if (s.Equals("system", StringComparison.OrdinalIgnoreCase))
        {
            await AppState.SetSystemColorMode();
        }
        else
        {
            AppState.IsDarkMode = true;
        }
        StateHasChanged();
    }


    private void PluginStateChanged(object? sender, EventArgs args)
    {
        StateHasChanged();
    }

    private void SettingsStateChanged(SettingsState s)
    {
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Each subscription here must be matched in Dispose, or the injected state objects keep
        // calling StateHasChanged on a disposed component.
        AppState.OnChange += SideBarChanged;
        Plugins.StateChanged += PluginStateChanged;
        Settings.SettingsChanged += SettingsStateChanged;
    }

    protected void SideBarChanged()
    {
        if (AppState.SideBarOpen)
        {
            _activeItem = null;
        }
        StateHasChanged();
    }

    public void Dispose()
    {
        AppState.OnChange -= SideBarChanged;
        Plugins.StateChanged -= PluginStateChanged;
        Settings.SettingsChanged -= SettingsStateChanged;
    }

    protected async Task CloseContextPanel()
    {
        // Runs only when the sidebar is open, since otherwise there is nothing to close.
        if (AppState.SideBarOpen)
        {
            await DrawerToggled.InvokeAsync();
            _activeItem = null;
            StateHasChanged();
        }
    }

    protected async Task HandleContextPanelItemClicked(ContextPanelItem item)
    {
        // There are three cases. A closed drawer opens and the item becomes active. Clicking the
        // active item again, matched by Title, clears it and closes the drawer. Clicking another
        // item while the drawer is open only switches the active item.
        if (!AppState.SideBarOpen)
        {
            await DrawerToggled.InvokeAsync();
        }
        else if (_activeItem?.Title == item.Title)
        {
            _activeItem = null;
            await DrawerToggled.InvokeAsync();
            StateHasChanged();
            return;
        }
        _activeItem = item;
        StateHasChanged();
    }

    protected async Task OpenSettingsDialog()
    {
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraExtraLarge
        };

        var dialog = await DialogService.ShowAsync<SettingsDialog>("Settings", options);
        // Awaiting Result keeps this task pending until the dialog closes.
        await dialog.Result;
        
    }

    protected async Task OpenAboutSolvelia()
    {
        DialogOptions options = new()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Large
        };

        var dialog = await DialogService.ShowAsync<AboutSolvelia>("About", options);
        await dialog.Result;
    }

    public async Task OpenHistoryPanel()
    {
        await OpenPanel("History");
    }

    public async Task OpenCollectionsPanel()
    {
        await OpenPanel("Collections");
    }

    public async Task OpenVariablesPanel()
    {
        await OpenPanel("Variables");
    }

    public async Task OpenMockServerPanel()
    {
        await OpenPanel("Mock Server");
    }

    /// <summary>
    /// Behaves exactly like a click, so calling this for the panel that is already active closes
    /// the drawer instead of keeping it open.
    /// </summary>
    private async Task OpenPanel(string panelName)
    {
        if (_contextPanelItems.TryGetValue(panelName, out var panel))
        {
            await HandleContextPanelItemClicked(panel);
        }
    }
}
