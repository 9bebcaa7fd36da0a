/*
 * Renders MudBlazor's MudText and forwards alignment, color, typography, child content and the
 * inherited Class and Style unchanged. Every enum parameter is always sent, so one left unset
 * passes its default value and overrides whatever default MudText would use.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaText : SolveliaBaseComponent
{
    [Parameter]
    public Align Align { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public Color Color { get; set; }

    [Parameter]
    public Typo Typo { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudText>(0);
        __builder.AddComponentParameter(1, "Align", Align);
        __builder.AddComponentParameter(2, "ChildContent", ChildContent);
        __builder.AddComponentParameter(3, "Class", Class);
        __builder.AddComponentParameter(4, "Color", Color);
        __builder.AddComponentParameter(5, "Style", Style);
        __builder.AddComponentParameter(6, "Typo", Typo);
        __builder.CloseComponent();
    }
}
