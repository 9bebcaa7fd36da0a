/*
 * Lays out one settings row as a full-width, horizontal, vertically centred stack. From left to
 * right it holds the item's text, then an optional secondary label, then an optional tooltip chip,
 * then a spacer, and last whatever content the caller passes in. ActionSettingItem and
 * BooleanSettingItem render this component and supply their button or switch as that trailing
 * content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Settings.Controls;

public class BaseSettingItem : ComponentBase
{
    [Parameter]
    public string Text { get; set; } = "";

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Passed straight to the row stack as the gap between its elements; defaults to 3.
    /// </summary>
    [Parameter]
    public int Spacing { get; set; } = 3;
    
    [Parameter]
    public ToolChipData? ToolChip { get; set; }

    /// <summary>
    /// ChipText becomes the chip's value and TooltipText its tooltip text; the chip is drawn only
    /// when ChipText is not blank.
    /// </summary>
    public record ToolChipData(string ChipText, string TooltipText);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Class", "w-100");
        builder.AddComponentParameter(3, "Spacing", Spacing);
        builder.AddComponentParameter(4, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<SolveliaText>(6);
            row.AddComponentParameter(7, "Typo", Typo.subtitle1);
            row.AddComponentParameter(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, Text)));
            row.CloseComponent();

            // A null, empty or whitespace-only label (for example "  ") renders nothing, so rows
            // without a label have no empty secondary text.
            if (!string.IsNullOrWhiteSpace(Label))
            {
                row.OpenComponent<SolveliaText>(10);
                row.AddComponentParameter(11, "Typo", Typo.subtitle2);
                row.AddComponentParameter(12, "Class", "mud-text-secondary");
                row.AddComponentParameter(13, "ChildContent", (RenderFragment)(label => label.AddContent(14, Label)));
                row.CloseComponent();
            }

            // With a null ToolChip the null-conditional yields null, which counts as blank, so the
            // ToolChip! access below is only reached with a non-null record; TooltipText itself is
            // not checked.
            if (!string.IsNullOrWhiteSpace(ToolChip?.ChipText))
            {
                row.OpenComponent<SolveliaToolChip<string>>(15);
                row.AddComponentParameter(16, "Value", ToolChip!.ChipText);
                row.AddComponentParameter(17, "Text", ToolChip.TooltipText);
                row.CloseComponent();
            }

            // The spacer takes the remaining width, which pushes ChildContent to the right edge of
            // the row.
            row.OpenComponent<SolveliaSpacer>(18);
            row.CloseComponent();

            row.AddContent(20, ChildContent);
        }));
        builder.CloseComponent();
    }
}
