/*
 * Renders a MudChip<T> in the Text variant. It passes along the Class and Style values, size,
 * colour, content, disabled state and the chip's Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;
public class SolveliaChip<T> : SolveliaBaseComponent
{
  [Parameter]
  public RenderFragment ChildContent { get; set; } = null!;
  /// <summary>
  /// Color and Size have no initializer, so unless set they hold the default value of their enum.
  /// </summary>
  [Parameter]
  public Color Color { get; set; }
  [Parameter]
  public Size Size { get; set; }
  [Parameter]
  public T? Value { get; set; }
  [Parameter]
  public bool Disabled { get; set; } = false;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudChip<T>>(0);
    builder.AddComponentParameter(1, "Variant", (Variant?)Variant.Text);
    builder.AddComponentParameter(2, "Class", Class);
    builder.AddComponentParameter(3, "Style", Style);
    builder.AddComponentParameter(4, "Size", (Size?)Size);
    builder.AddComponentParameter(5, "Color", (Color?)Color);
    builder.AddComponentParameter(6, "ChildContent", ChildContent);
    builder.AddComponentParameter(7, "Disabled", Disabled);
    builder.AddComponentParameter(8, "Value", Value);
    builder.CloseComponent();
  }
}
