/*
 * Renders an empty MudTabs with no panels. It defines no parameters of its own to forward.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaTabs : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudTabs>(0);
        __builder.CloseComponent();
    }
}
