/*
 * Shared MudComponentBase subclass adding nothing beyond a public parameterless constructor.
 */
using MudBlazor;

namespace Solvelia.Components.Shared;

public class SolveliaBaseComponent : MudComponentBase
{
    public SolveliaBaseComponent() { }
}
