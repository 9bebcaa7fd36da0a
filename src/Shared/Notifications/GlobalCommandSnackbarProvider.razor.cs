/*
 * Subscribes to AddNotification messages on the message bus and turns each one into a snackbar
 * through AddSolveliaNotification, passing the text and severity. The work is synchronous, so a
 * completed task is returned.
 */
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Commands;
using MudBlazor;

namespace Solvelia.Components.Shared.Notifications
{
    public class GlobalCommandSnackbarProvider : ComponentConsumer<AddNotification>
    {
        [Inject]
        protected ISnackbar Snackbar { get; set; } = default!;

        protected override Task Consume(AddNotification message, CancellationToken cancellationToken)
        {
            Snackbar.AddSolveliaNotification(message.Message, message.Severity);
            return Task.CompletedTask;
        }
    }
}
