/*
 * Builds the application shell in code and wires it to shared app services. The render tree holds
 * a theme provider, the popover, dialog, snackbar and command providers, the File and Tools
 * command consumers, and an app bar with a home button, a right-click title menu, the menu bar and
 * request tabs. It also renders a mini drawer hosting the context panel, the routed page body, and
 * the keyboard shortcuts. On first render it runs async app initialization, applies the system
 * color mode, restores the saved environment, initializes plugins, loads the enabled plugins'
 * assets and hides the splash screen. Dark mode and the sidebar live on SolveliaAppState, and the
 * active environment is kept in step with VariableState and SettingsState. Handlers subscribed in
 * OnInitialized are removed in Dispose.
 */
using BlazorMonaco;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components.AppContextPanel;
using Solvelia.Components.Configuration;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Infrastructure;
using Solvelia.Components.Infrastructure.Keyboard;
using Solvelia.Components.Settings;
using Solvelia.Components.Shared;
using Solvelia.Components.Shared.Dialogs.Consumers;
using Solvelia.Components.Shared.Notifications;
using Solvelia.Components.Theme;
using Solvelia.Components.Variables;

namespace Solvelia.Components;

/// <summary>
/// A layout written as a plain class with a hand-built render tree; LayoutComponentBase supplies
/// Body, which is placed inside the main content container.
/// </summary>
public class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] protected SolveliaAppState AppState { get; set; } = null!;
    [Inject] protected IJSRuntime JS { get; set; } = null!;
    [Inject] protected IDialogService DialogService { get; set; } = null!;
    [Inject] protected ILinkOpenService LinkOpenService { get; set; } = null!;
    [Inject] protected AppConfiguration AppConfig { get; set; } = null!;
    [Inject] protected SettingsState Settings { get; set; } = null!;
    [Inject] protected VariableState VariableState { get; set; } = null!;
    [Inject] protected PluginState PluginState { get; set; } = null!;
    [Inject] protected IPluginAssetLoader PluginLoader { get; set; } = null!;
    [Inject] protected ILogger<MainLayout> Logger { get; set; } = null!;
    [Inject] protected ISettingsProvider SettingsProvider { get; set; } = null!;
    [Inject] protected IAppAsyncInitializer AppInitializer { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Created once per layout instance and passed to MudThemeProvider on every render.
    /// </summary>
    private MudBlazor.MudTheme Theme { get; } = new SolveliaTheme();
    public bool _isDarkMode = false;
    
    /// <summary>
    /// Filled by reference capture in BuildRenderTree and handed to AppState after the first
    /// render; _backgroundColor reads its palettes.
    /// </summary>
    protected MudThemeProvider _theme { get; set; }

    private Func<string> GetWidth => () =>
    {
        // With the sidebar open this yields "74vw", otherwise the full viewport width less 52px
        // for the mini drawer.
        return AppState.SideBarOpen ? "74vw" : "calc(100vw - 52px)";
    };

    /// <summary>
    /// Returns true if the current page is the home page (Request Collections).
    /// Used to determine if back navigation to home is needed.
    /// </summary>
    private bool IsOnHomePage
    {
        get
        {
            // Four checks are used because the root can show up as the exact base URI or as the
            // relative paths "", "/" or "index". For example, the base URI followed by "index"
            // gives the relative path "index" and counts as home.
            var currentPath = NavigationManager.Uri;
            var baseUri = NavigationManager.BaseUri;
            return currentPath == baseUri || 
                   NavigationManager.ToBaseRelativePath(currentPath) == "" ||
                   NavigationManager.ToBaseRelativePath(currentPath) == "/" ||
                   NavigationManager.ToBaseRelativePath(currentPath) == "index";
        }
    }

    private List<SolveliaNetworkRequest> _networkRequests = new();
    /// <summary>
    /// Set by reference capture inside the drawer; the shortcut callbacks reach it with ?. so they
    /// only call panel methods once it is set.
    /// </summary>
    private ContextPanel? _contextPanel;
    /// <summary>
    /// Starts false and is reset by OnPluginStateChanged; while false, OnAfterRenderAsync loads
    /// plugin assets again.
    /// </summary>
    private bool _assetsLoaded = false;
    /// <summary>
    /// Makes plugin initialization start at most once per layout instance.
    /// </summary>
    private bool _pluginLoadingStarted = false;
    /// <summary>
    /// Switches HandleVariableStateChanged from restoring the saved environment to validating the
    /// current one.
    /// </summary>
    private bool _hasRestoredEnvironment = false;

    /// <summary>
    /// Dark mode uses the dark palette's Black, light mode the light palette's OverlayLight; the
    /// string is passed to ContextPanel as its drawer background.
    /// </summary>
    private string _backgroundColor
    {
        get
        {
            if (AppState.IsDarkMode)
            {
                return $"background-color:{_theme.Theme.PaletteDark.Black}";
            }
            return $"background-color:" + _theme.Theme.PaletteLight.OverlayLight;
        }
    }

    /// <summary>
    /// Each child-content lambda is rendered by its own child component, so its sequence numbers
    /// restart at 0. Within one builder the numbers are fixed literals, which lets the renderer
    /// diff frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", Theme);
        // Two-way binding: the provider reads AppState.IsDarkMode and writes changes back through
        // IsDarkModeChanged.
        builder.AddComponentParameter(2, "IsDarkMode", AppState.IsDarkMode);
        builder.AddComponentParameter(3, "IsDarkModeChanged",
            EventCallback.Factory.Create<bool>(this, value => AppState.IsDarkMode = value));
        builder.AddComponentReferenceCapture(4, reference => _theme = (MudThemeProvider)reference);
        builder.CloseComponent();

        // MudBlazor needs these hosts in the tree for popovers, menus, dialogs and snackbars,
        // including the dialogs opened by OpenSettingsDialog and OpenAboutSolvelia.
        builder.OpenComponent<MudPopoverProvider>(5);
        builder.CloseComponent();
        builder.OpenComponent<MudDialogProvider>(6);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(7);
        builder.CloseComponent();
        builder.OpenComponent<GlobalCommandSnackbarProvider>(8);
        builder.CloseComponent();
        builder.OpenComponent<DialogCommandProvider>(9);
        builder.CloseComponent();
        builder.OpenComponent<JsApiCommandProvider>(10);
        builder.CloseComponent();
        // The consumers of the File and Tools menus' commands; a region keeps the numbering above.
        builder.OpenRegion(10);
        builder.OpenComponent<Http.Commands.SaveRequestConsumer>(0);
        builder.CloseComponent();
        builder.OpenComponent<Http.Commands.SaveResponseConsumer>(1);
        builder.CloseComponent();
        builder.OpenComponent<Http.Commands.ImportRequestConsumer>(2);
        builder.CloseComponent();
        builder.OpenComponent<Collections.Commands.ImportPostmanCollectionConsumer>(3);
        builder.CloseComponent();
        builder.OpenComponent<Collections.Commands.ImportBrunoCollectionConsumer>(4);
        builder.CloseComponent();
        builder.CloseRegion();
        // Provides key-code handling for Fluent UI components in the rest of the layout.
        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentKeyCodeProvider>(11);
        builder.CloseComponent();

        // The layout holds four children in order: app bar, drawer, main content and keyboard
        // shortcuts.
        builder.OpenComponent<MudLayout>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudAppBar>(0);
            layout.AddComponentParameter(1, "Class", "pl-4");
            layout.AddComponentParameter(2, "Style", "border-bottom-left-radius:3em;box-shadow:1px 1px 4px 0px var(--mud-palette-primary);border-bottom-right-radius:1.5em;");
            layout.AddAttribute(3, "ChildContent", (RenderFragment)(appBar =>
            {
                appBar.OpenComponent<SolveliaStack>(0);
                appBar.AddComponentParameter(1, "Row", true);
                appBar.AddComponentParameter(2, "Class", "w-100");
                appBar.AddComponentParameter(3, "AlignItems", AlignItems.Center);
                appBar.AddComponentParameter(4, "Spacing", 3);
                appBar.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    // Both the tooltip and the button are disabled while on the home page.
                    // IsOnHomePage is evaluated on each render, which OnLocationChanged triggers
                    // after navigation.
                    stack.OpenComponent<MudTooltip>(0);
                    stack.AddComponentParameter(1, "Text", "Back to Requests");
                    stack.AddComponentParameter(2, "Disabled", IsOnHomePage);
                    stack.AddAttribute(3, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(0);
                        tooltip.AddComponentParameter(1, "Icon", SolveliaIcons.Home);
                        tooltip.AddComponentParameter(2, "Color", Color.Secondary);
                        tooltip.AddComponentParameter(3, "Class", "mb-1");
                        tooltip.AddComponentParameter(4, "Disabled", IsOnHomePage);
                        tooltip.AddComponentParameter(5, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToHome));
                        tooltip.CloseComponent();
                    }));
                    stack.CloseComponent();

                    // Opens on right click, with the "Solvelia" title as its activator, and drops
                    // down from the title's bottom-left corner.
                    stack.OpenComponent<MudMenu>(4);
                    stack.AddComponentParameter(5, "ActivationEvent", MudBlazor.MouseEvent.RightClick);
                    stack.AddComponentParameter(6, "AnchorOrigin", Origin.BottomLeft);
                    stack.AddComponentParameter(7, "TransformOrigin", Origin.TopLeft);
                    stack.AddComponentParameter(8, "Dense", true);
                    stack.AddComponentParameter(9, "ListClass", "pa-1");
                    stack.AddAttribute(10, "ActivatorContent", (RenderFragment)(activator =>
                    {
                        activator.OpenComponent<MudText>(0);
                        activator.AddComponentParameter(1, "Class", "app-header-font");
                        activator.AddComponentParameter(2, "Typo", Typo.h5);
                        activator.AddComponentParameter(3, "Style", "cursor: pointer;");
                        activator.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Solvelia")));
                        activator.CloseComponent();
                    }));
                    stack.AddAttribute(11, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.OpenComponent<MudMenuItem>(0);
                        menu.AddComponentParameter(1, "Class", "rounded");
                        menu.AddComponentParameter(2, "Icon", SolveliaIcons.About);
                        menu.AddComponentParameter(3, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, OpenAboutSolvelia));
                        menu.AddAttribute(4, "ChildContent", (RenderFragment)(item => item.AddContent(0, "About")));
                        menu.CloseComponent();

                        menu.OpenComponent<MudMenuItem>(5);
                        menu.AddComponentParameter(6, "Class", "rounded");
                        menu.AddComponentParameter(7, "Icon", SolveliaIcons.Settings);
                        menu.AddComponentParameter(8, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, OpenSettingsDialog));
                        menu.AddAttribute(9, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Settings")));
                        menu.CloseComponent();

                        menu.OpenComponent<MudMenuItem>(10);
                        menu.AddComponentParameter(11, "Class", "rounded");
                        menu.AddComponentParameter(12, "Icon", SolveliaIcons.Bug);
                        menu.AddComponentParameter(13, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, OpenReportIssue));
                        menu.AddAttribute(14, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Report Issue")));
                        menu.CloseComponent();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MenuBar>(12);
                    stack.CloseComponent();
                    stack.OpenComponent<SolveliaSpacer>(13);
                    stack.CloseComponent();
                    stack.OpenComponent<HttpRequestTabs>(14);
                    stack.CloseComponent();
                }));
                appBar.CloseComponent();
            }));
            layout.CloseComponent();

            // The Mini variant stays visible as a narrow strip when closed; Open is bound two-way
            // to AppState.SideBarOpen.
            layout.OpenComponent<MudDrawer>(4);
            layout.AddComponentParameter(5, "Variant", DrawerVariant.Mini);
            layout.AddComponentParameter(6, "Style", "overflow: hidden;");
            layout.AddComponentParameter(7, "Open", AppState.SideBarOpen);
            layout.AddComponentParameter(8, "OpenChanged",
                EventCallback.Factory.Create<bool>(this, value => AppState.SideBarOpen = value));
            layout.AddAttribute(9, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<ContextPanel>(0);
                drawer.AddComponentParameter(1, "IsDarkMode", AppState.IsDarkMode);
                drawer.AddComponentParameter(2, "DrawerBackgroundColor", _backgroundColor);
                // Toggling goes through AppState so the drawer's Open value, the resizer class and
                // GetWidth all read the same flag.
                drawer.AddComponentParameter(3, "DrawerToggled",
                    EventCallback.Factory.Create(this, () => AppState.ToggleSideBar()));
                // Flips the flag on AppState; on the next render the theme provider and
                // ContextPanel receive the new value as a parameter.
                drawer.AddComponentParameter(4, "DarkModeToggled",
                    EventCallback.Factory.Create(this, () => { AppState.IsDarkMode = !AppState.IsDarkMode; }));
                drawer.AddComponentReferenceCapture(5, reference => _contextPanel = (ContextPanel)reference);
                drawer.CloseComponent();

                drawer.OpenElement(6, "div");
                // The class is "resizer " while the sidebar is open and "resizer d-none" when
                // closed, which hides the handle.
                drawer.AddAttribute(7, "class", "resizer " + (!AppState.SideBarOpen ? "d-none" : ""));
                drawer.CloseElement();
            }));
            layout.CloseComponent();

            layout.OpenComponent<MudMainContent>(10);
            layout.AddComponentParameter(11, "Class", " pl-2 pr-0");
            layout.AddComponentParameter(12, "Style", "max-height:100dvh;max-width:100vw;overflow:hidden;");
            layout.AddAttribute(13, "ChildContent", (RenderFragment)(main =>
            {
                main.OpenComponent<MudContainer>(0);
                main.AddComponentParameter(1, "Class", "px-0 mud-width-full");
                main.AddComponentParameter(2, "MaxWidth", MaxWidth.ExtraLarge);
                main.AddComponentParameter(3, "Style", "height:94vh;overflow:hidden;");
                // Body is the routed page, kept inside a 94vh container with overflow hidden.
                main.AddAttribute(4, "ChildContent", (RenderFragment)(container => container.AddContent(0, Body)));
                main.CloseComponent();
            }));
            layout.CloseComponent();

            // Each shortcut callback maps to a handler in this class or to a panel method on
            // _contextPanel; the panel calls are wrapped in Func<Task> so the asynchronous
            // Factory.Create overload is chosen.
            layout.OpenComponent<KeyboardShortcuts>(14);
            layout.AddComponentParameter(15, "OnOpenSettings",
                EventCallback.Factory.Create(this, OpenSettingsDialog));
            layout.AddComponentParameter(16, "OnOpenHistory",
                EventCallback.Factory.Create(this, new Func<Task>(() => _contextPanel?.OpenHistoryPanel())));
            layout.AddComponentParameter(17, "OnOpenCollections",
                EventCallback.Factory.Create(this, new Func<Task>(() => _contextPanel?.OpenCollectionsPanel())));
            layout.AddComponentParameter(18, "OnOpenVariables",
                EventCallback.Factory.Create(this, new Func<Task>(() => _contextPanel?.OpenVariablesPanel())));
            layout.AddComponentParameter(19, "OnGoToRequests",
                EventCallback.Factory.Create(this, NavigateToHome));
            layout.AddComponentParameter(20, "OnGoToMockServer",
                EventCallback.Factory.Create(this, NavigateToMockServer));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every subscription here has a matching removal in Dispose; a new one needs both.
    /// </summary>
    protected override void OnInitialized()
    {
        AppState.OnDarkModeChanged += HandleDarkModeChange;
        AppState.OnActiveEnvironmentChanged += HandleActiveEnvironmentChanged;
        VariableState.StateChanged += HandleVariableStateChanged;
        PluginState.StateChanged += OnPluginStateChanged;
        
        // Subscribe to navigation to detect when we're on the homepage again
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    /// <summary>
    /// Only forces a re-render so IsOnHomePage is evaluated again for the new URI.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Trigger UI refresh to show/hide the home button based on current page
        StateHasChanged();
    }

    /// <summary>
    /// Blazor runs this before OnAfterRenderAsync, so AppState has the captured theme provider
    /// before the async first-render work starts.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            AppState.SetThemeProvider(_theme);
        }

        base.OnAfterRender(firstRender);
    }

    /// <summary>
    /// The first-render steps run in order: app initialization, color mode, environment restore,
    /// plugin initialization, asset loading and splash hiding. Plugin initialization comes before
    /// asset loading, so the loader sees the plugins it produced.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Initialize async services before any storage operations
            await AppInitializer.InitializeAsync();
        }

        if (firstRender)
        {
            await AppState.SetSystemColorMode();
            
            // Restore the last active environment if it still exists
            if (!_hasRestoredEnvironment && VariableState.Environments.Count > 0)
            {
                RestoreLastActiveEnvironment();
                _hasRestoredEnvironment = true;
            }
        }

        // Initialize plugins on first render
        if (firstRender && !_pluginLoadingStarted && !PluginState.PluginsLoaded)
        {
            _pluginLoadingStarted = true;
            await InitializePluginsAsync();
        }
        
        // Load assets whenever plugins are loaded but assets haven't been injected yet
        // This handles both initial load and delayed initialization
        if (!_assetsLoaded)
        {
            await LoadAllPluginAssetsAsync();
            _assetsLoaded = true;
            StateHasChanged(); // Re-render with plugin content
        }

        // Hide splash screen after Blazor initialization
        if (firstRender)
        {
            try
            {
                // Small delay to ensure first paint includes themed background
                await Task.Delay(500);
                await JS.InvokeVoidAsync("solveliaSplash.hide");
            }
            catch
            {
                // Ignore errors if splash screen script is not available
            }
        }

        await base.OnAfterRenderAsync(firstRender);

    }

    /// <summary>
    /// Sets the global Monaco theme to "vs-dark" or "vs". Being async void, it has no caller that
    /// could observe an exception, so failures are logged as warnings here.
    /// </summary>
    protected async void HandleDarkModeChange(bool isDarkMode)
    {
        try
        {
            await BlazorMonaco.Editor.Global.SetTheme(JS, isDarkMode ? "vs-dark" : "vs");
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to set Monaco editor theme");
        }
    }

    /// <summary>
    /// Awaits dialog.Result, so the returned task completes only when the Settings dialog closes.
    /// Escape closes it and the width is capped at Large.
    /// </summary>
    protected async Task OpenSettingsDialog()
    {
        DialogOptions dialogOptions = new()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Large
        };
        var dialog = await DialogService.ShowAsync<SettingsDialog>("Settings", dialogOptions);
        var result = await dialog.Result;
    }

    /// <summary>
    /// Same pattern as the Settings dialog with a Small width cap; the task completes when the
    /// About dialog closes.
    /// </summary>
    protected async Task OpenAboutSolvelia()
    {
        DialogOptions dialogOptions = new()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Small
        };
        var dialog = await DialogService.ShowAsync<AboutSolvelia>("About", dialogOptions);
        var result = await dialog.Result;
    }

    /// <summary>
    /// Opens the URL held in AppConfiguration through the link service rather than navigating
    /// inside the app.
    /// </summary>
    protected async Task OpenReportIssue()
    {
        await LinkOpenService.OpenLinkAsync(AppConfig.ReportIssueUrl);
    }

    /// <summary>
    /// Persists each change of the active environment so RestoreLastActiveEnvironment can reselect
    /// it on a later start.
    /// </summary>
    private void HandleActiveEnvironmentChanged(string environment)
    {
        Settings.LastActiveEnvironment = environment;
    }

    private void HandleVariableStateChanged()
    {
        // Only validate the active environment once the initial restore is done
        // This prevents the race condition where environments load after OnInitialized
        if (_hasRestoredEnvironment)
        {
            ValidateCurrentEnvironment();
            return;
        }
        
        // If we haven't restored yet but environments loaded, try to restore now.
        // This handles the race condition on cold start where Environments may not
        // be populated when OnAfterRenderAsync runs but loads shortly after.
        RestoreLastActiveEnvironment();
        // The flag is set even when nothing was restored, so later variable changes only validate
        // the current environment and never reapply an old saved name.
        _hasRestoredEnvironment = true;
    }

    /// <summary>
    /// Clears both the active environment and the saved setting when the active name is no longer
    /// among the environment names. For example, active "Staging" with environments "Dev" and
    /// "Prod" clears both. A blank active name returns early.
    /// </summary>
    private void ValidateCurrentEnvironment()
    {
        var currentEnv = AppState.ActiveEnvironment;
        if (string.IsNullOrWhiteSpace(currentEnv))
            return;

        // List.Contains uses default string equality, so the name must match exactly, including
        // case.
        var envNames = VariableState.Environments.Select(e => e.Name).ToList();
        if (!envNames.Contains(currentEnv))
        {
            // Current environment no longer exists - clear it
            AppState.ActiveEnvironment = null;
            Settings.LastActiveEnvironment = null;
        }
    }

    /// <summary>
    /// Reselects the saved environment only if an environment with exactly that name still exists;
    /// a blank saved name does nothing, and an unmatched one clears the setting.
    /// </summary>
    private void RestoreLastActiveEnvironment()
    {
        var lastActive = Settings.LastActiveEnvironment;
        if (string.IsNullOrWhiteSpace(lastActive))
            return;

        var envNames = VariableState.Environments.Select(e => e.Name).ToList();
        if (envNames.Contains(lastActive))
        {
            AppState.ActiveEnvironment = lastActive;
        }
        else
        {
            // Last active environment was deleted - clear the setting
            Settings.LastActiveEnvironment = null;
        }
    }

    /// <summary>
    /// Assets are loaded one plugin at a time, in EnabledPlugins order. A failure in one plugin is
    /// logged, and the others and the rest of OnAfterRenderAsync still run.
    /// </summary>
    private async Task LoadAllPluginAssetsAsync()
    {
        foreach (var plugin in PluginState.EnabledPlugins)
        {
            try
            {
                await PluginLoader.LoadPluginAssetsAsync(plugin);
            }
            catch (Exception ex)
            {
                // Manifest is read with ?. so a plugin without a manifest is still logged, with a
                // null name.
                Logger.LogError(ex, "Failed to load the assets of plugin {Plugin}", plugin.Manifest?.Name);
            }
        }
    }

    /// <summary>
    /// A custom plugin directory is passed only when the setting is non-blank and the directory
    /// exists on disk; otherwise null is passed. InitializePluginsAsync runs before LoadStateAsync.
    /// Any exception from either step, or from reading settings, is logged and not rethrown.
    /// </summary>
    private async Task InitializePluginsAsync()
    {
        try
        {
            // Get plugin settings for custom directory
            var pluginSettings = SettingsProvider.GetSettings<PluginSettings>();
            var customDir = !string.IsNullOrWhiteSpace(pluginSettings?.CustomPluginDirectory)
                && Directory.Exists(pluginSettings.CustomPluginDirectory)
                ? pluginSettings.CustomPluginDirectory
                : null;

            await PluginState.InitializePluginsAsync(customDir);

            await PluginState.LoadStateAsync();
        }
        catch (Exception ex)
        {
            // Plugin loading should not break the app
            Logger.LogError(ex, "Failed to initialize plugins");
        }
    }
    
    /// <summary>
    /// Resetting the flag makes the next OnAfterRenderAsync load assets again for the enabled
    /// plugins. InvokeAsync puts the re-render on the renderer's context, since the event may be
    /// raised elsewhere.
    /// </summary>
    private void OnPluginStateChanged(object? sender, EventArgs e)
    {
        _assetsLoaded = false;
        InvokeAsync(StateHasChanged);
    }

    private void NavigateToHome()
    {
        // Use forceLoad: false for client-side navigation to preserve SPA state
        NavigationManager.NavigateTo("/", forceLoad: false, replace: false);
    }

    private void NavigateToMockServer()
    {
        // Client-side navigation to the mock server page, pushing a history entry like
        // NavigateToHome.
        NavigationManager.NavigateTo("/mock-server", forceLoad: false, replace: false);
    }

    /// <summary>
    /// Removes all five handlers added in OnInitialized; otherwise a service that outlives the
    /// layout would keep calling into a disposed component.
    /// </summary>
    public void Dispose()
    {
        AppState.OnDarkModeChanged -= HandleDarkModeChange;
        AppState.OnActiveEnvironmentChanged -= HandleActiveEnvironmentChanged;
        VariableState.StateChanged -= HandleVariableStateChanged;
        PluginState.StateChanged -= OnPluginStateChanged;
        NavigationManager.LocationChanged -= OnLocationChanged;
    }
}
