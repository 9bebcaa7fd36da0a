/*
 * Renders a MudBlazor icon button that forwards this component's parameters, wrapping it in a
 * MudTooltip only when Tooltip has visible text. BuildRenderTree takes one of two branches on each
 * render. Both branches pass the same values, plus the inherited Class and Style, so the button
 * looks and acts the same either way. The tooltip also takes the button's Color.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaIconButton : SolveliaBaseComponent
{
    [Parameter]
    public Color Color { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public Variant Variant { get; set; } = Variant.Text;

    [Parameter]
    public string Icon { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public Size Size { get; set; } = Size.Medium;

    [Parameter]
    public string Tooltip { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Null, empty or whitespace-only text, such as the default "" or "   ", skips the tooltip
        // and falls through to the bare button below.
        if (!string.IsNullOrWhiteSpace(Tooltip))
        {
            __builder.OpenComponent<MudTooltip>(0);
            __builder.AddComponentParameter(1, "Text", Tooltip);
            __builder.AddComponentParameter(2, "Color", Color);
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<MudIconButton>(4);
                __builder2.AddComponentParameter(5, "Class", Class);
                __builder2.AddComponentParameter(6, "Color", Color);
                // OnClick takes no arguments, so it is wrapped in a callback typed for
                // MouseEventArgs, which is the type the button's OnClick expects. The mouse event
                // data is not passed on to the handler.
                __builder2.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
                __builder2.AddComponentParameter(8, "ChildContent", ChildContent);
                __builder2.AddComponentParameter(9, "Style", Style);
                __builder2.AddComponentParameter(10, "Icon", Icon);
                __builder2.AddComponentParameter(11, "Size", Size);
                __builder2.AddComponentParameter(12, "Disabled", Disabled);
                __builder2.AddComponentParameter(13, "Variant", Variant);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            // Returning here keeps the unwrapped button below from rendering a second time.
            return;
        }

        // Sequence numbers in this branch start at 14, apart from the tooltip branch, so Blazor's
        // diffing sees a different structure when Tooltip switches between empty and non-empty.
        __builder.OpenComponent<MudIconButton>(14);
        __builder.AddComponentParameter(15, "Class", Class);
        __builder.AddComponentParameter(16, "Color", Color);
        __builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        __builder.AddComponentParameter(18, "ChildContent", ChildContent);
        __builder.AddComponentParameter(19, "Style", Style);
        __builder.AddComponentParameter(20, "Icon", Icon);
        __builder.AddComponentParameter(21, "Size", Size);
        __builder.AddComponentParameter(22, "Disabled", Disabled);
        __builder.AddComponentParameter(23, "Variant", Variant);
        __builder.CloseComponent();
    }
}
