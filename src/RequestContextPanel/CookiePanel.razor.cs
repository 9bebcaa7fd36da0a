/*
 * Renders a vertical split view in which the top pane lists cookie names from the cookie service
 * and the bottom pane hosts an editor that shows response cookies as indented JSON. The editor
 * text is refreshed during initialization, when the editor reports that it is ready, and whenever
 * the app state raises its active-request event. The component subscribes to that event in
 * OnInitialized and unsubscribes in Dispose. Response cookies come from the app state's active
 * request and fall back to the NetworkRequest parameter.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Services;
using Solvelia.Components.Shared;

namespace Solvelia.Components.RequestContextPanel;

public class CookiePanel : ComponentBase, IDisposable
{
    [Parameter]
    public SolveliaNetworkRequest? NetworkRequest { get; set; }

    [Inject] public ICookieService CookieService { get; set; } = default!;
    [Inject] public SolveliaAppState AppState { get; set; } = default!;
    [Inject] public ILogger<CookiePanel> Logger { get; set; } = default!;

    private List<Cookie> _cookies = new();
    /// <summary>
    /// Filled by the reference capture during rendering, so it stays null until the first render
    /// has run.
    /// </summary>
    private SolveliaEditor? _cookiesEditor;

    /// <summary>
    /// The tree is built by hand with constant sequence numbers. Blazor's diffing treats each
    /// number as the same position across renders, so new frames need fresh numbers rather than a
    /// renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Class", "w-100 h-100");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<SolveliaSplitter>(3);
            stack.AddComponentParameter(4, "Orientation", Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical);
            stack.AddComponentParameter(5, "Class", "w-100");
            stack.AddAttribute(6, "Panel1", (RenderFragment)(panel =>
            {
                panel.OpenComponent<MudPaper>(7);
                panel.AddComponentParameter(8, "Elevation", 0);
                panel.AddComponentParameter(9, "Height", "100%");
                panel.AddComponentParameter(10, "Width", "100%");
                panel.AddComponentParameter(11, "Class", "p-1");
                panel.AddAttribute(12, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<SolveliaText>(13);
                    paper.AddComponentParameter(14, "Typo", Typo.body1);
                    paper.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Request Cookies")));
                    paper.CloseComponent();
                    paper.AddMarkupContent(17, "\r\n            ");
                    paper.OpenComponent<SolveliaSpacer>(18);
                    paper.CloseComponent();
                    paper.AddMarkupContent(19, "\r\n            ");
                    paper.OpenComponent<SolveliaStack>(20);
                    paper.AddComponentParameter(21, "Spacing", 1);
                    paper.AddAttribute(22, "ChildContent", (RenderFragment)(list =>
                    {
                        // This pane reads the service on every render, not the request's response,
                        // and shows only each cookie's name.
                        foreach (var cookie in CookieService.GetCookies())
                        {
                            list.OpenComponent<SolveliaText>(23);
                            list.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, cookie.Name)));
                            list.CloseComponent();
                        }
                    }));
                    paper.CloseComponent();
                }));
                panel.CloseComponent();
            }));
            stack.AddAttribute(26, "Panel2", (RenderFragment)(panel =>
            {
                panel.OpenComponent<MudPaper>(27);
                panel.AddComponentParameter(28, "Elevation", 0);
                panel.AddComponentParameter(29, "Height", "100%");
                panel.AddComponentParameter(30, "Width", "100%");
                panel.AddComponentParameter(31, "Class", "d-flex flex-column");
                panel.AddAttribute(32, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<SolveliaText>(33);
                    paper.AddComponentParameter(34, "Typo", Typo.body1);
                    paper.AddComponentParameter(35, "Class", "p-1");
                    paper.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, "Response Cookies")));
                    paper.CloseComponent();
                    paper.AddMarkupContent(38, "\r\n                ");
                    paper.OpenElement(39, "div");
                    paper.AddAttribute(40, "class", "flex-grow-1");
                    paper.AddAttribute(41, "style", "min-height: 0;");
                    paper.OpenComponent<SolveliaEditor>(42);
                    paper.AddComponentParameter(43, "EditorId", "solvelia-cookie-panel-editor");
                    // This callback fills the editor once it is ready, which covers calls that
                    // returned early because the editor did not yet exist.
                    paper.AddComponentParameter(44, "OnDidInit", EventCallback.Factory.Create(this, UpdateCookiesEditor));
                    paper.AddComponentReferenceCapture(45, value => _cookiesEditor = (SolveliaEditor)value);
                    paper.CloseComponent();
                    paper.CloseElement();
                }));
                panel.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // This must stay paired with the unsubscribe in Dispose, or the app state keeps calling
        // into a disposed component.
        AppState.OnActiveNetworkRequestChanged += HandleActiveNetworkRequestChanged;
    }

    protected override async Task OnInitializedAsync()
    {
        // The yield inside UpdateCookiesEditor lets the first render run and capture the editor
        // reference before the null check.
        await UpdateCookiesEditor();
        await base.OnInitializedAsync();
    }

    public void Dispose()
    {
        AppState.OnActiveNetworkRequestChanged -= HandleActiveNetworkRequestChanged;
    }

    /// <summary>
    /// The request argument is ignored because GetCookiesJson reads AppState.Active itself.
    /// InvokeAsync moves the work onto the renderer's dispatcher, since the event may be raised off
    /// that context.
    /// </summary>
    private async void HandleActiveNetworkRequestChanged(SolveliaNetworkRequest request)
    {
        await InvokeAsync(async () =>
        {
            await UpdateCookiesEditor();
            StateHasChanged();
        });
    }

    private async Task UpdateCookiesEditor()
    {
        await Task.Yield();
        // Returns quietly while either the component or its inner editor is missing, and the
        // OnDidInit callback fills it in later.
        if (_cookiesEditor?.Editor is null) return;
        try
        {
            var json = GetCookiesJson();
            await _cookiesEditor.Editor.SetValue(json);
        }
        catch (Exception ex)
        {
            // Failures from building or setting the JSON are logged as warnings and not rethrown.
            Logger.LogWarning(ex, "Failed to update cookies editor");
        }
    }

    private string GetCookiesJson()
    {
        // The active request wins. If AppState.Active has no response, the NetworkRequest
        // parameter's response cookies are used instead.
        var cookies = AppState?.Active?.Response?.Cookies ?? NetworkRequest?.Response?.Cookies;
        // A missing or empty collection yields an empty JSON array, so the editor is cleared
        // rather than left showing old cookies.
        if (cookies is null || !cookies.Any()) return "[]";

        // Projects each cookie into an anonymous object so that only these fields are serialized.
        var list = cookies.Select(c => new
        {
            c.Name,
            c.Value,
            c.Domain,
            c.Path,
            Expires = c.Expires != DateTime.MinValue ? c.Expires.ToString("O") : null,
            c.Secure,
            c.HttpOnly,
            c.Expired,
        })
        .ToList();

        // With default options, the property names keep their PascalCase form, such as "Name" and
        // "HttpOnly".
        return System.Text.Json.JsonSerializer.Serialize(list, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
    }
}
