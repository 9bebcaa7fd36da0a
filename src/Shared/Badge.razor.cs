/*
 * Parameters of the Badge component: small size and the default color unless set, plus an optional
 * icon and child content.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Solvelia.Components.Shared;

public partial class Badge
{
    [Parameter]
    public Size Size { get; set; } = Size.Small;

    [Parameter]
    public Color Color { get; set; } = Color.Default;

    [Parameter]
    public string? Icon { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
