/*
 * Listens on the message bus for ShowDialog commands and opens the requested component through
 * MudBlazor's dialog service. When a command leaves parameters or options null, an empty parameter
 * set and the SolveliaDialogs defaults are used instead.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.Components.Shared.Dialogs.Commands;

namespace Solvelia.Components.Shared.Dialogs.Consumers
{
    public class DialogCommandProvider : ComponentConsumer<ShowDialog>
    {
        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        protected override async Task Consume(ShowDialog message, CancellationToken cancellationToken)
        {
            // Null parameters become an empty set, and null options become SolveliaDialogs defaults.
            var dialog = await DialogService.ShowAsync(message.Dialog, message.Title, message?.Parameters ?? new DialogParameters(), message?.Options ?? SolveliaDialogs.CreateDefaultOptions());
            // Consume does not complete until the dialog closes; the result itself is discarded.
            await dialog.Result;
        }
    }
}
