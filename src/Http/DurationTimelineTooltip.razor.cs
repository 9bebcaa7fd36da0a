/*
 * Renders a timing chip that shows a MudTooltip breaking one request's duration into phases when
 * hovered. GetTimelinePhases turns the nullable phase durations of Timeline into an ordered list
 * of name, duration and color. That list feeds both a proportional stacked bar and a per-phase
 * breakdown, followed by the total. FormatTime formats every duration shown, and GetShortName
 * shortens the names printed inside bar segments. When Timeline is null, the panel shows a
 * placeholder message instead.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Settings;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using MudBlazor;

namespace Solvelia.Components.Http;

public class DurationTimelineTooltip : ComponentBase
{
    [Parameter] public string DisplayText { get; set; } = "";
    [Parameter] public RequestTimeline? Timeline { get; set; }
    
    [Inject] private SettingsState Settings { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals per call site because Blazor matches old and new render
    /// trees by them; inside the loops the same numbers repeat for each phase.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Arrow", true);
        builder.AddComponentParameter(2, "Placement", Placement.End);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(chip =>
        {
            chip.OpenElement(4, "div");
            chip.AddAttribute(5, "class", "solvelia-metric-chip solvelia-metric-chip--timing");
            chip.OpenComponent<SolveliaIcon>(6);
            chip.AddComponentParameter(7, "Icon", SolveliaIcons.Time);
            chip.AddComponentParameter(8, "Color", Color.Inherit);
            chip.AddComponentParameter(9, "Size", Size.Small);
            chip.CloseComponent();
            chip.AddMarkupContent(10, " ");
            chip.OpenElement(11, "span");
            chip.AddContent(12, DisplayText);
            chip.CloseElement();
            chip.CloseElement();
        }));
        builder.AddComponentParameter(13, "TooltipContent", (RenderFragment)(panel =>
        {
            panel.OpenElement(14, "div");
            panel.AddAttribute(15, "class", "solvelia-tooltip-panel solvelia-tooltip-panel--timeline");

            panel.OpenElement(16, "div");
            panel.AddAttribute(17, "class", "solvelia-tooltip-header");
            panel.OpenComponent<SolveliaIcon>(18);
            panel.AddComponentParameter(19, "Icon", SolveliaIcons.Time);
            panel.AddComponentParameter(20, "Color", Color.Warning);
            panel.AddComponentParameter(21, "Size", Size.Small);
            panel.CloseComponent();
            panel.AddMarkupContent(22, " ");
            panel.AddMarkupContent(23, "<span>Request Timeline</span>");
            panel.CloseElement();

            if (Timeline != null)
            {
                // Phases whose duration is null are already dropped here, so the bar and the
                // breakdown show only measured phases, in the fixed order GetTimelinePhases
                // defines.
                var phases = GetTimelinePhases();
                var totalMs = Timeline.TotalDuration.TotalMilliseconds;
                // A zero total would divide by zero in the width calculation, so any total of zero
                // or less is replaced by a 1 ms divisor.
                if (totalMs <= 0)
                {
                    totalMs = 1;
                }

                panel.OpenElement(24, "div");
                panel.AddAttribute(25, "class", "solvelia-timeline-chart");
                foreach (var phase in phases)
                {
                    // Width is the phase's share of the total in percent, raised to at least 2 so
                    // tiny phases stay visible: with a 200 ms total, 1 ms gives 0.5, which becomes
                    // 2, and 50 ms gives 25.
                    var width = Math.Max(2, phase.Duration.TotalMilliseconds / totalMs * 100);
                    // Only segments wider than 12% get a text label; narrower ones show their name
                    // and time only through the title attribute, so 25% shows "Wait" but 10% shows
                    // no text.
                    var showLabel = width > 12;

                    panel.OpenElement(26, "div");
                    panel.AddAttribute(27, "class", "solvelia-timeline-segment");
                    // Invariant culture keeps the decimal separator a dot, since CSS cannot parse
                    // a width such as "12,5%" produced under some cultures.
                    panel.AddAttribute(28, "style", $"width: {width.ToString("F1", CultureInfo.InvariantCulture)}%; background: {phase.Color};");
                    panel.AddAttribute(29, "title", $"{phase.Name}: {FormatTime(phase.Duration)}");
                    if (showLabel)
                    {
                        panel.AddContent(30, GetShortName(phase.Name));
                    }
                    panel.CloseElement();
                }
                panel.CloseElement();

                panel.OpenElement(31, "div");
                panel.AddAttribute(32, "class", "solvelia-timeline-breakdown");
                // The breakdown walks the same phase list as the bar, so its rows match the
                // segments in order and color.
                foreach (var phase in phases)
                {
                    panel.OpenElement(33, "div");
                    panel.AddAttribute(34, "class", "solvelia-timeline-row");
                    panel.OpenElement(35, "div");
                    panel.AddAttribute(36, "class", "solvelia-timeline-indicator");
                    panel.AddAttribute(37, "style", $"background: {phase.Color};");
                    panel.CloseElement();
                    panel.AddMarkupContent(38, " ");
                    panel.OpenElement(39, "span");
                    panel.AddAttribute(40, "class", "solvelia-timeline-label");
                    panel.AddContent(41, phase.Name);
                    panel.CloseElement();
                    panel.AddMarkupContent(42, " ");
                    panel.OpenElement(43, "span");
                    panel.AddAttribute(44, "class", "solvelia-timeline-value");
                    panel.AddContent(45, FormatTime(phase.Duration));
                    panel.CloseElement();
                    panel.CloseElement();
                }
                // The total is read from Timeline.TotalDuration as given and is not summed from
                // the listed phases here.
                panel.OpenElement(46, "div");
                panel.AddAttribute(47, "class", "solvelia-timeline-total");
                panel.AddMarkupContent(48, "<span class=\"solvelia-timeline-label\">Total</span> ");
                panel.OpenElement(49, "span");
                panel.AddAttribute(50, "class", "solvelia-timeline-value solvelia-timeline-value--total");
                panel.AddContent(51, FormatTime(Timeline.TotalDuration));
                panel.CloseElement();
                panel.CloseElement();
                panel.CloseElement();
            }
            else
            {
                panel.OpenElement(52, "div");
                panel.AddAttribute(53, "class", "solvelia-timeline-empty");
                panel.OpenComponent<MudText>(54);
                panel.AddComponentParameter(55, "Typo", Typo.body2);
                panel.AddComponentParameter(56, "Class", "mud-text-secondary");
                panel.AddComponentParameter(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, "Timeline data not available")));
                panel.CloseComponent();
                panel.CloseElement();
            }

            panel.CloseElement();
        }));
        builder.CloseComponent();
    }
    
    /// <summary>
    /// Reads Settings.TimeDisplay on every call, so all durations in the panel follow the setting
    /// current at render time.
    /// </summary>
    private string FormatTime(TimeSpan duration)
    {
        return FormattingUtils.FormatTime(duration, Settings.TimeDisplay);
    }
    
    /// <summary>
    /// Each tuple pairs a display name, the nullable duration from Timeline and a segment color;
    /// Where keeps only phases with a value and Select unwraps them, so an all-null timeline yields
    /// an empty list. The array order sets the left-to-right segment order and the row order.
    /// </summary>
    private List<(string Name, TimeSpan Duration, string Color)> GetTimelinePhases()
    {
        if (Timeline == null) return [];
        
        return new[]
        {
            ("DNS Lookup", Timeline.DnsLookup, "#4caf50"),
            ("TCP Connection", Timeline.TcpConnection, "#2196f3"),
            ("TLS Handshake", Timeline.TlsHandshake, "#9c27b0"),
            ("Request Sent", Timeline.RequestSent, "#00bcd4"),
            ("Waiting for Response", Timeline.WaitingForResponse, "#f44336"),
            ("Content Download", Timeline.ContentDownload, "#ff9800")
        }.Where(p => p.Item2.HasValue).Select(p => (p.Item1, p.Item2!.Value, p.Item3)).ToList();
    }
    
    /// <summary>
    /// Keys must match the phase names in GetTimelinePhases exactly; any other name falls through
    /// and is shown in full.
    /// </summary>
    private string GetShortName(string name)
    {
        return name switch
        {
            "DNS Lookup" => "DNS",
            "TCP Connection" => "TCP",
            "TLS Handshake" => "TLS",
            "Request Sent" => "Send",
            "Waiting for Response" => "Wait",
            "Content Download" => "Download",
            _ => name
        };
    }
}
