/*
 * Wraps a string MudTextField with an icon at the start and a clear button. Input and InputChanged
 * form a bindable pair that is passed straight through to the field's Value and ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaClearableTextField<T> : SolveliaBaseComponent
{
  MudTextField<string> _ref = null!;

  [Parameter]
  public string Input { get; set; } = "";
  [Parameter]
  public EventCallback<string> InputChanged { get; set; } = EventCallback<string>.Empty;
  [Parameter]
  public string Placeholder { get; set; } = "";
  [Parameter]
  public string Icon { get; set; } = "";
  [Parameter]
  public bool Required { get; set; } = false;
  [Parameter]
  public bool Underline { get; set; } = true;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudTextField<string>>(0);
    builder.AddComponentParameter(1, "Value", Input);
    // InputChanged is rebuilt with this component as receiver, so this component re-renders after
    // the parent's handler finishes.
    builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, InputChanged));
    builder.AddComponentParameter(3, "Placeholder", Placeholder);
    builder.AddComponentParameter(4, "Adornment", Adornment.Start);
    // With Immediate off, the field reports its value when it commits, not on every keystroke.
    builder.AddComponentParameter(5, "Immediate", false);
    builder.AddComponentParameter(6, "AdornmentIcon", Icon);
    builder.AddComponentParameter(7, "Required", Required);
    builder.AddComponentParameter(8, "IconSize", Size.Medium);
    // "mt-0 " always comes first. An empty Class leaves just "mt-0 ".
    builder.AddComponentParameter(9, "Class", "mt-0 " + Class);
    builder.AddComponentParameter(10, "Underline", Underline);
    builder.AddComponentParameter(11, "Clearable", true);
    builder.AddComponentReferenceCapture(12, value => _ref = (MudTextField<string>)value);
    builder.CloseComponent();
  }
}
