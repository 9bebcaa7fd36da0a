/*
 * Shows a hover-opened MudBlazor menu. Its activator text displays the current Value, and it has
 * one menu item per entry in Items. Clicking an item stores it in Value and raises ValueChanged,
 * so a parent can bind both ways. GetDisplayText turns a value into text for both the activator
 * and the items. GetItemClass picks out the item that equals Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class PanelViewDropdown<T> : ComponentBase
{
  [Parameter]
  public T Value { get; set; } = default!;
  [Parameter]
  public EventCallback<T> ValueChanged { get; set; }
  [Parameter]
  public IEnumerable<T> Items { get; set; } = Enumerable.Empty<T>();
  [Parameter]
  public Func<T, string>? DisplayTextSelector { get; set; }

  private MudMenu _menu = null!;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudMenu>(0);
    builder.AddComponentParameter(1, "AnchorOrigin", (Origin?)Origin.BottomLeft);
    builder.AddComponentParameter(2, "TransformOrigin", Origin.TopLeft);
    builder.AddComponentParameter(3, "Dense", true);
    builder.AddComponentParameter(4, "ListClass", "pa-1");
    builder.AddComponentParameter(5, "ActivationEvent", MouseEvent.MouseOver);
    // The activator fragment calls GetDisplayText(Value) again on each render, so it always shows
    // the latest Value.
    builder.AddAttribute(6, "ActivatorContent", (RenderFragment)(activator =>
    {
      activator.OpenComponent<SolveliaText>(7);
      activator.AddComponentParameter(8, "Typo", Typo.body1);
      activator.AddComponentParameter(9, "Class", "panel-view-dropdown-activator");
      activator.AddComponentParameter(10, "Style", "cursor: pointer;");
      activator.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
      {
        content.AddContent(12, GetDisplayText(Value));
      }));
      activator.CloseComponent();
    }));
    builder.AddAttribute(13, "ChildContent", (RenderFragment)(menuContent =>
    {
      // Items are rendered with the same sequence numbers on every pass and no key, so Blazor
      // matches menu items by their position in Items.
      foreach (var item in Items)
      {
        menuContent.OpenComponent<MudMenuItem>(14);
        menuContent.AddComponentParameter(15, "Class", GetItemClass(item));
        // C# gives each foreach pass its own item variable, so each click handler selects the item
        // it was built for.
        menuContent.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(item)));
        menuContent.AddAttribute(17, "ChildContent", (RenderFragment)(itemContent =>
        {
          itemContent.AddContent(18, GetDisplayText(item));
        }));
        menuContent.CloseComponent();
      }
    }));
    builder.AddComponentReferenceCapture(19, value => _menu = (MudMenu)value);
    builder.CloseComponent();
  }

  /// <summary>
  /// A null item gives an empty string. Otherwise DisplayTextSelector is used if it is set. If not,
  /// ToString is used, and a null result from it also becomes an empty string.
  /// </summary>
  private string GetDisplayText(T item)
  {
    if (item == null)
      return "";

    if (DisplayTextSelector != null)
      return DisplayTextSelector(item);

    return item.ToString() ?? "";
  }

  /// <summary>
  /// An item equal to Value gets "list-item-active rounded-lg px-2 py-0". Any other item gets "
  /// rounded-lg px-2 py-0", with a leading space.
  /// </summary>
  private string GetItemClass(T item)
  {
    var classes = "";
    if (EqualityComparer<T>.Default.Equals(item, Value))
      classes += "list-item-active";
    classes += " rounded-lg px-2 py-0";
    return classes;
  }

  /// <summary>
  /// Value is set before ValueChanged runs, so the new selection shows even if the parent does not
  /// send the value back. If nothing is bound to ValueChanged, the invoke does nothing.
  /// </summary>
  private async Task SelectItem(T item)
  {
    Value = item;
    await ValueChanged.InvokeAsync(item);
  }
}
