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
        // Cast to the nullable form MudStack's parameter takes; the value is always set, so the
        // default enum value is sent when the caller leaves AlignItems unset.
        __builder.AddComponentParameter(1, "AlignItems", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((AlignItems?)AlignItems));
        __builder.AddComponentParameter(2, "ChildContent", (object)ChildContent);
        __builder.AddComponentParameter(3, "Class", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((string?)Class));
        __builder.AddComponentParameter(4, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((string?)Style));
        __builder.AddComponentParameter(5, "Justify", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((Justify?)Justify));
        __builder.AddComponentParameter(6, "Spacing", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Spacing));
        __builder.AddComponentParameter(7, "Row", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Row));
        __builder.CloseComponent();
    }
}
