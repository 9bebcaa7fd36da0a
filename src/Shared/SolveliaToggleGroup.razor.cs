/*
 * Renders a MudBlazor toggle group with one toggle item for each element of Items. The group has a
 * fixed look: small, outlined, primary colored, rounded and without check marks. Selection binds
 * through Value and ValueChanged, and GetDisplayText supplies each item's label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaToggleGroup<T> : ComponentBase
{
    [Parameter]
    public T Value { get; set; }

    [Parameter]
    public EventCallback<T> ValueChanged { get; set; }

    [Parameter]
    public IEnumerable<T> Items { get; set; } = Enumerable.Empty<T>();

    [Parameter]
    public Func<T, string> DisplayTextSelector { get; set; }

    /// <summary>
    /// Uses DisplayTextSelector when it is set. Otherwise the item's ToString is lowercased with
    /// the invariant culture, so an enum value Weekly shows as "weekly". A null item, or a null
    /// ToString result, gives an empty string.
    /// </summary>
    private string GetDisplayText(T item)
    {
        if (DisplayTextSelector != null)
            return DisplayTextSelector(item);
        return item?.ToString()?.ToLowerInvariant() ?? "";
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudToggleGroup<T>>(0);
        __builder.AddComponentParameter(1, "Value", Value);
        __builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create(this, ValueChanged));
        __builder.AddComponentParameter(3, "Outlined", true);
        __builder.AddComponentParameter(4, "Size", Size.Small);
        __builder.AddComponentParameter(5, "CheckMark", false);
        __builder.AddComponentParameter(6, "Class", "pa-1 gap-4 rounded-xl");
        __builder.AddComponentParameter(7, "Color", Color.Primary);
        __builder.AddComponentParameter(8, "Style", "height:2rem;");
        __builder.AddAttribute(9, "ChildContent", (RenderFragment)((__builder2) =>
        {
            // Items is enumerated each time this fragment renders, so a lazy sequence is evaluated
            // again on every render. The default empty sequence renders no items.
            foreach (T c in Items)
            {
                // Every item shares the same sequence number inside the loop and has no key. When
                // Items changes, Blazor therefore matches items by their position.
                __builder2.OpenComponent<MudToggleItem<T>>(10);
                __builder2.AddComponentParameter(11, "Class", "rounded-xl");
                __builder2.AddComponentParameter(12, "Value", c);
                __builder2.AddComponentParameter(13, "Text", GetDisplayText(c));
                __builder2.AddComponentParameter(14, "Style", "height:1.375rem;");
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }
}
