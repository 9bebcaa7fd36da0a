/*
 * Draws a request's phase timings as an inline SVG bar whose segments are sized by each phase's
 * share of the total duration. GetSvgMarkup builds the SVG string on each render, and
 * BuildRenderTree inserts it unescaped as a MarkupString.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Http;

public class TimelineChart : ComponentBase
{
    [Parameter]
    public RequestTimeline? Timeline { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "margin: 8px 0;");
        builder.AddContent(2, (MarkupString)GetSvgMarkup());
        builder.CloseElement();
    }

    private string GetSvgMarkup()
    {
        // Phases appear in this fixed order, and a null Timeline leaves every duration null.
        var entries = new List<(string Name, TimeSpan? Duration)>
        {
            ("DNS", Timeline?.DnsLookup),
            ("TCP", Timeline?.TcpConnection),
            ("TLS", Timeline?.TlsHandshake),
            ("Request", Timeline?.RequestSent),
            ("Wait", Timeline?.WaitingForResponse),
            ("Download", Timeline?.ContentDownload)
        };

        // Filter out NullOrZero durations
        var validEntries = entries.Where(e => e.Duration.HasValue && e.Duration.Value.TotalMilliseconds > 0).ToList();

        // Prevent division by zero if TotalDuration is 0
        double totalMs = Timeline?.TotalDuration.TotalMilliseconds ?? 1.0;
        // A null Timeline already yields 1.0 from the fallback above, and this check also covers a
        // zero or negative total.
        if (totalMs <= 0) totalMs = 1.0;

        // Colours are assigned by position among the kept phases, not by phase name, so a phase's
        // colour shifts when an earlier phase is dropped.
        string[] colors = new[] 
        { 
            "#4caf50", // Green
            "#2196f3", // Blue
            "#ff9800", // Orange
            "#9c27b0", // Purple
            "#f44336", // Red
            "#00bcd4"  // Cyan
        };

        double currentX = 0.0;
        int colorIndex = 0;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("<svg width=\"100%\" height=\"60\">");

        // If no valid entries, draw a full grey bar
        if (validEntries.Count == 0)
        {
            sb.Append($"<rect x=\"0%\" y=\"10\" width=\"100%\" height=\"40\" fill=\"#e0e0e0\" opacity=\"0.5\" />");
            sb.Append($"<text x=\"50%\" y=\"35\" style=\"text-anchor: middle; font-size: 10px; fill: #666;\">No timeline data</text>");
        }
        else
        {
            foreach (var entry in validEntries)
            {
                // Each segment is at least 0.5% wide so that very short phases stay visible. For
                // example, with a 200 ms total, 20 ms of DNS gives 10%, and 50 ms of TCP then
                // gives 25% starting at x = 10%.
                double widthPercent = Math.Max(0.5, (entry.Duration.Value.TotalMilliseconds / totalMs) * 100.0);
                string color = colors[colorIndex % colors.Length];
                
                // Clamping at 100 stops minimum widths, or phases that sum past the total, from
                // running off the bar. Once the bar is full, later segments get zero width.
                double endX = Math.Min(100.0, currentX + widthPercent);
                double actualWidth = endX - currentX;
                
                double labelX = currentX + (actualWidth / 2.0);
                
                sb.Append(FormattableString.Invariant($"<rect x=\"{currentX:F2}%\" y=\"10\" width=\"{actualWidth:F2}%\" height=\"40\" fill=\"{color}\" opacity=\"0.7\" />"));

                // Only segments wider than 8% get a centred label, and narrower ones stay
                // unlabelled.
                if (actualWidth > 8)
                {
                    sb.Append(FormattableString.Invariant($"<text x=\"{labelX:F2}%\" y=\"35\" style=\"text-anchor: middle; font-size: 10px; fill: white; font-weight: bold;\">{entry.Name}</text>"));
                }

                // The next segment starts where this one ended, so segments sit end to end without
                // gaps.
                currentX = endX;
                colorIndex++;
            }
        }

        sb.Append("</svg>");
        return sb.ToString();
    }
}
