/*
 * Renders a nested Switch<T> in place of its own markup and passes it every parameter this
 * instance received, read back from the inherited properties. The outer instance only holds and
 * forwards values, while the inner one draws the control and handles input. Value changes reach
 * the parent through the forwarded ValueChanged callback.
 */
using Mythetech.Framework.Components.Switch;

namespace Solvelia.Components.Shared;

public class SolveliaSwitch<T> : Switch<T>
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Sequence numbers here and below are fixed literals so that Blazor's diffing can match
        // each parameter across renders. Reusing or reordering them would break that matching.
        __builder.OpenComponent<Switch<T>>(0);

        __builder.AddComponentParameter(1, "Class", base.Class);
        __builder.AddComponentParameter(2, "Color", base.Color);
        __builder.AddComponentParameter(3, "Converter", base.Converter);
        __builder.AddComponentParameter(4, "Culture", base.Culture);
        __builder.AddComponentParameter(5, "Disabled", base.Disabled);
        __builder.AddComponentParameter(6, "Error", base.Error);
        __builder.AddComponentParameter(7, "For", base.For);
        __builder.AddComponentParameter(8, "Label", base.Label);
        __builder.AddComponentParameter(9, "Required", base.Required);
        __builder.AddComponentParameter(10, "ReadOnly", base.ReadOnly);
        __builder.AddComponentParameter(11, "Ripple", base.Ripple);
        __builder.AddComponentParameter(12, "Size", base.Size);
        __builder.AddComponentParameter(13, "Style", base.Style);
        __builder.AddComponentParameter(14, "Tag", base.Tag);
        __builder.AddComponentParameter(15, "Validation", base.Validation);
        __builder.AddComponentParameter(16, "Value", base.Value);
        // The callback is rebuilt with this component as receiver, so the parent's handler still
        // runs when the inner switch changes its value.
        __builder.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<T>(this, base.ValueChanged));
        __builder.AddComponentParameter(18, "ErrorId", base.ErrorId);
        __builder.AddComponentParameter(19, "ErrorText", base.ErrorText);
        __builder.AddComponentParameter(20, "LabelPlacement", base.LabelPlacement);
        __builder.AddComponentParameter(21, "RequiredError", base.RequiredError);
        __builder.AddComponentParameter(22, "ThumbIcon", base.ThumbIcon);
        __builder.AddComponentParameter(23, "UserAttributes", base.UserAttributes);
        __builder.AddComponentParameter(24, "StopClickPropagation", base.StopClickPropagation);
        __builder.AddComponentParameter(25, "ThumbOffIcon", base.ThumbOffIcon);
        __builder.AddComponentParameter(26, "Toggled", base.Toggled);
        // Every parameter must be added before this close, because the frame for the inner
        // component ends here.
        __builder.CloseComponent();
    }
}
