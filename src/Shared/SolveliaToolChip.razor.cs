using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

/// <summary>
/// A SolveliaChip wrapped in a tooltip that shows Text. The chip's Value is passed through as type T.
/// </summary>
public class SolveliaToolChip<T> : SolveliaBaseComponent
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public Color Color { get; set; }

    [Parameter]
    public Size Size { get; set; } = Size.Small;

    /// <summary>
    /// default! hides the nullability warning. Callers that leave Value unset pass default(T) to
    /// the chip.
    /// </summary>
    [Parameter]
    public T Value { get; set; } = default!;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string Text { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The tooltip is always rendered, even when Text is empty, unlike SolveliaIconButton, which
        // skips it.
        __builder.OpenComponent<MudTooltip>(0);
        __builder.AddComponentParameter(1, "Text", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Text));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SolveliaChip<T>>(3);
            __builder2.AddComponentParameter(4, "Class", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((string?)Class));
            __builder2.AddComponentParameter(5, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((string?)Style));
            __builder2.AddComponentParameter(6, "Size", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Size));
            __builder2.AddComponentParameter(7, "Color", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color));
            __builder2.AddComponentParameter(8, "ChildContent", (object)ChildContent);
            __builder2.AddComponentParameter(9, "Disabled", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Disabled));
            __builder2.AddComponentParameter(10, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Value));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
