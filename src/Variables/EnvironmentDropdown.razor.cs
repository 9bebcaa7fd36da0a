/*
 * Keeps the environment dropdown redrawn by subscribing to two app-wide events in OnInitialized
 * and removing both handlers in Dispose.
 */
using Microsoft.AspNetCore.Components;

namespace Solvelia.Components.Variables;

public partial class EnvironmentDropdown
{
    [Inject] private VariableState VariableState { get; set; } = null!;

    [Inject] private SolveliaAppState AppState { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Both services outlive this component, so these subscriptions must be undone in Dispose.
        VariableState.StateChanged += Refresh;
        AppState.OnActiveEnvironmentChanged += Refresh;
    }

    /// <summary>
    /// InvokeAsync moves the redraw onto the renderer's context, in case an event fires from
    /// another thread.
    /// </summary>
    private void Refresh() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Adapts the environment event, which passes a name, to the parameterless redraw, and the name
    /// is ignored.
    /// </summary>
    private void Refresh(string? environment) => Refresh();

    /// <summary>
    /// The method groups resolve to the same overloads as when subscribing, so both handlers are
    /// actually removed.
    /// </summary>
    public void Dispose()
    {
        VariableState.StateChanged -= Refresh;
        AppState.OnActiveEnvironmentChanged -= Refresh;
    }
}
