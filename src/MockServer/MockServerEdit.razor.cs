/*
 * Code-behind for a routed Blazor page that edits the one mock server configuration picked by the
 * Guid in the URL. The configuration comes from the injected MockServerState, and one endpoint at
 * a time is selected and its response body shown in a Monaco editor. Edits to names, ports,
 * headers and bodies change those objects in memory and reach the state only through
 * SaveConfiguration. That save runs when the name or port loses focus with a changed value, or
 * when the server is started. The page subscribes to the state's StateChanged event in
 * OnInitialized and unsubscribes in Dispose.
 */
#pragma warning disable BL0005
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Solvelia.Components.Http;
using Solvelia.Components.MockServer.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Shared.Notifications;
using Solvelia.Components.Theme;

namespace Solvelia.Components.MockServer;

[Route("/mock-server/{Id:guid}")]
public partial class MockServerEdit : ComponentBase, IDisposable
{
    [Parameter]
    public Guid Id { get; set; }

    [Inject]
    private MockServerState MockServerState { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    private MockServerConfiguration? _configuration;

    private MockEndpoint? _selectedEndpoint;
    private StandaloneCodeEditor? _editor;
    private bool _isEditorReady;
    private string _selectedContentType = "application/json";
    /// <summary>
    /// Snapshot of the name and port as of the last load or save, compared on blur so an unchanged
    /// field does not trigger a save.
    /// </summary>
    private string _lastSavedName = "";
    private int _lastSavedPort;

    /// <summary>
    /// Indicates whether this configuration is the active configuration of the mock server.
    /// </summary>
    private bool IsActiveConfiguration => MockServerState.ActiveConfigurationId == Id;

    private string GetEndpointItemClass(MockEndpoint endpoint)
    {
        var baseClass = "endpoint-item";
        // Selection is matched by Id rather than by reference.
        return _selectedEndpoint?.Id == endpoint.Id
            ? $"{baseClass} endpoint-item-selected"
            : baseClass;
    }

    protected override void OnInitialized()
    {
        MockServerState.StateChanged += OnStateChanged;
    }

    protected override void OnParametersSet()
    {
        // This runs on every parameter update, so it reloads only when the route Id differs from
        // the loaded configuration and keeps the current selection otherwise. If GetConfiguration
        // returned null, the check fails again next time and the load is retried.
        if (_configuration?.Id == Id)
            return;
        _selectedEndpoint = null;
        LoadConfiguration();
    }

    private async Task OnEditorInit()
    {
        // An endpoint may already be selected by LoadConfiguration before the editor exists, and
        // UpdateEditorContent does nothing until this flag is set, so the body is pushed into the
        // editor here.
        _isEditorReady = true;
        if (_selectedEndpoint != null)
        {
            await UpdateEditorContent();
        }
    }

    private void LoadConfiguration()
    {
        _configuration = MockServerState.GetConfiguration(Id);

        if (_configuration != null)
        {
            _lastSavedName = _configuration.Name;
            _lastSavedPort = _configuration.Port;

            // Select first endpoint if available
            if (_configuration.Endpoints.Any())
            {
                _selectedEndpoint = _configuration.Endpoints.First();
                UpdateContentTypeFromEndpoint();
            }
        }
    }

    private void OnStateChanged()
    {
        // The event may be raised off the renderer's dispatcher, so the re-render is marshalled
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private void NavigateBack()
    {
        NavigationManager.NavigateTo("/mock-server");
    }

    private void SaveConfiguration()
    {
        if (_configuration == null) return;

        MockServerState.SaveConfiguration(_configuration);
        _lastSavedName = _configuration.Name;
        _lastSavedPort = _configuration.Port;
        Snackbar.AddSolveliaSuccess($"Configuration saved");
    }

    private void HandleNameBlur()
    {
        if (_configuration == null) return;

        if (_configuration.Name != _lastSavedName)
        {
            SaveConfiguration();
        }
    }

    private void HandlePortBlur()
    {
        if (_configuration == null) return;

        if (_configuration.Port != _lastSavedPort)
        {
            SaveConfiguration();
        }
    }

    private async Task StartServer()
    {
        if (_configuration == null) return;

        // Save first
        MockServerState.SaveConfiguration(_configuration);
        await MockServerState.StartServerAsync(_configuration.Id);

        // Success is judged only by IsRunning after the start call completes.
        if (MockServerState.IsRunning)
        {
            Snackbar.AddSolveliaSuccess($"Mock server started on port {MockServerState.ActualPort}");
        }
        else
        {
            Snackbar.AddSolveliaError($"Failed to start mock server");
        }
    }

    private async Task StopServer()
    {
        await MockServerState.StopServerAsync();
        Snackbar.AddSolveliaInfo($"Mock server stopped");
    }

    private async Task AddNewEndpoint()
    {
        if (_configuration == null) return;

        // The default Content-Type header matches the content type set just below, so the editor
        // language and the stored header agree.
        var newEndpoint = new MockEndpoint
        {
            Name = "",
            Method = "GET",
            RoutePattern = "/api/new-endpoint",
            Response = new MockResponse
            {
                StatusCode = 200,
                Body = "{\n  \n}",
                Headers = new Dictionary<string, string>
                {
                    ["Content-Type"] = "application/json"
                }
            }
        };

        _configuration.Endpoints.Add(newEndpoint);
        _selectedEndpoint = newEndpoint;
        _selectedContentType = "application/json";

        await UpdateEditorContent();
    }

    private async Task SelectEndpoint(MockEndpoint endpoint)
    {
        _selectedEndpoint = endpoint;
        UpdateContentTypeFromEndpoint();
        await UpdateEditorContent();
    }

    private void UpdateContentTypeFromEndpoint()
    {
        // The content type falls back to JSON when no endpoint is selected or its headers lack a
        // Content-Type key.
        if (_selectedEndpoint?.Response.Headers.TryGetValue("Content-Type", out var contentType) == true)
        {
            _selectedContentType = contentType;
        }
        else
        {
            _selectedContentType = "application/json";
        }
    }

    private async Task OnContentTypeChanged(string value)
    {
        _selectedContentType = value;
        if (_selectedEndpoint != null)
        {
            // The header is written to the endpoint so the choice is kept on the next save. Only
            // the editor language changes, not the body text.
            _selectedEndpoint.Response.Headers["Content-Type"] = value;
        }
        await UpdateEditorLanguage();
    }

    private async Task UpdateEditorLanguage()
    {
        if (_editor != null && _isEditorReady)
        {
            // Matching is exact, so "application/json; charset=utf-8" falls to the default arm and
            // gives "plaintext".
            var language = _selectedContentType switch
            {
                "application/json" => "json",
                "application/xml" => "xml",
                "text/html" => "html",
                _ => "plaintext"
            };

            try
            {
                var model = await _editor.GetModel();
                if (model != null)
                {
                    await global::BlazorMonaco.Editor.Global.SetModelLanguage(JS, model, language);
                }
            }
            catch (JSException)
            {
                // Editor may not be ready, ignore
            }
        }
    }

    /// <summary>
    /// This replaces the editor text with the selected body, then applies the language for the
    /// current content type. JSInterop errors are swallowed as in UpdateEditorLanguage.
    /// </summary>
    private async Task UpdateEditorContent()
    {
        if (_editor != null && _isEditorReady && _selectedEndpoint != null)
        {
            try
            {
                await _editor.SetValue(_selectedEndpoint.Response.Body);

                // Update language based on content type
                var language = _selectedContentType switch
                {
                    "application/json" => "json",
                    "application/xml" => "xml",
                    "text/html" => "html",
                    _ => "plaintext"
                };
                var model = await _editor.GetModel();
                if (model != null)
                {
                    await global::BlazorMonaco.Editor.Global.SetModelLanguage(JS, model, language);
                }
            }
            catch (JSException)
            {
                // Editor may not be ready, ignore
            }
        }
    }

    private async Task OnEditorContentChanged(ModelContentChangedEvent e)
    {
        if (_selectedEndpoint != null && _editor != null)
        {
            // The whole editor text is read on each change and stored in the selected endpoint. It
            // is kept in memory until a save.
            var body = await _editor.GetValue();
            _selectedEndpoint.Response.Body = body;
        }
    }

    private void DeleteEndpoint(MockEndpoint endpoint)
    {
        if (_configuration == null) return;

        // This removes the endpoint only from the in-memory list, and a save is needed to keep the
        // removal.
        _configuration.Endpoints.Remove(endpoint);

        if (_selectedEndpoint == endpoint)
        {
            // If the selected endpoint was deleted, the first remaining one is selected. When none
            // remain, the selection becomes null and the editor keeps its previous text.
            _selectedEndpoint = _configuration.Endpoints.FirstOrDefault();
            if (_selectedEndpoint != null)
            {
                UpdateContentTypeFromEndpoint();
                // The method is synchronous, so the editor update is started without being
                // awaited.
                _ = UpdateEditorContent();
            }
        }
    }

    private StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
    {
        // These options apply only when the editor is created. The language starts as JSON, and
        // the value is the selected body or "{}" when nothing is selected. The language is
        // corrected later by UpdateEditorContent.
        return new StandaloneEditorConstructionOptions
        {
            AutomaticLayout = true,
            Language = "json",
            Value = _selectedEndpoint?.Response.Body ?? "{}",
            Theme = "vs-dark",
            Minimap = new EditorMinimapOptions { Enabled = false },
            FontSize = 13,
            LineNumbers = "on",
            ScrollBeyondLastLine = false,
            WordWrap = "on"
        };
    }

    private async Task CopyToClipboard(string text)
    {
        // This calls the browser clipboard API through JSInterop. If the call throws, the
        // exception propagates and no snackbar is shown.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
        Snackbar.AddSolveliaSuccess($"Copied to clipboard");
    }

    public void Dispose()
    {
        // Unsubscribing stops the state's event from calling into this component after it is
        // disposed.
        MockServerState.StateChanged -= OnStateChanged;
    }
}
