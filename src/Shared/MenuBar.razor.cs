/*
 * Builds the application's top menu bar (File, Edit, Tools, and an update badge) as a hand-written
 * Blazor render tree and routes each menu click to a handler. The handlers open MudBlazor dialogs,
 * change the shared app, variable, collection, history and plugin state, or publish commands on
 * the message bus for other components to carry out. In OnInitialized the component subscribes to
 * change events from the app, variable, plugin and settings state and to the message bus, and it
 * re-renders when they fire. Dispose removes exactly those subscriptions, so the two methods must
 * be kept in step.
 */
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Mythetech.Framework.Components.Secrets;
using Mythetech.Framework.Desktop.Updates;
using Mythetech.Framework.Desktop.Updates.Components;
using Mythetech.Framework.Desktop.Updates.Events;
using Mythetech.Framework.Infrastructure.Files;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Mcp.Components;
using Mythetech.Framework.Infrastructure.Plugins;
using Mythetech.Framework.Infrastructure.Plugins.Components;
using MudBlazor;
using Solvelia.Components.Collections;
using Solvelia.Components.Collections.Commands;
using Solvelia.Components.Http.Commands;
using Solvelia.Components.Http.Models;
using Solvelia.Components.History;
using Solvelia.Components.Services;
using Solvelia.Components.Settings;
using Solvelia.Components.Theme;
using Solvelia.Components.Variables;
using System.Text.Json;

namespace Solvelia.Components.Shared;

/// <summary>
/// Implements IConsumer&lt;UpdateAvailable&gt; so the message bus can notify it when an update is
/// found. It implements IDisposable so its event handlers are detached when the component leaves
/// the page.
/// </summary>
public class MenuBar : ComponentBase, IDisposable, IConsumer<UpdateAvailable>
{
    /// <summary>
    /// SVG path markup used as icons for the plugin entries; the built-in SolveliaIcons set is used
    /// everywhere else.
    /// </summary>
    private const string DefaultPluginIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20.5 11H19V7c0-1.1-.9-2-2-2h-4V3.5C13 2.12 11.88 1 10.5 1S8 2.12 8 3.5V5H4c-1.1 0-1.99.9-1.99 2v3.8H3.5c1.49 0 2.7 1.21 2.7 2.7s-1.21 2.7-2.7 2.7H2V20c0 1.1.9 2 2 2h3.8v-1.5c0-1.49 1.21-2.7 2.7-2.7 1.49 0 2.7 1.21 2.7 2.7V22H17c1.1 0 2-.9 2-2v-4h1.5c1.38 0 2.5-1.12 2.5-2.5S21.88 11 20.5 11z\"/>";
    private const string AboutPluginIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
    private const string DisablePluginIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zM4 12c0-4.42 3.58-8 8-8 1.85 0 3.55.63 4.9 1.69L5.69 16.9C4.63 15.55 4 13.85 4 12zm8 8c-1.85 0-3.55-.63-4.9-1.69L18.31 7.1C19.37 8.45 20 10.15 20 12c0 4.42-3.58 8-8 8z\"/>";
    private const string EnablePluginIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string ViewPluginsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 8h4V4H4v4zm6 12h4v-4h-4v4zm-6 0h4v-4H4v4zm0-6h4v-4H4v4zm6 0h4v-4h-4v4zm6-10v4h4V4h-4zm-6 4h4V4h-4v4zm6 6h4v-4h-4v4zm0 6h4v-4h-4v4z\"/>";
    private const string ImportPluginIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16h6v-6h4l-7-7-7 7h4zm-4 2h14v2H5z\"/>";
    private const string UpdateIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 1.01L7 1c-1.1 0-2 .9-2 2v18c0 1.1.9 2 2 2h10c1.1 0 2-.9 2-2V3c0-1.1-.9-1.99-2-1.99zM17 19H7V5h10v14zm-1-6h-3V8h-2v5H8l4 4 4-4z\"/>";

    [Inject]
    protected SolveliaAppState AppState { get; set; }

    [Inject]
    protected Solvelia.Components.Collections.ICollectionsService CollectionsService { get; set; }

    [Inject]
    protected VariableState VariableState { get; set; }

    [Inject]
    protected IHistoryService HistoryService { get; set; }

    [Inject]
    protected IDialogService DialogService { get; set; }

    [Inject]
    protected ISnackbar Snackbar { get; set; }

    [Inject]
    protected IJsApiService JsApiService { get; set; }

    [Inject]
    protected ILogger<MenuBar> Logger { get; set; }

    [Inject]
    protected IMessageBus MessageBus { get; set; }

    [Inject]
    protected PluginState PluginState { get; set; }

    [Inject]
    protected SettingsState Settings { get; set; }

    [Inject]
    protected PluginLoader PluginLoader { get; set; }

    [Inject]
    protected PluginContext PluginContext { get; set; }

    [Inject]
    protected IFileOpenService FileOpenService { get; set; }

    [Inject]
    protected ICurlGenerator CurlGenerator { get; set; }

    [Inject]
    protected IUpdateService UpdateService { get; set; }

    /// <summary>
    /// Cached environment names that the Environments submenu reads while rendering.
    /// LoadEnvironments rebuilds the list from VariableState each time that state changes.
    /// </summary>
    private List<string> AvailableEnvironments = new();

    /// <summary>
    /// Wraps all menus in a horizontal SolveliaStack with centred items; RenderMenus supplies its
    /// child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 2);
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderMenus);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each top menu gets its own sequence number, and RenderTopMenu opens a region with it, so
    /// every helper can reuse sequence numbers from 0 inside its own region.
    /// </summary>
    private void RenderMenus(RenderTreeBuilder builder)
    {
        RenderTopMenu(builder, 0, "File", RenderFileMenu);
        RenderTopMenu(builder, 1, "Edit", RenderEditMenu);
        RenderTopMenu(builder, 2, "Tools", RenderToolsMenu);

        // The update badge is rendered only while the update service reports an update, and it
        // disappears on the next render once AvailableUpdate is null again. Consume triggers that
        // re-render when an UpdateAvailable message arrives.
        if (UpdateService.AvailableUpdate != null)
        {
            builder.OpenComponent<MudBadge>(3);
            builder.AddComponentParameter(4, "Color", Color.Primary);
            builder.AddComponentParameter(5, "Dot", true);
            builder.AddComponentParameter(6, "Overlap", true);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<SolveliaIconButton>(0);
                content.AddComponentParameter(1, "Icon", UpdateIcon);
                content.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, HandleOpenUpdates));
                content.AddComponentParameter(3, "Size", Size.Small);
                // Reads TargetVersion on every render, so the tooltip follows whatever update the
                // service currently holds.
                content.AddComponentParameter(4, "Tooltip", $"Update available: v{UpdateService.AvailableUpdate.TargetVersion}");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Save Response is disabled when the active tab has no response, including when there is no
    /// active tab at all, because the null-conditional then yields null.
    /// </summary>
    private void RenderFileMenu(RenderTreeBuilder builder)
    {
        RenderMenuItem(builder, 0, "New Request", SolveliaIcons.Add, Callback(HandleNewRequest));
        RenderMenuItem(builder, 1, "Save Request", SolveliaIcons.Export, Callback(HandleSaveRequestToFile));
        RenderMenuItem(builder, 2, "Import Request", SolveliaIcons.UrlImport, Callback(HandleImportRequest));
        RenderDivider(builder, 3);
        // A true value disables the item; a false value is passed explicitly rather than left
        // unset.
        RenderMenuItem(builder, 4, "Save Response", SolveliaIcons.Export, Callback(HandleSaveResponse), AppState.Active?.Response == null);
    }

    private void RenderEditMenu(RenderTreeBuilder builder)
    {
        RenderMenuItem(builder, 0, "Format Request", SolveliaIcons.FormatIndent, Callback(HandleFormatRequest));
    }

    /// <summary>
    /// Builds nested flyouts for cURL, History, Collections and Variables, then Secret Manager, the
    /// MCP items, and the Plugins submenu only when plugins are active.
    /// </summary>
    private void RenderToolsMenu(RenderTreeBuilder builder)
    {
        // The lambdas passed here become RenderFragments, so each submenu's items are built only
        // when MudMenu renders its child content.
        RenderSubMenu(builder, 0, "cURL", SolveliaIcons.Code, items =>
        {
            RenderMenuItem(items, 0, "Import request from cURL", SolveliaIcons.UrlImport, Callback(HandleImportFromCurl));
            RenderMenuItem(items, 1, "Export request as cURL", SolveliaIcons.Export, Callback(HandleExportToCurl), AppState.Active?.Request == null);
        });

        RenderSubMenu(builder, 1, "History", SolveliaIcons.History, items =>
        {
            RenderMenuItem(items, 0, "Export last request as HAR", SolveliaIcons.Export, Callback(HandleExportLastRequestToHar), AppState.Active?.Response == null);
            RenderMenuItem(items, 1, "Export all as HAR", SolveliaIcons.Export, Callback(HandleExportAllToHar));
            RenderDivider(items, 2);
            RenderMenuItem(items, 3, "Clear", SolveliaIcons.DeleteHistory, Callback(HandleClearHistory));
        });

        RenderSubMenu(builder, 2, "Collections", SolveliaIcons.Collections, items =>
        {
            RenderMenuItem(items, 0, "Create new", SolveliaIcons.AddCollection, Callback(HandleCreateCollection));
            RenderSubMenu(items, 1, "Import from", SolveliaIcons.UrlImport, imports =>
            {
                RenderMenuItem(imports, 0, "OpenAPI", SolveliaIcons.UrlImport, Callback(HandleImportFromOpenApi));
                RenderMenuItem(imports, 1, "Postman Collection", SolveliaIcons.UrlImport, Callback(HandleImportPostmanCollection));
                RenderMenuItem(imports, 2, "Bruno Collection", SolveliaIcons.UrlImport, Callback(HandleImportBrunoCollection));
            });
            RenderMenuItem(items, 2, "Export to JSON", SolveliaIcons.Export, Callback(HandleExportToJson));
        });

        // RenderVariablesMenu is passed as a method group because it already has the
        // RenderFragment signature.
        RenderSubMenu(builder, 3, "Variables", SolveliaIcons.Variables, RenderVariablesMenu);
        RenderDivider(builder, 4);
        RenderMenuItem(builder, 5, "Secret Manager", SolveliaIcons.Secrets, Callback(HandleOpenSecretManager));
        RenderDivider(builder, 6);

        // McpMenuItems renders its own menu entries, and this component passes it no parameters.
        builder.OpenComponent<McpMenuItems>(7);
        builder.CloseComponent();

        // Hiding the whole Plugins submenu when PluginsActive is false also removes View Plugins
        // and Import Plugin. The divider before it is skipped too, so the menu does not end on a
        // separator.
        if (PluginState.PluginsActive)
        {
            RenderDivider(builder, 8);
            RenderSubMenu(builder, 9, "Plugins", SolveliaIcons.Plugins, RenderPluginsMenu);
        }
    }

    /// <summary>
    /// Environment-related items use "rounded-lg" instead of the default "rounded" class so they
    /// match the styling of the environment list.
    /// </summary>
    private void RenderVariablesMenu(RenderTreeBuilder builder)
    {
        RenderMenuItem(builder, 0, "Add Environment", SolveliaIcons.Add, Callback(HandleAddEnvironment), cssClass: "rounded-lg");
        RenderMenuItem(builder, 1, "Add Variable", SolveliaIcons.Add, Callback(HandleAddVariable), cssClass: "rounded-lg");
        RenderDivider(builder, 2);
        RenderSubMenu(builder, 3, "Environments", SolveliaIcons.Environment, RenderEnvironmentItems);
    }

    /// <summary>
    /// Lists "None" followed by every cached environment, and highlights the one that matches
    /// AppState.ActiveEnvironment.
    /// </summary>
    private void RenderEnvironmentItems(RenderTreeBuilder builder)
    {
        // "None" clears the active environment by setting it to null. It is highlighted when the
        // active environment is null or empty.
        RenderMenuItem(builder, 0, "None", null, Callback(() => AppState.ActiveEnvironment = null),
            cssClass: EnvironmentItemClass(string.IsNullOrEmpty(AppState.ActiveEnvironment)));

        // Each lambda captures its own loop variable, so clicking "staging" sets exactly "staging"
        // even though the items are built in a loop.
        foreach (var env in AvailableEnvironments)
        {
            RenderMenuItem(builder, 1, env, null, Callback(() => AppState.ActiveEnvironment = env),
                cssClass: EnvironmentItemClass(env.Equals(AppState.ActiveEnvironment)));
        }
    }

    /// <summary>
    /// For example, true gives "list-item-active rounded-lg" and false gives " rounded-lg", a
    /// leading space that is harmless in a class attribute.
    /// </summary>
    private static string EnvironmentItemClass(bool active)
    {
        return (active ? "list-item-active" : "") + " rounded-lg";
    }

    /// <summary>
    /// Renders one hover-activated flyout per registered plugin, then a divider only if at least
    /// one plugin exists, then the View and Import entries that are always present.
    /// </summary>
    private void RenderPluginsMenu(RenderTreeBuilder builder)
    {
        foreach (var plugin in PluginState.Plugins)
        {
            builder.OpenComponent<MudMenu>(0);
            builder.AddComponentParameter(1, "ActivationEvent", MouseEvent.MouseOver);
            // The cast to Origin? matters because AnchorOrigin is a nullable parameter, and the
            // render tree matches parameter values by their runtime type.
            builder.AddComponentParameter(2, "AnchorOrigin", (Origin?)Origin.TopRight);
            builder.AddComponentParameter(3, "TransformOrigin", Origin.TopLeft);
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Label", plugin.Manifest?.Name);
            // Falls back to the default icon when the plugin has no manifest or its manifest has
            // no icon. In the same no-manifest case the label is null.
            builder.AddComponentParameter(6, "StartIcon", plugin.Manifest?.Icon ?? DefaultPluginIcon);
            builder.AddComponentParameter(7, "ListClass", "pa-1");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(items => RenderPluginItems(items, plugin)));
            builder.CloseComponent();
        }

        // Without this check, an empty plugin list would render a divider directly above View
        // Plugins.
        if (PluginState.Plugins.Any())
        {
            RenderDivider(builder, 9);
        }

        RenderMenuItem(builder, 10, "View Plugins", ViewPluginsIcon, Callback(HandleViewPlugins));
        RenderMenuItem(builder, 11, "Import Plugin...", ImportPluginIcon, Callback(HandleImportPlugin));
    }

    /// <summary>
    /// Each of the plugin's menu component types is rendered through PluginMenuItemsRenderer with
    /// the shared PluginContext. About and the enable/disable toggle follow, so every plugin flyout
    /// has at least these two items.
    /// </summary>
    private void RenderPluginItems(RenderTreeBuilder builder, PluginInfo plugin)
    {
        foreach (var menuType in plugin.MenuComponents)
        {
            builder.OpenComponent<PluginMenuItemsRenderer>(0);
            builder.AddComponentParameter(1, "MenuType", menuType);
            builder.AddComponentParameter(2, "ItemClass", "rounded");
            builder.AddComponentParameter(3, "PluginContext", PluginContext);
            builder.CloseComponent();
        }

        // The divider separates the plugin's own items from the built-in ones and is skipped when
        // the plugin contributes none.
        if (plugin.MenuComponents.Any())
        {
            RenderDivider(builder, 4);
        }

        RenderMenuItem(builder, 5, "About...", AboutPluginIcon, Callback(() => HandleAboutPlugin(plugin)));
        // The label and icon are chosen from IsEnabled at render time. HandleTogglePlugin reads
        // IsEnabled again when clicked, so the action follows the current state.
        RenderMenuItem(builder, 6, plugin.IsEnabled ? "Disable" : "Enable",
            plugin.IsEnabled ? DisablePluginIcon : EnablePluginIcon,
            Callback(() => HandleTogglePlugin(plugin)));
    }

    /// <summary>
    /// Renders a top-level MudMenu that opens on hover below a small text button showing the label.
    /// The items fragment is rendered inside the dropdown.
    /// </summary>
    private static void RenderTopMenu(RenderTreeBuilder builder, int sequence, string label, RenderFragment items)
    {
        // The region isolates this helper's internal sequence numbers from the caller's, so
        // several top menus can each use 0–7 internally without clashing in Blazor's diffing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "ActivationEvent", MouseEvent.MouseOver);
        builder.AddComponentParameter(2, "AnchorOrigin", (Origin?)Origin.BottomLeft);
        builder.AddComponentParameter(3, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "ListClass", "pa-1");
        // The activator is the clickable button. "text-transform-none" keeps the label in the case
        // it was given instead of MudBlazor's default button casing.
        builder.AddAttribute(6, "ActivatorContent", (RenderFragment)(activator =>
        {
            activator.OpenComponent<MudButton>(0);
            activator.AddComponentParameter(1, "Size", Size.Small);
            activator.AddComponentParameter(2, "Variant", Variant.Text);
            activator.AddComponentParameter(3, "Color", Color.Inherit);
            activator.AddComponentParameter(4, "Class", "text-transform-none");
            activator.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, label)));
            activator.CloseComponent();
        }));
        // Passed as an attribute rather than a component parameter because the value is already a
        // RenderFragment delegate.
        builder.AddAttribute(7, "ChildContent", items);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a nested MudMenu that shows as a labelled entry with an icon and opens its items as
    /// a flyout. It is wrapped in its own region for the same sequence-isolation reason as
    /// RenderTopMenu.
    /// </summary>
    private static void RenderSubMenu(RenderTreeBuilder builder, int sequence, string label, string icon, RenderFragment items)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "StartIcon", icon);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "ListClass", "pa-1");
        builder.AddAttribute(5, "ChildContent", items);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one MudMenuItem in its own region. The icon and the disabled flag are only set when
    /// supplied, so the component's defaults apply otherwise. The default class is "rounded".
    /// </summary>
    private static void RenderMenuItem(RenderTreeBuilder builder, int sequence, string label, string? icon,
        EventCallback<MouseEventArgs> onClick, bool? disabled = null, string cssClass = "rounded")
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenuItem>(0);
        builder.AddComponentParameter(1, "Class", cssClass);
        // A null icon, as used for environment entries, leaves the Icon parameter unset instead of
        // passing null.
        if (icon != null)
        {
            builder.AddComponentParameter(2, "Icon", icon);
        }
        builder.AddComponentParameter(3, "OnClick", onClick);
        // A null disabled leaves the parameter unset, so only the items that pass a value can be
        // disabled.
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(4, "Disabled", disabled.Value);
        }
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Unlike the other helpers it opens no region. A divider has no children, so the caller's
    /// sequence number is enough.
    /// </summary>
    private static void RenderDivider(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenComponent<MudDivider>(sequence);
        builder.CloseComponent();
    }

    /// <summary>
    /// Creating the callback with this as receiver makes Blazor re-render this component after the
    /// handler runs, so menus reflect the new state.
    /// </summary>
    private EventCallback<MouseEventArgs> Callback(Action handler)
    {
        return EventCallback.Factory.Create<MouseEventArgs>(this, handler);
    }

    /// <summary>
    /// The overload for async handlers. The re-render happens after the returned task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> Callback(Func<Task> handler)
    {
        return EventCallback.Factory.Create<MouseEventArgs>(this, handler);
    }

    /// <summary>
    /// Loads the environment names before the first render and then subscribes to every state
    /// source the menus read. Each subscription here has a matching removal in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        LoadEnvironments();
        AppState.OnActiveEnvironmentChanged += HandleEnvironmentChanged;
        VariableState.StateChanged += HandleStateChanged;
        PluginState.StateChanged += HandlePluginStateChanged;
        Settings.SettingsChanged += HandleSettingsStateChanged;
        // Registers this instance as a consumer so UpdateAvailable messages reach Consume.
        MessageBus.Subscribe(this);
    }

    /// <summary>
    /// Any settings change re-renders, since menu contents can depend on the current settings.
    /// </summary>
    private void HandleSettingsStateChanged(SettingsState s)
    {
        StateHasChanged();
    }

    private void HandlePluginStateChanged(object? sender, EventArgs args)
    {
        // Update menu when plugins are loaded/enabled/disabled
        StateHasChanged();
    }

    /// <summary>
    /// A variable change can add or remove environments, so the cached names are rebuilt, not just
    /// re-rendered.
    /// </summary>
    private void HandleStateChanged()
    {
        LoadEnvironments();
    }

    /// <summary>
    /// Projects environments to their names in VariableState order. Duplicate names would appear
    /// twice, and an empty collection leaves only "None".
    /// </summary>
    private void LoadEnvironments()
    {
        AvailableEnvironments = VariableState.Environments
            .Select(e => e.Name)
            .ToList();
        StateHasChanged();
    }

    /// <summary>
    /// The environment argument is unused; re-rendering is enough to move the highlight in the
    /// Environments list.
    /// </summary>
    private void HandleEnvironmentChanged(string environment)
    {
        StateHasChanged();
    }

    /// <summary>
    /// Removes the same handlers that OnInitialized added. Without this, the state objects would
    /// keep calling StateHasChanged on a component that is no longer rendered.
    /// </summary>
    public void Dispose()
    {
        AppState.OnActiveEnvironmentChanged -= HandleEnvironmentChanged;
        VariableState.StateChanged -= HandleStateChanged;
        PluginState.StateChanged -= HandlePluginStateChanged;
        Settings.SettingsChanged -= HandleSettingsStateChanged;
        MessageBus.Unsubscribe(this);
    }

    /// <summary>
    /// Uses InvokeAsync so the re-render runs on the component's dispatcher even if the bus
    /// delivers the message from another thread. This re-render is what makes the update badge
    /// appear.
    /// </summary>
    Task IConsumer<UpdateAvailable>.Consume(UpdateAvailable message)
    {
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The dialog is opened without parameters and its result is not awaited.
    /// </summary>
    private async Task HandleOpenUpdates()
    {
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraLarge
        };

        await DialogService.ShowAsync<UpdateProgressDialog>("Update Available", options);
    }

    /// <summary>
    /// Adds a blank request named "New Request" and makes it active, so the editor switches to it
    /// right away.
    /// </summary>
    private void HandleNewRequest()
    {
        var request = new SolveliaNetworkRequest()
        {
            Name = "New Request",
            Request = new()
        };

        AppState.AddNetworkRequest(request);
        // SetActive needs the Id of a request that was already added, so it must come after
        // AddNetworkRequest.
        AppState.SetActive(request.Id);
    }

    /// <summary>
    /// Pulls the current editor text into the active request, then publishes a SaveRequest command
    /// with the request's fields. Writing the file is left to whichever consumer handles that
    /// command.
    /// </summary>
    private async Task HandleSaveRequestToFile()
    {
        if (AppState.Active?.Request == null)
        {
            Snackbar.Add("No active request to save", Severity.Warning);
            return;
        }

        // Update request body from editor
        var request = AppState.Active.Request;
        // The editor may hold unsaved text that is not yet in RawBody, so the body is fetched
        // before the command is built.
        var (bodyContent, editorModel) = await AppState.RequestBodyContentAsync();
        
        // Only a non-empty raw body overwrites RawBody, and it does so directly on the active
        // request, so the change stays after saving. For other body types, or an empty editor, the
        // stored body is kept.
        if (request.BodyType == RequestBodyType.Raw && !string.IsNullOrEmpty(bodyContent))
        {
            request.RawBody = bodyContent;
        }

        // Maps the body type to the string the SaveRequest command carries. For example,
        // MultipartFormData becomes "multipart-form-data", and any type not listed falls back to
        // "raw".
        var bodyTypeString = request.BodyType switch
        {
            RequestBodyType.None => "none",
            RequestBodyType.Raw => "raw",
            RequestBodyType.FormData => "form-data",
            RequestBodyType.MultipartFormData => "multipart-form-data",
            RequestBodyType.Binary => "binary",
            _ => "raw"
        };

        // A missing Method is saved as "GET". The request Id is included so the saved file can be
        // linked back to this request.
        var command = new SaveRequest(
            request.Method?.Method ?? "GET",
            request.RequestUri,
            request.DisplayUri,
            request.QueryParameters,
            request.Headers,
            request.FormData,
            request.ContentType,
            request.RawBody,
            bodyTypeString,
            request.Timeout,
            request.RetryAttempts,
            request.Id
        );

        await MessageBus.PublishAsync(command);
    }

    /// <summary>
    /// Publishes an ImportRequest command with no data; the component that handles it does the
    /// importing.
    /// </summary>
    private async Task HandleImportRequest()
    {
        await MessageBus.PublishAsync(new ImportRequest());
    }

    /// <summary>
    /// Opens the cURL import dialog and, on confirmation, adds the parsed request as a new active
    /// tab named "Imported Request".
    /// </summary>
    private async Task HandleImportFromCurl()
    {
        // Open cURL import dialog
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraLarge
        };
        
        var dialog = await DialogService.ShowAsync<CurlImportDialog>("Import from cURL", options);
        var result = await dialog.Result;

        // A cancelled dialog, or a result whose data is not an HttpRequest, does nothing and shows
        // no message.
        if (result is not null && !result.Canceled)
        {
            if (result.Data is HttpRequest request)
            {
                var solveliaRequest = new SolveliaNetworkRequest()
                {
                    Name = "Imported Request",
                    Request = request,
                };

                AppState.AddNetworkRequest(solveliaRequest);
                AppState.SetActive(solveliaRequest.Id);
                
                Snackbar.Add("Successfully imported cURL command", Severity.Success);
            }
        }
    }

    /// <summary>
    /// Shows the active request as a cURL command, using the current editor text for raw bodies
    /// without changing the stored request.
    /// </summary>
    private async Task HandleExportToCurl()
    {
        if (AppState.Active?.Request == null)
        {
            Snackbar.Add("No active request to export", Severity.Warning);
            return;
        }

        // Update request body from editor
        var request = AppState.Active.Request;
        var (bodyContent, editorModel) = await AppState.RequestBodyContentAsync();
        
        // Create a copy to avoid modifying the original
        if (request.BodyType == RequestBodyType.Raw && !string.IsNullOrEmpty(bodyContent))
        {
            // Only the copy gets the editor text. For example, if RawBody holds "{}" and the
            // editor shows "{\"a\":1}", the dialog exports the latter while the tab keeps "{}".
            request = request.Copy();
            request.RawBody = bodyContent;
        }

        var parameters = new DialogParameters
        {
            { "Request", request }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraLarge
        };

        await DialogService.ShowAsync<CurlExportDialog>("Export as cURL", parameters, options);
    }

    /// <summary>
    /// Publishes a SaveResponse command with the active response's fields and the current UTC time
    /// as the save timestamp.
    /// </summary>
    private async Task HandleSaveResponse()
    {
        if (AppState.Active?.Response == null)
        {
            Snackbar.Add("No response to save", Severity.Warning);
            return;
        }

        var response = AppState.Active.Response;

        // Both HttpStatusCode and StatusCode are passed, along with the request headers that were
        // actually sent as well as the response headers.
        var command = new SaveResponse(
            response.HttpStatusCode,
            response.StatusCode,
            response.Duration,
            response.RequestSize,
            response.ResponseSize,
            response.Headers,
            response.ActualRequestHeaders,
            response.ResponseText,
            DateTimeOffset.UtcNow
        );

        await MessageBus.PublishAsync(command);
    }

    /// <summary>
    /// Only raises a trigger on AppState; the formatting is done by whatever listens for it.
    /// </summary>
    private void HandleFormatRequest()
    {
        AppState.TriggerFormatRequest();
    }

    /// <summary>
    /// Asks for confirmation first; on confirm it deletes all history records and reports success
    /// or logs the failure.
    /// </summary>
    private async Task HandleClearHistory()
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };
        var dialog = await DialogService.ShowAsync<DeleteHistoryDialog>("Delete History", options);
        var result = await dialog.Result;
        // Any exception from DeleteAllHistoryRecords is caught and logged, and an error snackbar
        // is shown, so a failed delete does not escape the click handler.
        if (!result.Canceled)
        {
            try
            {
                HistoryService.DeleteAllHistoryRecords();
                Snackbar.Add("Successfully deleted history", Severity.Success, opts =>
                {
                    opts.Icon = SolveliaIcons.History;
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error deleting history");
                Snackbar.Add("Error deleting history", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Builds a single HAR export from the active tab. Both a request and a response are required,
    /// because HAR entries need both.
    /// </summary>
    private async Task HandleExportLastRequestToHar()
    {
        if (AppState.Active?.Request == null || AppState.Active?.Response == null)
        {
            Snackbar.Add("No request with response to export", Severity.Warning);
            return;
        }

        // This record exists only for the export dialog and is not added to history. Its timestamp
        // is the moment of export, not when the request was sent.
        var record = new HistoryRecord
        {
            Timestamp = DateTimeOffset.UtcNow,
            HttpMethod = AppState.Active.Request.Method,
            RequestUri = AppState.Active.Request.RequestUri,
            StatusCode = AppState.Active.Response.HttpStatusCode,
            Request = AppState.Active.Request,
            Response = AppState.Active.Response
        };

        var parameters = new DialogParameters
        {
            { "Records", new List<HistoryRecord> { record } }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraExtraLarge
        };

        await DialogService.ShowAsync<HarExportDialog>("Export as HAR", parameters, options);
    }

    /// <summary>
    /// Exports every history record that has a stored response. It warns when history is empty, or
    /// when no record has response data because content saving is off.
    /// </summary>
    private async Task HandleExportAllToHar()
    {
        var allHistory = HistoryService.GetHistory();
        if (allHistory == null || !allHistory.Any())
        {
            Snackbar.Add("No history to export", Severity.Warning);
            return;
        }

        // Filter out records without response data (can't export to HAR)
        var exportableRecords = allHistory
            .Where(r => r.Response != null)
            .ToList();

        // For example, 5 history records of which 2 kept their response export 2 entries. If none
        // kept one, the user is told to enable content saving.
        if (!exportableRecords.Any())
        {
            Snackbar.Add("No history records with response data. Enable 'Save HTTP Content' in settings to capture full request/response data.", Severity.Warning);
            return;
        }

        var parameters = new DialogParameters
        {
            { "Records", exportableRecords }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraExtraLarge
        };

        await DialogService.ShowAsync<HarExportDialog>("Export as HAR", parameters, options);
    }

    /// <summary>
    /// Creates a collection named "Untitled" each time. Calling it twice gives two collections with
    /// the same name.
    /// </summary>
    private void HandleCreateCollection()
    {
        CollectionsService.CreateCollection("Untitled");
        Snackbar.Add("Created collection", Severity.Success, opts =>
        {
            opts.SuccessIcon = SolveliaIcons.Collection;
        });
    }

    /// <summary>
    /// Opens the OpenAPI import dialog and stores the returned collection.
    /// </summary>
    private async Task HandleImportFromOpenApi()
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var dialog = await DialogService.ShowAsync<ImportDialog>("Open API Import", options);


        var result = await dialog.Result;
        if (!result.Canceled)
        {
            // The imported collection is stored with UpdateCollection. Anything other than a
            // Collection in the result is ignored silently.
            if (result.Data is Collection collection)
            {
                CollectionsService.UpdateCollection(collection);
                Snackbar.Add("Imported from OpenAPI", Severity.Success, opts =>
                {
                    opts.SuccessIcon = SolveliaIcons.UrlImport;
                });
            }
        }
    }

    /// <summary>
    /// Like the Bruno import below, this only publishes a command; file picking and parsing happen
    /// wherever that command is consumed.
    /// </summary>
    private async Task HandleImportPostmanCollection()
    {
        await MessageBus.PublishAsync(new ImportPostmanCollection());
    }

    private async Task HandleImportBrunoCollection()
    {
        await MessageBus.PublishAsync(new ImportBrunoCollection());
    }

    /// <summary>
    /// Serializes every collection as indented JSON and copies it to the clipboard; nothing is
    /// written to disk.
    /// </summary>
    private async Task HandleExportToJson()
    {
        try
        {
            var collections = CollectionsService.GetCollections();
            if (collections.Count == 0)
            {
                Snackbar.Add("No collections to export", Severity.Warning);
                return;
            }

            // Exceptions from serialization or from the clipboard call are caught below, logged,
            // and reported in a snackbar.
            var json = System.Text.Json.JsonSerializer.Serialize(collections, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            await JsApiService.CopyToClipboardAsync(json);
            Snackbar.Add("Collections exported to JSON (copied to clipboard)", Severity.Success, opts =>
            {
                opts.SuccessIcon = SolveliaIcons.Collection;
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error exporting collections");
            Snackbar.Add("Error exporting collections", Severity.Error);
        }
    }

    /// <summary>
    /// Prompts for a name and creates the environment. Blank or whitespace-only names, or a
    /// cancelled dialog, do nothing.
    /// </summary>
    private async Task HandleAddEnvironment()
    {
        var parameters = new DialogParameters
        {
            { "Label", "Environment name:" },
            { "Placeholder", "New Environment" }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var dialog = await DialogService.ShowAsync<InputDialog>("Add Environment", parameters, options);
        var result = await dialog.Result;

        if (!result.Canceled && result.Data is string environmentName && !string.IsNullOrWhiteSpace(environmentName))
        {
            // Create a variable in the environment to effectively create the environment
            var tempVariable = Variable.Create("Key", "Value", false, environmentName);
            // Environments are derived from the variables that name them, so this placeholder
            // "Key"/"Value" variable is what makes the new environment appear. The VariableState
            // change then refreshes the environment list.
            VariableState.CreateVariable(tempVariable);
            
            Snackbar.Add($"Created environment '{environmentName}'", Severity.Success, opts =>
            {
                opts.SuccessIcon = SolveliaIcons.Environment;
            });
        }
    }

    /// <summary>
    /// Two sequential prompts collect a key and then a value, and the variable is created in the
    /// active environment.
    /// </summary>
    private async Task HandleAddVariable()
    {
        // The target is captured before the dialogs open, so changing the active environment while
        // they are open does not move the variable. With no active environment the system group is
        // used.
        var activeEnvironment = AppState.ActiveEnvironment ?? VariableGroups.SystemGroup;

        // First, ask for the key
        var keyParameters = new DialogParameters
        {
            { "Label", "Variable key:" },
            { "Placeholder", "Key" }
        };

        var keyOptions = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var keyDialog = await DialogService.ShowAsync<InputDialog>("Add Variable", keyParameters, keyOptions);
        var keyResult = await keyDialog.Result;

        // Cancelling or entering a blank key stops before the second prompt is shown.
        if (keyResult.Canceled || keyResult.Data is not string key || string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        // Then, ask for the value
        var valueParameters = new DialogParameters
        {
            { "Label", "Variable value:" },
            { "Placeholder", "Value" }
        };

        var valueOptions = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var valueDialog = await DialogService.ShowAsync<InputDialog>("Add Variable", valueParameters, valueOptions);
        var valueResult = await valueDialog.Result;

        // Unlike the key, an empty value is accepted; only a cancelled dialog or non-string data
        // skips creation.
        if (!valueResult.Canceled && valueResult.Data is string value)
        {
            var variable = Variable.Create(key, value, false, activeEnvironment);
            VariableState.CreateVariable(variable);
            Snackbar.Add($"Added variable '{key}' to {activeEnvironment}", Severity.Success, opts =>
            {
                opts.SuccessIcon = SolveliaIcons.Variables;
            });
        }
    }

    /// <summary>
    /// Opens the secret manager full width at the largest dialog size and does not wait for its
    /// result.
    /// </summary>
    private async Task HandleOpenSecretManager()
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true
        };
        await DialogService.ShowAsync<SecretManagerDialog>("Secret Manager", options);
    }

    /// <summary>
    /// The title uses the manifest name, so a plugin without a manifest gets the title "About ".
    /// </summary>
    private async Task HandleAboutPlugin(PluginInfo plugin)
    {
        var options = new DialogOptions()
        {
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true,
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };
        var parameters = new DialogParameters
        {
            { "Plugin", plugin }
        };
        await DialogService.ShowAsync<AboutPluginDialog>($"About {plugin.Manifest?.Name}", parameters, options);
    }

    /// <summary>
    /// Decides between disable and enable from IsEnabled at click time. The PluginState change
    /// event then re-renders the menu with the opposite label.
    /// </summary>
    private async Task HandleTogglePlugin(PluginInfo plugin)
    {
        if (plugin.IsEnabled)
        {
            // A plugin with no manifest is identified by an empty string here and in the enable
            // branch.
            await PluginState.DisablePluginAsync(plugin.Manifest?.Id ?? "");
        }
        else
        {
            await PluginState.EnablePluginAsync(plugin.Manifest?.Id ?? "");
        }
    }

    private async Task HandleViewPlugins()
    {
        var options = new DialogOptions()
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true,
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };
        await DialogService.ShowAsync<PluginManagementDialog>("Plugin Management", options);
    }

    /// <summary>
    /// Opens a file picker limited to *.dll files and registers each file that loads as a plugin.
    /// </summary>
    private async Task HandleImportPlugin()
    {
        var paths = await FileOpenService.OpenFileAsync(
            "Select Plugin DLL", 
            null, 
            false, 
            new FileFilter("Plugin DLLs", ["*.dll"]));

        // An empty selection, such as a cancelled picker, returns before any loading.
        if (paths.Length == 0)
            return;

        foreach (var path in paths)
        {
            // A path that LoadPlugin returns null for is skipped without a message, and the
            // remaining selected files are still processed.
            var pluginInfo = PluginLoader.LoadPlugin(path);
            if (pluginInfo is not null)
            {
                await PluginState.RegisterPluginAsync(pluginInfo);
            }
        }
    }
}
