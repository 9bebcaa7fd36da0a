using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

/// <summary>
/// Passes the app's Class and Style to a MudSelect and otherwise forwards each parameter unchanged.
/// The options come from ChildContent.
/// </summary>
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
        __builder.AddComponentParameter(1, "Class", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Class));
        __builder.AddComponentParameter(2, "Style", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Style));
        __builder.AddComponentParameter(3, "Variant", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant));
        __builder.AddComponentParameter(4, "Value", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Value));
        // Wraps ValueChanged with this component as the receiver, so a selection raises the
        // parent's callback and then re-renders this wrapper. Value only changes when the parent
        // binds it back.
        __builder.AddComponentParameter(5, "ValueChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, ValueChanged)));
        __builder.AddComponentParameter(6, "Label", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Label));
        __builder.AddComponentParameter(7, "Placeholder", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Placeholder));
        __builder.AddComponentParameter(8, "HelperText", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(HelperText));
        __builder.AddComponentParameter(9, "FullWidth", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(FullWidth));
        __builder.AddComponentParameter(10, "Dense", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Dense));
        __builder.AddComponentParameter(11, "Disabled", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Disabled));
        __builder.AddComponentParameter(12, "Required", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Required));
        __builder.AddComponentParameter(13, "Clearable", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Clearable));
        __builder.AddComponentParameter(14, "Adornment", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Adornment));
        __builder.AddComponentParameter(15, "AdornmentColor", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(AdornmentColor));
        __builder.AddComponentParameter(16, "InputClass", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(InputClass));
        __builder.AddComponentParameter(17, "InputStyle", (object)InputStyle);
        __builder.AddComponentParameter(18, "Margin", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Margin));
        // ChildContent is rendered inside MudSelect's own content, so the caller supplies the
        // select items there.
        __builder.AddAttribute(19, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(20, ChildContent);
        }));
        __builder.CloseComponent();
    }
}
