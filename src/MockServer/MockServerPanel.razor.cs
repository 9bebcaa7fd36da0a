/*
 * Blazor panel for choosing a mock server configuration, creating one, starting or stopping the
 * server and copying its base URL. It subscribes to the shared MockServerState's StateChanged
 * event when initialized and unsubscribes in Dispose. On each state change it re-resolves the
 * selected configuration from the stored id and re-renders. The selection is kept as an id plus
 * the resolved object, and the id defaults to the active configuration, then to the first one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Solvelia.Components.MockServer.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.MockServer;

public partial class MockServerPanel : ComponentBase, IDisposable
{
    [Inject]
    private MockServerState MockServerState { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IJsApiService JsApi { get; set; } = null!;

    private Guid? _selectedConfigId;
    private MockServerConfiguration? _selectedConfig;

    private bool IsActiveConfiguration =>
        MockServerState.ActiveConfigurationId == _selectedConfigId;

    protected override void OnInitialized()
    {
        MockServerState.StateChanged += OnStateChanged;
        // Open on the active configuration if there is one, else the first configuration, or null
        // when there are none.
        _selectedConfigId = MockServerState.ActiveConfigurationId
            ?? MockServerState.Configurations.FirstOrDefault()?.Id;
        UpdateSelectedConfig();
    }

    private void OnStateChanged()
    {
        UpdateSelectedConfig();
        // StateChanged may be raised outside the renderer's context, so the re-render is
        // marshalled through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private void UpdateSelectedConfig()
    {
        if (_selectedConfigId.HasValue)
        {
            _selectedConfig = MockServerState.GetConfiguration(_selectedConfigId.Value);
        }
        else
        {
            // With no id, fall back to the first configuration and adopt its id so later lookups
            // go by id.
            _selectedConfig = MockServerState.Configurations.FirstOrDefault();
            _selectedConfigId = _selectedConfig?.Id;
        }
    }

    private void OnConfigurationSelected(Guid? configId)
    {
        _selectedConfigId = configId;
        UpdateSelectedConfig();
    }

    private void CreateConfiguration()
    {
        var config = MockServerState.CreateConfiguration("New Mock Server");
        _selectedConfigId = config.Id;
        _selectedConfig = config;
        NavigationManager.NavigateTo($"/mock-server/{config.Id}");
    }

    private async Task StartServer()
    {
        if (_selectedConfig == null)
            return;

        // Save config first
        MockServerState.SaveConfiguration(_selectedConfig);
        // Only the id is passed, so edits held in _selectedConfig reach the server only through
        // the save above.
        await MockServerState.StartServerAsync(_selectedConfig.Id);

        // Success is read from IsRunning after the await rather than from a return value.
        if (MockServerState.IsRunning)
        {
            Snackbar.Add($"Mock server started on port {MockServerState.ActualPort}", Severity.Success);
        }
        else
        {
            Snackbar.Add("Failed to start mock server", Severity.Error);
        }
    }

    private async Task StopServer()
    {
        await MockServerState.StopServerAsync();
        Snackbar.Add("Mock server stopped", Severity.Info);
    }

    private async Task CopyUrl()
    {
        if (MockServerState.BaseUrl != null)
        {
            await JsApi.CopyToClipboardAsync(MockServerState.BaseUrl);
            Snackbar.Add("URL copied", Severity.Success);
        }
    }

    private void OpenMockServerPage()
    {
        NavigationManager.NavigateTo("/mock-server");
    }

    private string TruncateRoute(string route)
    {
        // A 30-character route becomes its first 22 characters plus "...", 25 characters in all.
        if (route.Length <= 25)
            return route;
        return route[..22] + "...";
    }

    public void Dispose()
    {
        // Unsubscribing stops the shared state from calling back into this disposed component.
        MockServerState.StateChanged -= OnStateChanged;
    }
}
