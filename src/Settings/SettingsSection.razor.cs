/*
 * Renders a titled group of settings as a full-width vertical stack with spacing 2. The stack
 * holds a header row with an icon followed by an h6 title, then a divider, then the caller's
 * content. The header is itself a nested horizontal stack, so the title sits beside the icon
 * rather than under it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Settings;

/// <summary>
/// A simple settings section wrapper that provides a title and content area
/// for grouping related settings together.
/// </summary>
public class SettingsSection : ComponentBase
{
    /// <summary>
    /// Given to the header icon as it is. Unlike BaseSettingItem's label and chip, the icon is
    /// rendered even when this is left at its empty default.
    /// </summary>
    [Parameter]
    public string Icon { get; set; } = "";

    [Parameter]
    public string Title { get; set; } = "";

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "Class", "w-100");
        // Without Row this outer stack is vertical, so the header, divider and content are placed
        // top to bottom in the order they are added below.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(section =>
        {
            section.OpenComponent<SolveliaStack>(4);
            section.AddComponentParameter(5, "Spacing", 2);
            section.AddComponentParameter(6, "Class", "w-100");
            // Row makes the header horizontal, putting the icon to the left of the title with a
            // gap of 2.
            section.AddComponentParameter(7, "Row", true);
            section.AddComponentParameter(8, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<SolveliaIcon>(9);
                header.AddComponentParameter(10, "Icon", Icon);
                header.CloseComponent();

                header.OpenComponent<SolveliaText>(12);
                header.AddComponentParameter(13, "Typo", Typo.h6);
                header.AddComponentParameter(14, "ChildContent", (RenderFragment)(title => title.AddContent(15, Title)));
                header.CloseComponent();
            }));
            section.CloseComponent();

            // The divider separates the header from the settings beneath it.
            section.OpenComponent<SolveliaDivider>(17);
            section.CloseComponent();

            // The caller's content goes last, after the divider, as the section's body.
            section.AddContent(19, ChildContent);
        }));
        builder.CloseComponent();
    }
}
