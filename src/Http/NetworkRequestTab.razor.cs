/*
 * Renders a compact tab header for a network request inside a borderless, square, transparent
 * MudPaper that is capped at 160px wide and centers its children in a flex row. The paper's
 * content adds an HTTP method chip only when the wrapped request has a method, then
 * primary-colored text showing the request URI.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Http;

public class NetworkRequestTab : ComponentBase
{
    [Parameter]
    public SolveliaNetworkRequest Request { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, nameof(MudPaper.Elevation), 0);
        builder.AddComponentParameter(2, nameof(MudPaper.Outlined), false);
        builder.AddComponentParameter(3, nameof(MudPaper.Square), true);
        builder.AddComponentParameter(4, nameof(MudPaper.MaxWidth), "160px");
        builder.AddComponentParameter(5, nameof(MudPaper.Class), "bg-transparent d-flex");
        builder.AddComponentParameter(6, nameof(MudPaper.Style), "align-items: center;");
        builder.AddComponentParameter(7, nameof(MudPaper.ChildContent), (RenderFragment)RenderHeader);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Null-conditional access lets a missing Request or inner request skip the chip instead of
        // throwing.
        HttpMethod method = Request?.Request?.Method;
        if (method != null)
        {
            builder.OpenComponent<HttpMethodChip>(8);
            builder.AddComponentParameter(9, "Method", method);
            builder.CloseComponent();
        }

        builder.OpenComponent<SolveliaText>(10);
        // Truncation keeps long URIs inside the 160px width set on the paper.
        builder.AddComponentParameter(11, "Class", "text-truncate");
        builder.AddComponentParameter(12, "Typo", Typo.body2);
        builder.AddComponentParameter(13, "Color", Color.Primary);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)RenderTitle);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        // A URI of "   " or null shows "Untitled"; any other value is shown unchanged.
        string title = !string.IsNullOrWhiteSpace(Request?.Request?.RequestUri)
            ? Request.Request.RequestUri
            : "Untitled";
        builder.AddContent(15, title);
    }
}
