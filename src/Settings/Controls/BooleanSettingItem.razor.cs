/*
 * Renders a settings row whose right side is an on/off switch, placing a SolveliaSwitch<bool>
 * inside BaseSettingItem. The Value and ValueChanged pair follows Blazor's two-way binding
 * pattern, and only Text, Label and Spacing are forwarded to the row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Settings.Controls;

public class BooleanSettingItem : ComponentBase
{
    [Parameter]
    public string Text { get; set; } = "";

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public bool Value { get; set; }

    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }

    [Parameter]
    public int Spacing { get; set; } = 3;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BaseSettingItem>(0);
        builder.AddComponentParameter(1, "Text", Text);
        builder.AddComponentParameter(2, "Label", Label);
        builder.AddComponentParameter(3, "Spacing", Spacing);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SolveliaSwitch<bool>>(5);
            content.AddComponentParameter(6, "Color", Color.Primary);
            content.AddComponentParameter(7, "Value", Value);
            // Each toggle goes to the caller's ValueChanged. No new value is stored here, so the
            // switch shows Value until the parent re-renders with the updated one.
            content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<bool>(this, ValueChanged));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
