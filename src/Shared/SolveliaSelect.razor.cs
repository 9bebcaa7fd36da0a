/*
 * Wraps MudBlazor's MudSelect<T> so callers set its options through this component, with each
 * parameter and the inherited Class and Style passed on unchanged. Two-way binding runs through
 * Value and ValueChanged: the select reports a pick by invoking ValueChanged, and the parent sends
 * the chosen value back as Value. ChildContent supplies the option items and is nested inside the
 * select's own content fragment. Enum and bool parameters are always sent, so any left unset pass
 * their default values instead of MudSelect's own defaults.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaSelect<T> : SolveliaBaseComponent
{
    [Parameter]
    public T Value { get; set; }

    [Parameter]
    public EventCallback<T> ValueChanged { get; set; }

    [Parameter]
    public string Label { get; set; }

    [Parameter]
    public string Placeholder { get; set; }

    [Parameter]
    public string HelperText { get; set; }

    [Parameter]
    public bool FullWidth { get; set; }

    [Parameter]
    public bool Dense { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public bool Clearable { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public Adornment Adornment { get; set; }

    [Parameter]
    public Color AdornmentColor { get; set; }

    [Parameter]
    public string InputClass { get; set; }

    [Parameter]
    public string InputStyle { get; set; }

    [Parameter]
    public Margin Margin { get; set; }

    [Parameter]
    public Variant Variant { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudSelect<T>>(0);
        __builder.AddComponentParameter(1, "Class", Class);
        __builder.AddComponentParameter(2, "Style", Style);
        __builder.AddComponentParameter(3, "Variant", Variant);
        __builder.AddComponentParameter(4, "Value", Value);
        // The parent's ValueChanged is what runs when the user picks an item. Nothing in this
        // wrapper stores the picked value itself, so the select shows it only once the parent
        // passes it back in as Value.
        __builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, ValueChanged));
        __builder.AddComponentParameter(6, "Label", Label);
        __builder.AddComponentParameter(7, "Placeholder", Placeholder);
        __builder.AddComponentParameter(8, "HelperText", HelperText);
        __builder.AddComponentParameter(9, "FullWidth", FullWidth);
        __builder.AddComponentParameter(10, "Dense", Dense);
        __builder.AddComponentParameter(11, "Disabled", Disabled);
        __builder.AddComponentParameter(12, "Required", Required);
        __builder.AddComponentParameter(13, "Clearable", Clearable);
        __builder.AddComponentParameter(14, "Adornment", Adornment);
        __builder.AddComponentParameter(15, "AdornmentColor", AdornmentColor);
        __builder.AddComponentParameter(16, "InputClass", InputClass);
        __builder.AddComponentParameter(17, "InputStyle", InputStyle);
        __builder.AddComponentParameter(18, "Margin", Margin);
        // ChildContent is placed inside a new fragment instead of being handed over directly. When
        // ChildContent is null, AddContent adds nothing, and the select renders with no items.
        __builder.AddAttribute(19, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(20, ChildContent);
        }));
        __builder.CloseComponent();
    }
}
