using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

/// <summary>
/// Wraps a MudStack and passes on layout options, Class and Style.
/// </summary>
public class SolveliaStack : SolveliaBaseComponent
{
    [Parameter]
    public AlignItems AlignItems { get; set; }

    [Parameter]
    public Justify Justify { get; set; }

    [Parameter]
    public bool Row { get; set; }

    [Parameter]
    public int Spacing { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudStack>(0);
        // MudStack takes a nullable AlignItems; the value is always set, so the default enum value
        // is sent when the caller leaves AlignItems unset.
        __builder.AddComponentParameter(1, "AlignItems", AlignItems);
        __builder.AddComponentParameter(2, "ChildContent", ChildContent);
        __builder.AddComponentParameter(3, "Class", Class);
        __builder.AddComponentParameter(4, "Style", Style);
        __builder.AddComponentParameter(5, "Justify", Justify);
        __builder.AddComponentParameter(6, "Spacing", Spacing);
        __builder.AddComponentParameter(7, "Row", Row);
        __builder.CloseComponent();
    }
}
