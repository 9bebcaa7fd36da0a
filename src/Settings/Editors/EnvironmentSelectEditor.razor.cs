/*
 * Edits one setting through reflection. It reads the given property's current value from the
 * settings object. When a new value is chosen, it writes that value back to the property and then
 * raises OnValueChanged.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components.Variables;

namespace Solvelia.Components.Settings.Editors;

public partial class EnvironmentSelectEditor : ComponentBase
{
    [Parameter, EditorRequired]
    public SettingsBase Settings { get; set; } = null!;

    [Parameter, EditorRequired]
    public PropertyInfo Property { get; set; } = null!;

    [Parameter, EditorRequired]
    public SettingAttribute Attribute { get; set; } = null!;

    [Parameter]
    public EventCallback OnValueChanged { get; set; }

    [Inject]
    private VariableState VariableState { get; set; } = null!;

    /// <summary>
    /// The cast requires the reflected property to be string-typed, or at least to hold null or a
    /// string, otherwise it throws InvalidCastException.
    /// </summary>
    private string? GetValue() => (string?)Property.GetValue(Settings);

    private async Task OnValueChangedAsync(string? value)
    {
        Property.SetValue(Settings, value);
        // The value is set before the callback fires, so the parent sees the updated setting.
        await OnValueChanged.InvokeAsync();
    }
}
