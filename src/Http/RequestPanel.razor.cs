using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.RequestContextPanel.Authentication;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using Solvelia.Components.Variables;

namespace Solvelia.Components.Http;

public partial class RequestPanel
{
    [Parameter]
    public EventCallback SendClicked { get; set; }

    [Inject] public IJsApiService JsApiService { get; set; }
    [Inject] public ISnackbar Snackbar { get; set; }
    [Inject] protected ILogger<RequestPanel> Logger { get; set; }
    [Inject] public IDialogService DialogService { get; set; }
    [Inject] public RequestAuthenticationState AuthState { get; set; }
    [Inject] public IVariableService VariableService { get; set; }

    // Loading is false by default. 
    [Parameter]
    public bool Loading { get; set; } = false;

    private string _requestUri;

    private TokenizedInput _requestUriInput;
    private HttpRequestMethodDropdown _httpMethodDropdown;
    private readonly RequestPanelViewType[] _panelViewTypes = Enum.GetValues<RequestPanelViewType>();
    private RequestPanelViewType _currentPanelView = RequestPanelViewType.Body;

    // Editor components
    private SolveliaEditor _editor;

    private List<HeaderModel> _requestHeaders = [];

    // Derived from the selected request's content type
    private RequestBodyType CurrentBodyType => AppState?.Active?.Request?.BodyType ?? RequestBodyType.Raw;

    private async Task HandleBodyTypeChanged(RequestBodyType newBodyType)
    {
        // Editor is only rendered for raw body type and only on the Body tab,
        // so saving the editor in any other state must be guarded.
        await SyncEditorToModel();

        if (AppState?.Active?.Request != null)
        {
            AppState.Active.Request.BodyType = newBodyType;
        }

        // Switching to raw creates the editor anew; its OnDidInit fills it from the model.
        StateHasChanged();
    }

    private async Task HandlePanelViewChanged(RequestPanelViewType newView)
    {
        // Sync editor content to model before switching views
        if (_currentPanelView == RequestPanelViewType.Body)
        {
            // Runs while _currentPanelView is still Body; once the view changes, SyncEditorToModel
            // returns early and unsaved editor text would be dropped.
            await SyncEditorToModel();
        }

        // Load headers when switching to headers view
        if (newView == RequestPanelViewType.Headers)
        {
            LoadRequestHeaders();
        }

        // The view is set after the sync and header load, so the guards in SyncEditorToModel still
        // see the old tab.
        _currentPanelView = newView;
        StateHasChanged();
    }

    private void LoadRequestHeaders()
    {
        // Rebuilt from the request each time the Headers tab opens, so edits made elsewhere show
        // up there.
        _requestHeaders = AppState?.Active?.Request?.Headers?.ToViewModel() ?? [];
    }

    private async Task HandleRequestHeadersChanged(List<HeaderModel> headers)
    {
        _requestHeaders = headers;
        
        // Update the request headers in app state
        if (AppState?.Active?.Request != null)
        {
            // Only enabled rows with a non-blank key reach the request, and a null value becomes
            // an empty string; disabled rows stay in _requestHeaders so the editor still shows
            // them.
            AppState.Active.Request.Headers = headers
                .Where(h => !string.IsNullOrWhiteSpace(h.Key) && h.Enabled)
                .Select(h => new KeyValuePair<string, string>(h.Key, h.Value ?? ""))
                .ToList();
            
            AppState.NotifyActiveRequestChanged();
        }

        await Task.CompletedTask;
    }

    private async Task HandleQueryParamsUriChanged(string newUri)
    {
        if (AppState?.Active?.Request != null)
        {
            AppState.Active.Request.RequestUri = newUri;
            StateHasChanged();
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Syncs editor content to the model. Only called when editor is actually rendered.
    /// </summary>
    private async Task SyncEditorToModel()
    {
        // Editor only exists when rendered: Body tab and raw type
        if (_currentPanelView != RequestPanelViewType.Body || CurrentBodyType != RequestBodyType.Raw)
        {
            return;
        }

        if (_editor?.Editor == null)
        {
            return;
        }

        if (AppState?.Active?.Request != null)
        {
            try
            {
                var editorContent = await _editor.Editor.GetValue();
                AppState.Active.Request.RawBody = editorContent ?? "";
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to sync editor content to model");
            }
        }
    }

    /// <summary>
    /// Syncs model content to the editor. Only called when editor is actually rendered.
    /// </summary>
    private async Task SyncModelToEditor()
    {
        if (_editor?.Editor == null)
        {
            return;
        }

        if (AppState?.Active?.Request != null)
        {
            try
            {
                await _editor.Editor.SetValue(AppState.Active.Request.RawBody ?? "");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to sync model content to editor");
            }
        }
    }

    public async Task<string> GetPayload()
    {
        // Only get payload from editor for raw body types (what's actually in the editor)
        // For FormData, return empty string so the provided content parameter is used
        if (CurrentBodyType == RequestBodyType.FormData)
        {
            return "";
        }

        // Ensure editor content is synced and return from model
        await SyncEditorToModel();
        return AppState?.Active?.Request?.RawBody ?? "";
    }

    /// <summary>
    /// Gets the currently selected body type for the request.
    /// </summary>
    /// <returns>The selected body type as a string (e.g., "none", "raw", "form-data")</returns>
    public string GetBodyType()
    {
        return CurrentBodyType switch
        {
            RequestBodyType.None => "none",
            RequestBodyType.Raw => "raw",
            RequestBodyType.FormData => "form-data",
            RequestBodyType.Binary => "binary",
            RequestBodyType.MultipartFormData => "multipart-form-data",
            _ => "raw"
        };
    }

    /// <summary>
    /// Gets the editor content without syncing to the model.
    /// This is used when replaying requests to get the payload for replay while preserving the original request body.
    /// </summary>
    /// <returns>The editor content, or empty string if editor is not available</returns>
    public async Task<string> GetBodyContentAsync()
    {
        // Only get content from editor for raw body types (what's actually in the editor)
        if (CurrentBodyType == RequestBodyType.Raw && _editor != null)
        {
            try
            {
                // Reads the editor directly and leaves RawBody unchanged.
                return await _editor.Editor?.GetValue() ?? "";
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to get body content from editor");
                return "";
            }
        }
        return "";
    }

    /// <summary>
    /// Sets the body type and content programmatically (used when replaying requests).
    /// This bypasses form sync and directly updates the model.
    /// </summary>
    /// <param name="content">The content to set (used for Raw body type)</param>
    /// <param name="bodyType">The body type string (e.g., "raw", "form-data")</param>
    public async Task SetBodyContentAsync(string content, string bodyType = null)
    {
        // With no body type or no active request the model is not touched, though the editor may
        // still be updated below.
        if (!string.IsNullOrEmpty(bodyType) &&
            AppState?.Active?.Request != null)
        {
            var request = AppState.Active.Request;
            // Unknown strings fall back to Raw, matching the fallback in GetBodyType, so "raw"
            // round-trips through both methods.
            request.BodyType = bodyType switch
            {
                "none" => RequestBodyType.None,
                "raw" => RequestBodyType.Raw,
                "form-data" => RequestBodyType.FormData,
                "binary" => RequestBodyType.Binary,
                "multipart-form-data" => RequestBodyType.MultipartFormData,
                _ => RequestBodyType.Raw
            };

            // Set content for raw body type
            AppState.Active.Request.RawBody = content ?? "";
            StateHasChanged();
        }

        // Update editor only when the editor is rendered (Body tab + raw)
        if (_editor != null && CurrentBodyType == RequestBodyType.Raw)
        {
            try
            {
                await _editor.Editor.SetValue(content ?? "");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to set body content in editor");
            }
        }
    }

    /// <summary>
    /// Focuses the request URI input field.
    /// </summary>
    public async Task FocusUriInputAsync()
    {
        if (_requestUriInput != null)
        {
            await _requestUriInput.FocusAsync();
        }
    }

    /// <summary>
    /// Focuses the HTTP method dropdown select.
    /// </summary>
    public async Task FocusHttpMethodDropdownAsync()
    {
        if (_httpMethodDropdown?.MethodDropdown != null)
        {
            await _httpMethodDropdown.MethodDropdown.FocusAsync();
        }
    }

    public async void Copy()
    {
        if (_editor==null)
        {
            return;
        }
        
        var content = await _editor.Editor?.GetValue();
        
        // The snackbar shows only when something was copied.
        if (!string.IsNullOrWhiteSpace(content))
        {
            await JsApiService.CopyToClipboardAsync(content);
            Snackbar.Add("Copied request body to clipboard", Severity.Info);
        }
    }

    public async Task FormatDocumentAsync()
    {
        try
        {
            if (_editor?.Editor != null)
            {
                // Runs the editor's built-in format action; failures are logged, not surfaced.
                await _editor.Editor.Trigger("messaging-editor", "editor.action.formatDocument", "");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error formatting document");
        }
    }

    public async Task OnSendClicked() => await SendClicked.InvokeAsync();

    [Inject]
    public SolveliaAppState AppState { get; set; }

    private async Task OnPreviewClicked()
    {
        var request = AppState?.Active?.Request;
        if (request == null)
        {
            return;
        }

        // Sync editor content to model before previewing
        if (CurrentBodyType == RequestBodyType.Raw)
        {
            await SyncEditorToModel();
        }

        var parameters = new DialogParameters
        {
            { "Environment", AppState.ActiveEnvironment },
            { "Url", request.RequestUri ?? "" },
            { "Method", request.Method?.Method ?? "GET" },
            { "Headers", request.Headers ?? [] },
            { "Body", CurrentBodyType == RequestBodyType.Raw ? request.RawBody : null },
            { "FormData", CurrentBodyType == RequestBodyType.FormData || CurrentBodyType == RequestBodyType.MultipartFormData ? request.FormData : null },
            { "AuthType", AuthState.AuthType },
            { "AuthParams", AuthState.AuthParams }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Large
        };

        await DialogService.ShowAsync<RequestPreviewDialog>("Request Preview", parameters, options);
    }

    /// <summary>
    /// Method comes from the dropdown, not from the request model.
    /// </summary>
    public string Method => _httpMethodDropdown?.SelectedMethod ?? "";
    public string Address => AppState?.Active?.Request?.RequestUri ?? "";

    protected override void OnInitialized()
    {
        AppState.OnAppStateChanged += HandleAppStateChanged;
        AppState.OnActiveEnvironmentChanged += HandleEnvironmentChanged;
        AppState.OnActiveNetworkRequestChanged += HandleActiveNetworkRequestChanged;
        AppState.OnFormatRequest += FormatDocumentAsync;
        AppState.BodyContentProvider = async () => (await GetBodyContentAsync(), null);
        _previousActiveRequestId = AppState.Active?.Id;
    }

    public void Dispose()
    {
        // Unsubscribes the same handlers added in OnInitialized so the app state no longer holds
        // this panel after it is removed.
        AppState.OnAppStateChanged -= HandleAppStateChanged;
        AppState.OnActiveEnvironmentChanged -= HandleEnvironmentChanged;
        AppState.OnActiveNetworkRequestChanged -= HandleActiveNetworkRequestChanged;
        AppState.OnFormatRequest -= FormatDocumentAsync;
        AppState.BodyContentProvider = null;
    }

    private Guid? _previousActiveRequestId;

    /// <summary>
    /// Runs as async void from an event, so exceptions after the first await are not seen by the
    /// caller; the editor calls here therefore catch and log their own failures.
    /// </summary>
    protected async void HandleActiveNetworkRequestChanged(SolveliaNetworkRequest request)
    {
        // If we're switching away from a previous request, save its body to the model
        // This handles the case where editor content was typed but not yet synced
        if (_previousActiveRequestId.HasValue && _previousActiveRequestId != request?.Id)
        {
            var previousRequest = AppState.NetworkRequests.FirstOrDefault(r => r.Id == _previousActiveRequestId.Value);
            if (previousRequest?.Request?.BodyType == RequestBodyType.Raw &&
                _editor?.Editor != null)
            {
                try
                {
                    var editorContent = await _editor.Editor.GetValue();
                    previousRequest.Request.RawBody = editorContent ?? "";
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Failed to save previous request body from editor");
                }
            }
        }

        // Recorded before the yield so a later change event compares against this request rather
        // than an older one.
        _previousActiveRequestId = request?.Id;
        LoadRequestHeaders();

        StateHasChanged();
        // Yield so the re-render for the new request runs before the editor is cleared or filled.
        await Task.Yield();

        if (request == null)
        {
            // Clear editor if no active request
            try
            {
                if (_editor?.Editor != null)
                {
                    await _editor.Editor.SetValue("");
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to clear editor content");
            }
            return;
        }

        // Sync the new active request body to the editor
        if (request.Request?.BodyType == RequestBodyType.Raw)
        {
            await SyncModelToEditor();
        }
    }

    protected async void HandleAppStateChanged(SolveliaAppState state)
    {
        // Only pushes the method into the dropdown when it differs, which avoids needless
        // SetMethod calls.
        if (_httpMethodDropdown != null && state?.Active?.Request != null && state.Active.Request.Method?.Method != _httpMethodDropdown.SelectedMethod)
        {
            await _httpMethodDropdown.SetMethod(state?.Active?.Request?.Method?.Method);
        }

        StateHasChanged();
    }

    protected void HandleEnvironmentChanged(string environment)
    {
        StateHasChanged();
    }

    protected void UpdateHttpMethod(string method)
    {
        // Assumes an active request with a non-null Request; the method and URI handlers have no
        // null checks.
        var state = AppState.Active;

        if (string.IsNullOrWhiteSpace(method))
        {
            state.Request.Method = null;
        }
        else
        {
            state.Request.Method = new HttpMethod(method);
        }

        // Assigning Active back, even the same instance, lets the app state raise its change
        // handling.
        AppState.Active = state;

        StateHasChanged();
    }

    protected void UpdateRequestUri(string uri)
    {
        var state = AppState.Active;
        state.Request.RequestUri = uri;
        AppState.Active = state;

        StateHasChanged();
    }

    private string GetColor(string method)
    {
        return method switch
        {
            "GET" => "#4caf50",
            "POST" => "#2196f3",
            "PUT" => "#ff9800",
            "DELETE" => "#f44336",
            "PATCH" => "#9c27b0",
            "OPTIONS" => "#3f51b5",
            "HEAD" => "#009688",
            _ => "var(--mud-palette-surface)"
        };
    }

    private TokenizedInput.VariableDisplayInfo GetVariableInfo(string variableName)
    {
        if (string.IsNullOrEmpty(variableName))
        {
            return null;
        }

        var variables = VariableService.GetVariables();
        var env = AppState.ActiveEnvironment;
        // Case-insensitive name match. A variable in the active environment wins over a system
        // variable with the same name; with no active environment every group qualifies.
        var variable = variables
            .Where(v => v.Key.Equals(variableName, StringComparison.OrdinalIgnoreCase))
            .Where(v => v.Group == env || v.Group == VariableGroups.SystemGroup || string.IsNullOrEmpty(env))
            .OrderByDescending(v => v.Group == env)
            .FirstOrDefault();

        if (variable == null)
        {
            // An unknown variable still returns info, with a null value, so the input can show it
            // as unresolved.
            return new TokenizedInput.VariableDisplayInfo(variableName, null);
        }

        // Values starting with '$' count as dynamic.
        var isDynamic = variable.Value.StartsWith('$');
        // A variable is masked if it is flagged Secret or its value starts with "$secret:", in any
        // letter case; such a value is also dynamic, since it starts with '$'.
        var isSecret = variable.Secret || variable.Value.StartsWith("$secret:", StringComparison.OrdinalIgnoreCase);
        var displayValue = isSecret ? "********" : variable.Value;

        return new TokenizedInput.VariableDisplayInfo(
            variable.Key,
            displayValue,
            variable.Group,
            isSecret,
            isDynamic,
            true);
    }
}
