/*
 * Shows a size chip with DisplayText and, on hover, a MudTooltip that breaks response and request
 * sizes into body and header parts. BuildRenderTree renders the response section above the request
 * section, each through RenderSizeSection. That method draws a header with an icon and total, a
 * two-segment proportional bar and one row per part. Sizes are formatted through FormattingUtils
 * with the injected settings' SizeDisplay, so Settings must be available when the component
 * renders.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Settings;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Http;

public class SizeBreakdownTooltip : ComponentBase
{
    [Parameter]
    public string DisplayText { get; set; } = "";
    
    [Parameter]
    public HttpPayloadSize? RequestSize { get; set; }
    
    [Parameter]
    public HttpPayloadSize? ResponseSize { get; set; }

    /// <summary>
    /// Supplies the size display preference that FormatSize reads on every render.
    /// </summary>
    [Inject]
    private SettingsState Settings { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Arrow", true);
        builder.AddComponentParameter(2, "Placement", Placement.End);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "solvelia-metric-chip solvelia-metric-chip--size");
            content.OpenElement(6, "span");
            content.AddContent(7, DisplayText);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.AddComponentParameter(8, "TooltipContent", (RenderFragment)(content =>
        {
            content.OpenElement(9, "div");
            content.AddAttribute(10, "class", "solvelia-tooltip-panel solvelia-tooltip-panel--size");

            // A section is omitted when its size is null, so with both sizes null the panel
            // renders empty.
            if (ResponseSize != null)
            {
                RenderSizeSection(content, 11, ResponseSize, "solvelia-size-section",
                    SolveliaIcons.Response, Color.Success, "Response Size", false);
            }

            // The request section gets the bordered modifier only when a response section sits
            // above it.
            if (RequestSize != null)
            {
                // The request section starts at 59 because RenderSizeSection uses offsets up to
                // +47. The response block thus occupies 11 to 58, and the two sections never share
                // sequence numbers.
                RenderSizeSection(content, 59, RequestSize,
                    "solvelia-size-section " + (ResponseSize != null ? "solvelia-size-section--bordered" : ""),
                    SolveliaIcons.Request, Color.Info, "Request Size", true);
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one section, with seq as the base sequence and every child using a fixed offset from
    /// it. isRequest switches the CSS modifier classes so request bars and indicators can be styled
    /// apart from response ones.
    /// </summary>
    private void RenderSizeSection(RenderTreeBuilder builder, int seq, HttpPayloadSize size, string sectionClass,
        string icon, Color iconColor, string title, bool isRequest)
    {
        // Produces modifier suffixes such as "request-body" for requests, versus plain "body" for
        // responses.
        var prefix = isRequest ? "request-" : "";

        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", sectionClass);

        builder.OpenElement(seq + 2, "div");
        builder.AddAttribute(seq + 3, "class", "solvelia-size-header");
        builder.OpenElement(seq + 4, "div");
        builder.AddAttribute(seq + 5, "class", "solvelia-size-header-content");
        builder.OpenComponent<SolveliaIcon>(seq + 6);
        builder.AddComponentParameter(seq + 7, "Icon", icon);
        builder.AddComponentParameter(seq + 8, "Color", iconColor);
        builder.AddComponentParameter(seq + 9, "Size", Size.Small);
        builder.CloseComponent();
        // The title is inserted as raw markup rather than as escaped text.
        builder.AddMarkupContent(seq + 11, $"<span>{title}</span>");
        builder.CloseElement();
        builder.OpenElement(seq + 13, "span");
        builder.AddAttribute(seq + 14, "class", isRequest ? "solvelia-size-total solvelia-size-total--request" : "solvelia-size-total");
        // The header total is body plus headers.
        builder.AddContent(seq + 15, FormatSize(size.Body + size.Headers));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(seq + 17, "div");
        builder.AddAttribute(seq + 18, "class", "solvelia-size-bar-container");
        var total = size.Body + size.Headers;
        // With a zero total no segments are drawn, which also avoids dividing by zero, but the
        // empty container div is still emitted.
        if (total > 0)
        {
            // For a body of 300 and headers of 100, bodyPercent is 75.0 and headersPercent is
            // 25.0, so the two widths always add up to 100.
            var bodyPercent = (double)size.Body / total * 100.0;
            var headersPercent = 100.0 - bodyPercent;

            builder.OpenElement(seq + 19, "div");
            builder.AddAttribute(seq + 20, "class", isRequest ? "solvelia-size-bar solvelia-size-bar--request" : "solvelia-size-bar");
            builder.OpenElement(seq + 21, "div");
            builder.AddAttribute(seq + 22, "class", $"solvelia-size-bar-segment solvelia-size-bar-segment--{prefix}body");
            // Invariant "F1" formatting keeps a dot decimal, as in "75.0%", which CSS needs
            // whatever the current culture.
            builder.AddAttribute(seq + 23, "style", "width: " + bodyPercent.ToString("F1", CultureInfo.InvariantCulture) + "%;");
            builder.AddAttribute(seq + 24, "title", "Body: " + FormatSize(size.Body));
            builder.CloseElement();
            builder.OpenElement(seq + 26, "div");
            builder.AddAttribute(seq + 27, "class", $"solvelia-size-bar-segment solvelia-size-bar-segment--{prefix}headers");
            builder.AddAttribute(seq + 28, "style", "width: " + headersPercent.ToString("F1", CultureInfo.InvariantCulture) + "%;");
            builder.AddAttribute(seq + 29, "title", "Headers: " + FormatSize(size.Headers));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Adds one row per part, each with an indicator that matches its bar segment, a label and
        // the formatted size.
        builder.OpenElement(seq + 31, "div");
        builder.AddAttribute(seq + 32, "class", "solvelia-size-breakdown");

        builder.OpenElement(seq + 33, "div");
        builder.AddAttribute(seq + 34, "class", "solvelia-size-row");
        builder.AddMarkupContent(seq + 35, $"<div class=\"solvelia-size-indicator solvelia-size-indicator--{prefix}body\"></div>");
        builder.AddMarkupContent(seq + 36, "<span class=\"solvelia-size-label\">Body</span>");
        builder.OpenElement(seq + 37, "span");
        builder.AddAttribute(seq + 38, "class", "solvelia-size-value");
        builder.AddContent(seq + 39, FormatSize(size.Body));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(seq + 41, "div");
        builder.AddAttribute(seq + 42, "class", "solvelia-size-row");
        builder.AddMarkupContent(seq + 43, $"<div class=\"solvelia-size-indicator solvelia-size-indicator--{prefix}headers\"></div>");
        builder.AddMarkupContent(seq + 44, "<span class=\"solvelia-size-label\">Headers</span>");
        builder.OpenElement(seq + 45, "span");
        builder.AddAttribute(seq + 46, "class", "solvelia-size-value");
        builder.AddContent(seq + 47, FormatSize(size.Headers));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Sends every size through the shared formatter, using the SizeDisplay setting for units.
    /// </summary>
    private string FormatSize(long bytes)
    {
        return FormattingUtils.FormatSize(bytes, Settings.SizeDisplay);
    }
}
