using Microsoft.AspNetCore.Components;

namespace Solvelia.Components.AppContextPanel;

public partial class ContextPanelItem
{
    [Parameter] public bool Active { get; set; }

    [Parameter] public string Title { get; set; } = "";

    [Parameter] public string Icon { get; set; } = "";

    [Parameter] public EventCallback<ContextPanelItem> ContextPanelItemClicked { get; set; }

    [Parameter] public RenderFragment? PanelContent { get; set; }
}
