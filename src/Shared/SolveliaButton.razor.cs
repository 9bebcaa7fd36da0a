/*
 * Renders a MudButton and passes each parameter to it unchanged. Defaults are an outlined,
 * primary-coloured button with primary icon colour. Links, disabling, icons and content all pass
 * through the same way.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaButton : SolveliaBaseComponent
{

  [Parameter]
  public EventCallback OnClick { get; set; }
  [Parameter]
  public RenderFragment ChildContent { get; set; } = null!;
  [Parameter]
  public bool Disabled { get; set; } = false;
  [Parameter]
  public Variant Variant { get; set; } = Variant.Outlined;
  [Parameter]
  public Color Color { get; set; } = Color.Primary;
  [Parameter]
  public string Icon { get; set; } = "";
  [Parameter]
  public string IconClass { get; set; } = "";
  [Parameter]
  public Color IconColor { get; set; } = Color.Primary;
  [Parameter]
  public string Target { get; set; } = "";
  [Parameter]
  public string Href { get; set; } = "";

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudButton>(0);
    builder.AddComponentParameter(1, "Class", Class);
    builder.AddComponentParameter(2, "Style", Style);
    builder.AddComponentParameter(3, "Variant", Variant);
    builder.AddComponentParameter(4, "Target", Target);
    builder.AddComponentParameter(5, "Href", Href);
    builder.AddComponentParameter(6, "ChildContent", ChildContent);
    builder.AddComponentParameter(7, "Disabled", Disabled);
    // Icon becomes the button's StartIcon, so the icon sits before ChildContent.
    builder.AddComponentParameter(8, "StartIcon", Icon);
    builder.AddComponentParameter(9, "IconClass", IconClass);
    builder.AddComponentParameter(10, "IconColor", IconColor);
    builder.AddComponentParameter(11, "Color", Color);
    // OnClick is wrapped as a mouse-event callback with this component as receiver. After the
    // handler runs, this component is re-rendered too. The MouseEventArgs are dropped, since
    // OnClick takes no arguments.
    builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
    builder.CloseComponent();
  }
}
