using Microsoft.AspNetCore.Components;

namespace Solvelia.Components.AppContextPanel;

public partial class ToggleIcon
{
    [Parameter] public string Value { get; set; } = "";

    [Parameter] public string Icon { get; set; } = "";

    [Parameter] public string Text { get; set; } = "";
}
