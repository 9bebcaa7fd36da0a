/*
 * Renders the mock server list page in code: a header with a create button, then either an
 * empty-state panel or a grid with one card per configuration held by the injected
 * MockServerState. Each card shows its port and endpoint count, plus a live status chip on the
 * active configuration's card. Its menu and buttons create, edit, duplicate, delete, start or stop
 * configurations through that shared state. The component subscribes to the state's StateChanged
 * event on initialization, re-renders whenever it fires, and unsubscribes on disposal. Deletion
 * goes through one confirmation message box rendered beside the page content.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Solvelia.Components.MockServer.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.MockServer;

/// <summary>
/// Served at /mock-server; the create, edit and Configure actions leave this page for
/// /mock-server/{id}.
/// </summary>
[Route("/mock-server")]
public class MockServerIndex : ComponentBase, IDisposable
{
    /// <summary>
    /// Shared state that supplies the configuration list, the active configuration id, the running
    /// flag, status and port, and that carries out every create, save, delete, start and stop this
    /// page triggers.
    /// </summary>
    [Inject]
    private MockServerState MockServerState { get; set; } = null!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;
    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree once the message box has rendered, so it
    /// is null before the first render, which is why DeleteConfiguration checks it.
    /// </summary>
    private MudMessageBox? _deleteConfirmation;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders. The
    /// message box is a sibling of the container, not inside it, and stays in the tree at all
    /// times; it only appears when ShowAsync is called.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(2, "Class", "py-4");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();

        builder.OpenComponent<MudMessageBox>(4);
        builder.AddComponentParameter(5, "Title", "Delete Configuration");
        builder.AddComponentParameter(6, "CancelText", "Cancel");
        builder.AddComponentParameter(7, "MessageContent",
            Content("Are you sure you want to delete this mock server configuration? This action cannot be undone."));
        // Replaces the default confirm button with a filled, error-coloured Delete button;
        // pressing it makes ShowAsync resolve to true.
        builder.AddComponentParameter(8, "YesButton", (RenderFragment)(yes =>
        {
            yes.OpenComponent<MudButton>(0);
            yes.AddComponentParameter(1, "Variant", Variant.Filled);
            yes.AddComponentParameter(2, "Color", Color.Error);
            yes.AddComponentParameter(3, "ChildContent", Content("Delete"));
            yes.CloseComponent();
        }));
        // Runs after the message box is rendered and stores the instance so DeleteConfiguration
        // can call ShowAsync on it.
        builder.AddComponentReferenceCapture(9, value => _deleteConfirmation = (MudMessageBox)value);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Class", "mb-4");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        // With no configurations the empty-state panel is drawn and the method returns before the
        // grid, so exactly one of the two appears. The branches use different sequence numbers, so
        // switching between them replaces the frames instead of patching them.
        if (!MockServerState.Configurations.Any())
        {
            builder.OpenComponent<MudPaper>(5);
            builder.AddComponentParameter(6, "Class", "pa-8 text-center");
            builder.AddComponentParameter(7, "Elevation", 0);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderEmptyState);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudGrid>(9);
        builder.AddComponentParameter(10, "Spacing", 3);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)RenderConfigurationGrid);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(titles =>
        {
            titles.OpenComponent<MudText>(0);
            titles.AddComponentParameter(1, "Typo", Typo.h4);
            titles.AddComponentParameter(2, "Class", "mud-text-primary");
            titles.AddComponentParameter(3, "ChildContent", Content("Mock Server Configurations"));
            titles.CloseComponent();

            titles.OpenComponent<MudText>(4);
            titles.AddComponentParameter(5, "Typo", Typo.body2);
            titles.AddComponentParameter(6, "Class", "mud-text-secondary");
            titles.AddComponentParameter(7, "ChildContent", Content("Create and manage mock HTTP servers for testing and development"));
            titles.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SolveliaSpacer>(3);
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "StartIcon", SolveliaIcons.Add);
        // Created with this component as receiver, so it re-renders after the handler runs; the
        // empty-state button calls the same CreateNewConfiguration.
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewConfiguration));
        builder.AddComponentParameter(9, "ChildContent", Content("New Configuration"));
        builder.CloseComponent();
    }

    private void RenderEmptyState(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Icon", SolveliaIcons.MockServer);
        builder.AddComponentParameter(2, "Size", Size.Large);
        builder.AddComponentParameter(3, "Class", "mb-4 mud-text-secondary");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Typo", Typo.h6);
        builder.AddComponentParameter(6, "Class", "mb-2");
        builder.AddComponentParameter(7, "ChildContent", Content("No Mock Servers Yet"));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.body2);
        builder.AddComponentParameter(10, "Class", "mud-text-secondary mb-4");
        builder.AddComponentParameter(11, "ChildContent", Content("Create your first mock server configuration to start simulating API responses."));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(12);
        builder.AddComponentParameter(13, "Variant", Variant.Filled);
        builder.AddComponentParameter(14, "Color", Color.Primary);
        builder.AddComponentParameter(15, "StartIcon", SolveliaIcons.Add);
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewConfiguration));
        builder.AddComponentParameter(17, "ChildContent", Content("Create First Configuration"));
        builder.CloseComponent();
    }

    private void RenderConfigurationGrid(RenderTreeBuilder builder)
    {
        // Each iteration reuses sequence numbers 0 to 4, the usual pattern for loops in a render
        // tree; with no key set, cards are matched to earlier frames by their position in the
        // list.
        foreach (var config in MockServerState.Configurations)
        {
            builder.OpenComponent<MudItem>(0);
            // Widths on the 12-column grid: one card per row on extra-small screens, two from
            // small up, three from medium up.
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "sm", 6);
            builder.AddComponentParameter(3, "md", 4);
            builder.AddComponentParameter(4, "ChildContent", RenderConfigurationCard(config));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Returns a fragment that closes over config. Because a foreach variable is fresh on each
    /// iteration, every card's handlers and status checks refer to that card's own configuration.
    /// The header, content and actions are each built by their own helper.
    /// </summary>
    private RenderFragment RenderConfigurationCard(MockServerConfiguration config) => builder =>
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Elevation", 2);
        builder.AddComponentParameter(2, "Class", "h-100 solvelia-card");
        builder.AddComponentParameter(3, "Outlined", true);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(0);
            card.AddComponentParameter(1, "CardHeaderContent", RenderCardTitle(config));
            card.AddComponentParameter(2, "CardHeaderActions", RenderCardMenu(config));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(3);
            card.AddComponentParameter(4, "ChildContent", RenderCardDetails(config));
            card.CloseComponent();

            card.OpenComponent<MudCardActions>(5);
            card.AddComponentParameter(6, "ChildContent", RenderCardActions(config));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private RenderFragment RenderCardTitle(MockServerConfiguration config) => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(0);
            title.AddComponentParameter(1, "Icon", SolveliaIcons.MockServer);
            // Neutral for every configuration except the active one, which takes the colour of the
            // current server status.
            title.AddComponentParameter(2, "Color", GetStatusColor(config));
            title.CloseComponent();

            title.OpenComponent<MudText>(3);
            title.AddComponentParameter(4, "Typo", Typo.h6);
            title.AddComponentParameter(5, "ChildContent", Content(config.Name));
            title.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private RenderFragment RenderCardMenu(MockServerConfiguration config) => builder =>
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Icon", SolveliaIcons.MoreVert);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<MudMenuItem>(0);
            menu.AddComponentParameter(1, "Icon", SolveliaIcons.Edit);
            // Each lambda captures the card's config, so Edit, Duplicate and Delete act on the
            // configuration whose menu was opened.
            menu.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditConfiguration(config.Id)));
            menu.AddComponentParameter(3, "ChildContent", Content("Edit"));
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(4);
            menu.AddComponentParameter(5, "Icon", SolveliaIcons.Copy);
            menu.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateConfiguration(config)));
            menu.AddComponentParameter(7, "ChildContent", Content("Duplicate"));
            menu.CloseComponent();

            menu.OpenComponent<MudDivider>(8);
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(9);
            menu.AddComponentParameter(10, "Icon", SolveliaIcons.Delete);
            menu.AddComponentParameter(11, "IconColor", Color.Error);
            // DeleteConfiguration returns a Task and the callback awaits it, so the confirmation
            // dialog and the deletion finish before the follow-up re-render.
            menu.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteConfiguration(config)));
            menu.AddComponentParameter(13, "ChildContent", Content("Delete"));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private RenderFragment RenderCardDetails(MockServerConfiguration config) => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(details =>
        {
            details.OpenComponent<SolveliaStack>(0);
            details.AddComponentParameter(1, "Row", true);
            details.AddComponentParameter(2, "AlignItems", AlignItems.Center);
            details.AddComponentParameter(3, "Spacing", 2);
            // Port and endpoint count are passed as object and rendered through Content, so their
            // text is each value's default string form.
            details.AddComponentParameter(4, "ChildContent", RenderDetailRow("Port:", config.Port));
            details.CloseComponent();

            details.OpenComponent<SolveliaStack>(5);
            details.AddComponentParameter(6, "Row", true);
            details.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            details.AddComponentParameter(8, "Spacing", 2);
            details.AddComponentParameter(9, "ChildContent", RenderDetailRow("Endpoints:", config.EndpointCount));
            details.CloseComponent();

            // The chip appears only on the card whose id matches the state's active id. Its
            // colour, icon and text come from the one global status, so they describe the single
            // server the state tracks.
            if (IsActiveConfiguration(config))
            {
                details.OpenComponent<MudChip<string>>(10);
                details.AddComponentParameter(11, "Size", (Size?)Size.Small);
                details.AddComponentParameter(12, "Color", (Color?)GetStatusChipColor());
                details.AddComponentParameter(13, "Icon", GetStatusIcon());
                details.AddComponentParameter(14, "ChildContent", Content(GetStatusText()));
                details.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Static because it uses only its arguments: a muted label followed by the value, both in
    /// body2 text.
    /// </summary>
    private static RenderFragment RenderDetailRow(string label, object? value) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "mud-text-secondary");
        builder.AddComponentParameter(3, "ChildContent", Content(label));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Typo", Typo.body2);
        builder.AddComponentParameter(6, "ChildContent", Content(value));
        builder.CloseComponent();
    };

    private RenderFragment RenderCardActions(MockServerConfiguration config) => builder =>
    {
        // Example: with configuration A active and running, A's card shows Stop, and every other
        // card shows a disabled Start because IsRunning is true and they are not active. When
        // IsRunning is false, every card, the active one included, shows an enabled Start.
        if (IsActiveConfiguration(config) && MockServerState.IsRunning)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Text);
            builder.AddComponentParameter(2, "Color", Color.Error);
            builder.AddComponentParameter(3, "StartIcon", SolveliaIcons.Stop);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StopServer()));
            builder.AddComponentParameter(5, "ChildContent", Content("Stop"));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudButton>(6);
            builder.AddComponentParameter(7, "Variant", Variant.Text);
            builder.AddComponentParameter(8, "Color", Color.Success);
            builder.AddComponentParameter(9, "StartIcon", SolveliaIcons.Play);
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartServer(config.Id)));
            builder.AddComponentParameter(11, "Disabled", MockServerState.IsRunning && !IsActiveConfiguration(config));
            builder.AddComponentParameter(12, "ChildContent", Content("Start"));
            builder.CloseComponent();
        }

        builder.OpenComponent<SolveliaSpacer>(13);
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(14);
        builder.AddComponentParameter(15, "Variant", Variant.Text);
        builder.AddComponentParameter(16, "Color", Color.Primary);
        // Does the same navigation as the menu's Edit item.
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditConfiguration(config.Id)));
        builder.AddComponentParameter(18, "ChildContent", Content("Configure"));
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps any value as a one-frame content fragment; every label and value on the page goes
    /// through this helper.
    /// </summary>
    private static RenderFragment Content(object? value) => builder => builder.AddContent(0, value);

    protected override void OnInitialized()
    {
        // Paired with the unsubscribe in Dispose; without that, the state would keep invoking this
        // handler on a component that is no longer on the page.
        MockServerState.StateChanged += OnStateChanged;
    }

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so StateHasChanged
    /// is dispatched through InvokeAsync instead of being called directly.
    /// </summary>
    private void OnStateChanged() => InvokeAsync(StateHasChanged);

    private void CreateNewConfiguration()
    {
        // The new configuration gets a placeholder name, and the user is sent straight to its
        // editor by the id the state assigned.
        var config = MockServerState.CreateConfiguration("New Mock Server");
        NavigationManager.NavigateTo($"/mock-server/{config.Id}");
    }

    private void EditConfiguration(Guid id)
    {
        NavigationManager.NavigateTo($"/mock-server/{id}");
    }

    private void DuplicateConfiguration(MockServerConfiguration config)
    {
        // The copy starts as a fresh configuration with its own id and a suffixed name; for
        // example, Orders API becomes Orders API (Copy).
        var duplicate = MockServerState.CreateConfiguration(config.Name + " (Copy)");
        foreach (var endpoint in config.Endpoints)
        {
            // Each endpoint and its response are rebuilt as new objects, and the headers go into a
            // new collection, so later edits to the copy's endpoints and headers do not reach the
            // source's.
            var clone = new MockEndpoint
            {
                Name = endpoint.Name,
                Method = endpoint.Method,
                RoutePattern = endpoint.RoutePattern,
                Response = new MockResponse
                {
                    StatusCode = endpoint.Response.StatusCode,
                    Headers = new(endpoint.Response.Headers),
                    Body = endpoint.Response.Body,
                    DelayMs = endpoint.Response.DelayMs
                },
                IsEnabled = endpoint.IsEnabled,
                Priority = endpoint.Priority
            };
            duplicate.Endpoints.Add(clone);
        }
        // The port value is copied as well, so the duplicate and its source carry the same port.
        // SaveConfiguration then stores the filled-in copy, and the success message follows
        // unconditionally.
        duplicate.Port = config.Port;
        MockServerState.SaveConfiguration(duplicate);
        Snackbar.Add("Configuration duplicated", Severity.Success);
    }

    private async Task DeleteConfiguration(MockServerConfiguration config)
    {
        // Guards the window before the reference capture has run; in that case the click does
        // nothing.
        if (_deleteConfirmation == null) return;

        var result = await _deleteConfirmation.ShowAsync();
        // ShowAsync yields a nullable bool, so comparing with true treats both a false and a null
        // result as a refusal.
        if (result == true)
        {
            // If the server is running on this configuration, it is stopped first, so the
            // configuration is not removed while its server still runs.
            if (IsActiveConfiguration(config) && MockServerState.IsRunning)
            {
                await MockServerState.StopServerAsync();
            }
            MockServerState.DeleteConfiguration(config.Id);
            Snackbar.Add("Configuration deleted", Severity.Success);
        }
    }

    private async Task StartServer(Guid configId)
    {
        await MockServerState.StartServerAsync(configId);
        // Success is judged by reading IsRunning after the await, not by a return value. The
        // message reports ActualPort as the state exposes it once started.
        if (MockServerState.IsRunning)
        {
            Snackbar.Add($"Mock server started on port {MockServerState.ActualPort}", Severity.Success);
        }
        else
        {
            Snackbar.Add("Failed to start mock server", Severity.Error);
        }
    }

    /// <summary>
    /// The info message is shown once StopServerAsync completes, without checking the resulting
    /// state.
    /// </summary>
    private async Task StopServer()
    {
        await MockServerState.StopServerAsync();
        Snackbar.Add("Mock server stopped", Severity.Info);
    }

    /// <summary>
    /// Compares ids only; this is the sole link between a card and the single server the state
    /// tracks.
    /// </summary>
    private bool IsActiveConfiguration(MockServerConfiguration config) =>
        MockServerState.ActiveConfigurationId == config.Id;

    private Color GetStatusColor(MockServerConfiguration config)
    {
        if (!IsActiveConfiguration(config)) return Color.Default;
        // Starting and Stopping share the warning colour; any other status falls back to Default.
        return MockServerState.Status switch
        {
            MockServerStatus.Running => Color.Success,
            MockServerStatus.Starting => Color.Warning,
            MockServerStatus.Stopping => Color.Warning,
            MockServerStatus.Error => Color.Error,
            _ => Color.Default
        };
    }

    private Color GetStatusChipColor()
    {
        // Same mapping as GetStatusColor but without the active check, because the chip is only
        // rendered on the active card.
        return MockServerState.Status switch
        {
            MockServerStatus.Running => Color.Success,
            MockServerStatus.Starting => Color.Warning,
            MockServerStatus.Stopping => Color.Warning,
            MockServerStatus.Error => Color.Error,
            _ => Color.Default
        };
    }

    private string GetStatusIcon()
    {
        // Any status not listed gets the Stop icon, in line with the Stopped text from
        // GetStatusText.
        return MockServerState.Status switch
        {
            MockServerStatus.Running => SolveliaIcons.Play,
            MockServerStatus.Starting => SolveliaIcons.Refresh,
            MockServerStatus.Stopping => SolveliaIcons.Pause,
            MockServerStatus.Error => SolveliaIcons.Bug,
            _ => SolveliaIcons.Stop
        };
    }

    private string GetStatusText()
    {
        // Running includes the live port; for example, an ActualPort of 5050 gives "Running on
        // :5050". Any unlisted status reads Stopped.
        return MockServerState.Status switch
        {
            MockServerStatus.Running => $"Running on :{MockServerState.ActualPort}",
            MockServerStatus.Starting => "Starting...",
            MockServerStatus.Stopping => "Stopping...",
            MockServerStatus.Error => "Error",
            _ => "Stopped"
        };
    }

    public void Dispose()
    {
        // Removes the handler added in OnInitialized, so the state no longer holds a reference to
        // this component after it leaves the page.
        MockServerState.StateChanged -= OnStateChanged;
    }
}
