/*
 * Renders a Fluent UI splitter with two panels. It forwards the panel content, sizes, orientation
 * and resize callback, and fixes both minimum panel sizes at 50px and the bar width at 2. It also
 * colors the bar through MudBlazor palette variables.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace Solvelia.Components.Shared;

public class SolveliaSplitter : SolveliaBaseComponent
{
    [Parameter]
    public RenderFragment Panel1 { get; set; }

    [Parameter]
    public RenderFragment Panel2 { get; set; }

    [Parameter]
    public string Panel1Size { get; set; } = "50%";

    [Parameter]
    public string Panel2Size { get; set; } = "50%";

    [Parameter]
    public Orientation Orientation { get; set; }

    [Parameter]
    public EventCallback<SplitterResizedEventArgs> SplitterResized { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<FluentSplitter>(0);
        __builder.AddComponentParameter(1, "Panel1", Panel1);
        // A null size is sent as an empty string instead of null. Both sizes default to 50%.
        __builder.AddComponentParameter(2, "Panel1Size", Panel1Size ?? "");
        __builder.AddComponentParameter(3, "Panel1MinSize", "50px");
        __builder.AddComponentParameter(4, "Panel2", Panel2);
        __builder.AddComponentParameter(5, "Panel2Size", Panel2Size ?? "");
        __builder.AddComponentParameter(6, "Panel2MinSize", "50px");
        // Class is joined with a leading space, so a null Class gives " mud-height-full". The
        // splitter gets that class in every case.
        __builder.AddComponentParameter(7, "Class", Class + " mud-height-full");
        // These CSS custom properties map the splitter's stroke colors to MudBlazor palette
        // variables and make the strong rest stroke fully transparent. With a null Style, the
        // string simply starts with the semicolon.
        __builder.AddComponentParameter(8, "Style", Style + "; --neutral-stroke-rest: var(--mud-palette-tertiary); --neutral-stroke-hover: var(--mud-palette-primary); --neutral-stroke-active: var(--mud-palette-primary-lighten); --neutral-stroke-strong-rest:rgb(255 255 255 / 0%)");
        __builder.AddComponentParameter(9, "BarSize", 2);
        __builder.AddComponentParameter(10, "OnResized", SplitterResized);
        __builder.AddComponentParameter(11, "Orientation", Orientation);
        __builder.CloseComponent();
    }
}
