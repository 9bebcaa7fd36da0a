/*
 * Code-behind for a Blazor panel that shows the active HTTP response: the body in a Monaco-based
 * editor, a header list, and duration and size text. It subscribes to app-state and settings
 * events in OnInitialized and removes both handlers in Dispose. On each app-state change it caches
 * the display text, reloads headers if that view is open, and in Raw view writes the text into the
 * editor and formats it. Copy prefers the editor's live text in Raw view and otherwise uses the
 * cached text. Every editor call is guarded, so failures are only logged.
 */
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Solvelia.Components;
using Solvelia.Components.Http.Headers;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Settings;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Http
{
    public partial class ResponsePanel : ComponentBase, IDisposable
    {
        [Inject] private SolveliaAppState AppState { get; set; }
        [Inject] private IJsApiService JsApiService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private SettingsState Settings { get; set; }
        [Inject] private ILogger<ResponsePanel> Logger { get; set; }
        public SolveliaEditor _editor { get; set; }

        // Response panel view types (Response/Headers/Code/Artifacts)
        private readonly ResponsePanelViewType[] _panelViewTypes = Enum.GetValues<ResponsePanelViewType>();
        /// <summary>
        /// The panel opens on the Response view; headers are loaded only when Headers is chosen.
        /// </summary>
        private ResponsePanelViewType _panelViewType = ResponsePanelViewType.Response;

        // Headers panel state
        private List<HeaderModel> _responseHeaders = new();

        // View types for response body (Raw/Text/HTML)
        private readonly ResponseViewType[] _viewTypes = Enum.GetValues<ResponseViewType>();
        /// <summary>
        /// Only the Raw view receives editor updates from HandleAppStateChanged.
        /// </summary>
        private ResponseViewType _currentViewType = ResponseViewType.Raw;

        // Cached response text for copy operations
        private string _responseText;

        /// <summary>
        /// Each subscription has a matching removal in Dispose, so the shared state objects stop
        /// calling into this component once it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            AppState.OnAppStateChanged += HandleAppStateChanged;
            Settings.SettingsChanged += HandleSettingsChanged;
        }

        public void Dispose()
        {
            AppState.OnAppStateChanged -= HandleAppStateChanged;
            Settings.SettingsChanged -= HandleSettingsChanged;
        }

        /// <summary>
        /// Re-rendering lets the duration and size text pick up new time and size display settings.
        /// </summary>
        public void HandleSettingsChanged(SettingsState state)
        {
            StateHasChanged();
        }

        /// <summary>
        /// Returns "" while there is no active response, so the label renders empty rather than
        /// failing.
        /// </summary>
        private string GetDurationDisplayText()
        {
            if (AppState?.Active?.Response == null)
                return "";
            return FormattingUtils.FormatTime(AppState.Active.Response.Duration, Settings.TimeDisplay);
        }

        /// <summary>
        /// Size counts body plus headers; for example 1200 body bytes and 300 header bytes pass
        /// 1500 to FormatSize.
        /// </summary>
        private string GetSizeDisplayText()
        {
            if (AppState?.Active?.Response?.ResponseSize == null)
                return "";
            var totalBytes = AppState.Active.Response.ResponseSize.Body + AppState.Active.Response.ResponseSize.Headers;
            return FormattingUtils.FormatSize(totalBytes, Settings.SizeDisplay);
        }

        /// <summary>
        /// Headers are rebuilt on entering the Headers view, so they reflect the response active at
        /// that moment.
        /// </summary>
        private async Task HandlePanelViewTypeChanged(ResponsePanelViewType newViewType)
        {
            _panelViewType = newViewType;

            if (_panelViewType == ResponsePanelViewType.Headers)
            {
                LoadResponseHeaders();
            }

            // Showing Response/Raw again creates the editor anew; ShowResponseInEditor fills it.
            StateHasChanged();
        }

        /// <summary>Runs once a newly created editor exists: pushes the response in and formats it.</summary>
        private async Task ShowResponseInEditor()
        {
            try
            {
                await _editor.Editor.SetValue(_responseText ?? "");
                await FormatDocumentAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to show the response in the editor");
            }
        }

        /// <summary>
        /// Clearing first keeps repeated loads from duplicating rows; each header is marked as a
        /// system header and enabled, and with no response the list stays empty.
        /// </summary>
        private void LoadResponseHeaders()
        {
            _responseHeaders.Clear();
            if (AppState?.Active?.Response?.Headers != null)
            {
                foreach (var (key, value) in AppState.Active.Response.Headers)
                {
                    _responseHeaders.Add(new HeaderModel
                    {
                        Key = key,
                        Value = value,
                        IsSystemHeader = true,
                        Enabled = true
                    });
                }
            }
        }

        private async Task HandleViewTypeChanged(ResponseViewType newViewType)
        {
            _currentViewType = newViewType;
            // Switching from Text or HTML back to Raw recreates the editor; ShowResponseInEditor fills it.
            StateHasChanged();
        }

        /// <summary>
        /// The text is cached before any editor work, so Copy and ShowResponseInEditor see the
        /// newest response even if the editor calls below fail.
        /// </summary>
        public async void HandleAppStateChanged(SolveliaAppState state)
        {
            _responseText = state?.Active?.DisplayText ?? "";
            if (_panelViewType == ResponsePanelViewType.Headers)
            {
                LoadResponseHeaders();
            }
            if (_currentViewType == ResponseViewType.Raw)
            {
                // With no active response the editor is cleared instead of keeping the previous
                // body.
                if (state?.Active?.Response != null)
                {
                    try
                    {
                        await _editor.Editor.SetValue(state.Active.DisplayText);
                        await FormatDocumentAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "Failed to set response content in editor");
                    }
                }
                else
                {
                    try
                    {
                        await _editor.Editor.SetValue("");
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "Failed to clear response editor");
                    }
                }
            }
            // InvokeAsync runs the re-render on the component's dispatcher, since this handler is
            // raised by the shared state object rather than by the component.
            await InvokeAsync(StateHasChanged);
        }
        public async void Copy()
        {
            var contentToCopy = _responseText ?? "";

            // Try to get current content from editor if in Raw view
            if (_currentViewType == ResponseViewType.Raw && _editor?.Editor != null)
            {
                try
                {
                    var editorContent = await _editor.Editor.GetValue();
                    contentToCopy = editorContent ?? "";
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Failed to get response content from editor for copy");
                }
            }

            // Empty or whitespace-only content is never written to the clipboard, and no notice shows.
            if (!string.IsNullOrWhiteSpace(contentToCopy))
            {
                await JsApiService.CopyToClipboardAsync(contentToCopy);
                Snackbar.Add("Copied response body to clipboard", Severity.Info);
            }
        }

        /// <summary>
        /// The format action runs between two ToggleReadonly calls, which flip the editor's
        /// read-only state for the format and flip it back afterwards.
        /// </summary>
        private async Task FormatDocumentAsync()
        {
            try
            {
                await _editor.ToggleReadonly();
                // The id must match EditorId on the SolveliaEditor in the markup.
                await _editor.Editor.Trigger("solvelia-response-editor", "editor.action.formatDocument", "");
                await _editor.ToggleReadonly();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to format response document");
            }
        }

        /// <summary>
        /// Opens the editor's built-in find widget on the same editor id used for formatting.
        /// </summary>
        private async Task OpenSearchAsync()
        {
            try
            {
                await _editor.Editor.Trigger("solvelia-response-editor", "actions.find", "");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to open search dialog");
            }
        }
    }
}
