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
        __builder.AddComponentParameter(1, "Text", Text);
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SolveliaChip<T>>(3);
            __builder2.AddComponentParameter(4, "Class", Class);
            __builder2.AddComponentParameter(5, "Style", Style);
            __builder2.AddComponentParameter(6, "Size", Size);
            __builder2.AddComponentParameter(7, "Color", Color);
            __builder2.AddComponentParameter(8, "ChildContent", ChildContent);
            __builder2.AddComponentParameter(9, "Disabled", Disabled);
            __builder2.AddComponentParameter(10, "Value", Value);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
