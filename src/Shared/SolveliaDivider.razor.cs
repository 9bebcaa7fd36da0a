/*
 * Renders a MudDivider that passes along the Class and Style values and is horizontal unless
 * Vertical is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;
public class SolveliaDivider : SolveliaBaseComponent {
  [Parameter]
  public bool Vertical { get; set; } = false;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudDivider>(0);
    builder.AddComponentParameter(1, "Class", Class);
    builder.AddComponentParameter(2, "Style", Style);
    builder.AddComponentParameter(3, "Vertical", Vertical);
    builder.CloseComponent();
  }
}
