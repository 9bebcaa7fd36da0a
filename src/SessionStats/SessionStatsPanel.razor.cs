/*
 * Renders the current session's statistics from an injected SessionStatsState, building the render
 * tree in code rather than in markup. BuildRenderTree draws a header row with a reset button.
 * Below it comes either an empty-state message, when no requests have been counted, or four stat
 * cards. Each card is laid out by RenderStatCard around a value fragment supplied by a per-card
 * method. The panel subscribes to the state's change event in OnInitialized, unsubscribes in
 * Dispose, and re-renders through InvokeAsync whenever the event fires.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.SessionStats;

/// <summary>
/// Rich panel for displaying session statistics.
/// </summary>
public class SessionStatsPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Shared state read on every render; injection sets it before OnInitialized runs, so the event
    /// subscription there can rely on it.
    /// </summary>
    [Inject] private SessionStatsState Stats { get; set; } = null!;

    /// <summary>
    /// Every nested RenderFragment gets its own builder frame, so sequence numbers restart at 0
    /// inside each lambda without clashing with the outer ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Class", "pa-2 w-100");
        builder.AddComponentParameter(2, "Spacing", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<SolveliaStack>(0);
            panel.AddComponentParameter(1, "Row", true);
            panel.AddComponentParameter(2, "Spacing", 2);
            panel.AddComponentParameter(3, "AlignItems", AlignItems.Center);
            panel.AddComponentParameter(4, "Class", "w-100");
            panel.AddAttribute(5, "ChildContent", (RenderFragment)RenderHeader);
            panel.CloseComponent();

            // Each branch sits in its own region (6 or 7), so the diff treats the empty state and
            // the cards as distinct subtrees. The helpers can then number their frames from 0.
            if (Stats.TotalRequests == 0)
            {
                panel.OpenRegion(6);
                RenderEmptyState(panel);
                panel.CloseRegion();
            }
            else
            {
                panel.OpenRegion(7);
                RenderStatCards(panel);
                panel.CloseRegion();
            }
        }));
        builder.CloseComponent();
        // Sequence 4 follows the SolveliaStack opened at 0 with parameters 1 to 3, so the style block
        // renders after the panel as a sibling of it, not inside it.
        builder.AddMarkupContent(4, "<style>\r\n    .stat-card {\r\n        background-color: var(--mud-palette-background-grey);\r\n    }\r\n</style>");
    }

    /// <summary>
    /// Header row with a title, a spacer and the reset button. The callback is created with this
    /// component as receiver, so ComponentBase re-renders the panel after Reset returns.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(2, "Class", "mud-text-secondary");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "This Session")));
        builder.CloseComponent();

        builder.OpenComponent<SolveliaSpacer>(4);
        builder.CloseComponent();

        builder.OpenComponent<SolveliaIconButton>(5);
        builder.AddComponentParameter(6, "Tooltip", "Reset Stats");
        builder.AddComponentParameter(7, "Size", Size.Small);
        builder.AddComponentParameter(8, "Icon", SolveliaIcons.Refresh);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, Reset));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it reads no state; it is only reached when TotalRequests is 0.
    /// </summary>
    private static void RenderEmptyState(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Justify", Justify.Center);
        builder.AddComponentParameter(3, "Class", "py-8 w-100");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SolveliaIcon>(0);
            content.AddComponentParameter(1, "Icon", SolveliaIcons.Stats);
            content.AddComponentParameter(2, "Size", Size.Large);
            content.AddComponentParameter(3, "Color", Color.Secondary);
            content.CloseComponent();

            content.OpenComponent<SolveliaText>(4);
            content.AddComponentParameter(5, "Typo", Typo.body2);
            content.AddComponentParameter(6, "Class", "mud-text-secondary");
            content.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "No requests yet")));
            content.CloseComponent();

            content.OpenComponent<SolveliaText>(8);
            content.AddComponentParameter(9, "Typo", Typo.caption);
            content.AddComponentParameter(10, "Class", "mud-text-secondary");
            content.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Send a request to start tracking")));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Four cards in fixed order, each in its own region because every RenderStatCard call reuses
    /// sequence numbers 0 to 3.
    /// </summary>
    private void RenderStatCards(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cards =>
        {
            cards.OpenRegion(0);
            // The streak icon switches colour at 3: a streak of 2 renders Default and a streak of
            // 3 renders Warning.
            RenderStatCard(cards, SolveliaIcons.Fire, Stats.SuccessStreak >= 3 ? Color.Warning : Color.Default,
                "Success Streak", value => RenderValue(value, Stats.SuccessStreak));
            cards.CloseRegion();

            cards.OpenRegion(1);
            RenderStatCard(cards, SolveliaIcons.Bolt, Color.Info, "Fastest Response", RenderFastestResponse);
            cards.CloseRegion();

            cards.OpenRegion(2);
            RenderStatCard(cards, SolveliaIcons.Trending, Color.Success, "Top Domain", RenderTopDomain);
            cards.CloseRegion();

            cards.OpenRegion(3);
            RenderStatCard(cards, SolveliaIcons.Request, Color.Primary, "Total Requests",
                value => RenderValue(value, Stats.TotalRequests));
            cards.CloseRegion();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared card layout: an icon beside a column holding the caption label above the caller's
    /// value fragment. The fragment runs inside region 4, so its own numbering can start at 0.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, string icon, Color iconColor, string label, RenderFragment value)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 0);
        builder.AddComponentParameter(2, "Class", "pa-3 rounded stat-card");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<SolveliaStack>(0);
            card.AddComponentParameter(1, "Row", true);
            card.AddComponentParameter(2, "Spacing", 2);
            card.AddComponentParameter(3, "AlignItems", AlignItems.Center);
            card.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<SolveliaIcon>(0);
                row.AddComponentParameter(1, "Icon", icon);
                row.AddComponentParameter(2, "Color", iconColor);
                row.CloseComponent();

                row.OpenComponent<SolveliaStack>(3);
                row.AddComponentParameter(4, "Spacing", 0);
                row.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<SolveliaText>(0);
                    column.AddComponentParameter(1, "Typo", Typo.caption);
                    column.AddComponentParameter(2, "Class", "mud-text-secondary");
                    column.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                    column.CloseComponent();

                    column.OpenRegion(4);
                    value(column);
                    column.CloseRegion();
                }));
                row.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Takes object so integer counts and preformatted strings share one h6 style; AddContent
    /// renders the value's string form.
    /// </summary>
    private static void RenderValue(RenderTreeBuilder builder, object? value)
    {
        builder.OpenComponent<SolveliaText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// With a measurement, shows the formatted time and puts the matching URL in a tooltip. Without
    /// one it falls back to "--" inside region 3, keeping that branch's numbering apart from the
    /// tooltip branch.
    /// </summary>
    private void RenderFastestResponse(RenderTreeBuilder builder)
    {
        if (Stats.FastestResponseMs.HasValue)
        {
            // Unwrapped into a local before the lambda captures it, so the tooltip fragment
            // formats a plain double when it renders later.
            var fastest = Stats.FastestResponseMs.Value;
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", Stats.FastestResponseUrl);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip => RenderValue(tooltip, FormatTime(fastest))));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenRegion(3);
            RenderValue(builder, "--");
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// A null domain from GetTopDomain means there is nothing to show yet, so "--" is rendered.
    /// Otherwise the text reads like "api.local (5)".
    /// </summary>
    private void RenderTopDomain(RenderTreeBuilder builder)
    {
        var (domain, count) = Stats.GetTopDomain();
        if (domain != null)
        {
            builder.OpenComponent<SolveliaText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body1);
            // Caps the width at 180px and truncates with an ellipsis so a long domain cannot
            // stretch the card.
            builder.AddComponentParameter(2, "Style", "max-width: 180px; overflow: hidden; text-overflow: ellipsis; white-space: nowrap;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(0, domain);
                text.AddContent(1, " ");
                text.OpenElement(2, "span");
                text.AddAttribute(3, "class", "mud-text-secondary");
                text.AddContent(4, "(");
                text.AddContent(5, count);
                text.AddContent(6, ")");
                text.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenRegion(4);
            RenderValue(builder, "--");
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Paired with the unsubscribe in Dispose; the handler is a method group, so the same delegate
    /// can be removed later.
    /// </summary>
    protected override void OnInitialized()
    {
        Stats.OnStatsChanged += HandleStatsChanged;
    }

    /// <summary>
    /// Removes the handler so that, if the state outlives this panel, raising the event no longer
    /// reaches a disposed component.
    /// </summary>
    public void Dispose()
    {
        Stats.OnStatsChanged -= HandleStatsChanged;
    }

    private void HandleStatsChanged()
    {
        // The event may fire outside the renderer's synchronization context, and InvokeAsync
        // dispatches StateHasChanged onto it.
        InvokeAsync(StateHasChanged);
    }

    private void Reset()
    {
        // Delegates entirely to the state. The button's EventCallback triggers the re-render
        // afterwards, even if the state raises no event.
        Stats.Reset();
    }

    /// <summary>
    /// Values below 1000 show as whole milliseconds and others as seconds with two decimals: 245.6
    /// gives "246ms" and 1234 gives "1.23s". The test uses the unrounded value, so 999.6 becomes
    /// "1000ms". Formatting follows the current culture's decimal separator.
    /// </summary>
    private string FormatTime(double ms)
    {
        if (ms < 1000)
            return $"{ms:F0}ms";
        return $"{ms / 1000:F2}s";
    }
}
