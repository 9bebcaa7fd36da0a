/*
 * Command message requesting that a dialog component type be shown with a title.
 */
using MudBlazor;

namespace Solvelia.Components.Shared.Dialogs.Commands
{
    /// <summary>
    /// Options and Parameters may be left null; the consumer fills in defaults.
    /// </summary>
    public record ShowDialog(Type Dialog, string Title, DialogOptions Options = null, DialogParameters Parameters = null);
}
