/*
 * Shows an HTML string inside a sandboxed iframe by handing it to a JavaScript module. The module
 * is imported on the first render. After that, HtmlContent and BaseUrl are pushed into the iframe
 * both after each render and whenever parameters are set. DisposeAsync releases the module.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Solvelia.Components.Http;

public class HtmlViewer : ComponentBase, IAsyncDisposable
{
    [Parameter]
    public string? HtmlContent { get; set; }

    [Parameter]
    public string? BaseUrl { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    private ElementReference _iframeRef;
    private IJSObjectReference? _module;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "html-viewer-container");
        builder.AddAttribute(2, "style", "height: 100%; width: 100%; overflow: auto;");
        builder.OpenElement(3, "iframe");
        // With sandbox set to only allow-same-origin, the framed document keeps its origin while
        // the browser blocks its scripts, forms and popups.
        builder.AddAttribute(4, "sandbox", "allow-same-origin");
        builder.AddAttribute(5, "style", "width: 100%; height: 100%; border: none; background: white;");
        builder.AddAttribute(6, "title", "HTML Response Preview");
        builder.AddElementReferenceCapture(7, reference => _iframeRef = reference);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/htmlViewer.js");
        }

        // Null or empty HtmlContent pushes nothing, so the iframe keeps whatever it last showed.
        if (_module != null && !string.IsNullOrEmpty(HtmlContent))
        {
            await _module.InvokeVoidAsync("setIframeContent", _iframeRef, HtmlContent, BaseUrl ?? "");
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Before the first render _module is still null, so this step skips and the first-render
        // push delivers the initial content.
        if (_module != null && !string.IsNullOrEmpty(HtmlContent))
        {
            await _module.InvokeVoidAsync("setIframeContent", _iframeRef, HtmlContent, BaseUrl ?? "");
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            await _module.DisposeAsync();
        }
    }
}
