/*
 * Renders a single MudSpacer and passes no parameters, so the inherited Class and Style do not
 * reach it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaSpacer : SolveliaBaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudSpacer>(0);
        __builder.CloseComponent();
    }
}
