/*
 * Declares an icon component's parameters: colour, an icon class string defaulting to
 * "fa-regular", an optional title, and a size.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Shared
{
    public partial class SolveliaIcon : SolveliaBaseComponent
    {
        [Parameter]
        public Color Color { get; set; } = Color.Default;
        [Parameter]
        public string Icon { get; set; } = "fa-regular";

        [Parameter]
        public string Title { get; set; } = null;

        [Parameter]
        public Size Size { get; set; } = Size.Medium;

    }
}
