/*
 * Extension methods on MudBlazor's ISnackbar that fix the severity for each kind of app message
 * and return the nullable snackbar that Add gives back. AddSolveliaNotification renders
 * SolveliaNotificationToast instead of plain text. It passes Message and Severity as component
 * parameters keyed by nameof, so renaming those properties keeps the keys matched, and the same
 * severity is also used for the snackbar itself.
 */
using MudBlazor;

namespace Solvelia.Components.Shared.Notifications;

/// <summary>The app's snackbar messages, one method per kind.</summary>
public static class SnackbarExtensions
{
    /// <summary>
    /// The caller's configure callback is passed through unchanged, and null keeps MudBlazor's
    /// default options.
    /// </summary>
    public static Snackbar? AddSolveliaSuccess(this ISnackbar snackbar, string message, Action<SnackbarOptions>? configure = null) =>
        snackbar.Add(message, Severity.Success, configure);

    public static Snackbar? AddSolveliaError(this ISnackbar snackbar, string message, Action<SnackbarOptions>? configure = null) =>
        snackbar.Add(message, Severity.Error, configure);

    public static Snackbar? AddSolveliaInfo(this ISnackbar snackbar, string message, Action<SnackbarOptions>? configure = null) =>
        snackbar.Add(message, Severity.Info, configure);

    /// <summary>A success message with an Undo action that runs <paramref name="undo"/>.</summary>
    public static Snackbar? AddSuccessWithUndo(this ISnackbar snackbar, string message, Action undo) =>
        snackbar.Add(message, Severity.Success, options =>
        {
            // The action label is the button text the tests click through
            // ".mud-snackbar-action-button".
            options.Action = "Undo";
            options.ActionColor = Color.Primary;
            options.OnClick = _ =>
            {
                // The undo runs synchronously inside the click handler, and a completed task is
                // returned because the handler must return a Task.
                undo();
                return Task.CompletedTask;
            };
        });

    /// <summary>Shows the message in a SolveliaNotificationToast with its countdown bar.</summary>
    public static Snackbar? AddSolveliaNotification(this ISnackbar snackbar, string message, Severity severity) =>
        snackbar.Add<SolveliaNotificationToast>(new Dictionary<string, object>
        {
            { nameof(SolveliaNotificationToast.Message), message },
            { nameof(SolveliaNotificationToast.Severity), severity },
        }, severity);
}
