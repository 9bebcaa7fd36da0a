// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Mythetech.Framework.Components.Switch;

/// <summary>
/// A MudSwitch that shows ThumbOffIcon (when set) while off, and raises Toggled with the new state
/// after each change by the user. A subclass that renders an inner Switch (SolveliaSwitch) hands
/// Toggled to it, so only a plain Switch raises it.
/// </summary>
public class Switch<T> : MudSwitch<T>
{
    private EventCallback<T> _wrapped;
    private string? _thumbOnIcon;

    [Parameter]
    public string? ThumbOffIcon { get; set; }

    [Parameter]
    public EventCallback<bool> Toggled { get; set; }

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        if (GetType() == typeof(Switch<T>) && !ValueChanged.Equals(_wrapped))
        {
            var outer = ValueChanged;
            _wrapped = ValueChanged = EventCallback.Factory.Create<T>(this, async (T value) =>
            {
                await outer.InvokeAsync(value);
                UpdateThumb(value);
                await Toggled.InvokeAsync(Equals(value, true));
            });
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        if (ThumbIcon != ThumbOffIcon)
            _thumbOnIcon = ThumbIcon;
        UpdateThumb(Value);
    }

    private void UpdateThumb(T value)
    {
        if (ThumbOffIcon != null)
            ThumbIcon = Equals(value, true) ? _thumbOnIcon : ThumbOffIcon;
    }
}
