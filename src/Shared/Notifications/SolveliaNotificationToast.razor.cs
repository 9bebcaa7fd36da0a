/*
 * Snackbar body that shows a notification message one line per row, followed by a
 * ProgressCountdown bar colored by severity. The bar's duration is VisibleDuration when it is set,
 * otherwise the snackbar service's configured visible-state duration, so the bar drains over
 * roughly the time the toast stays visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared.Notifications
{
    public class SolveliaNotificationToast : ComponentBase
    {
        [Inject]
        protected ISnackbar Snackbar { get; set; } = default!;
        [Parameter]
        public string Message { get; set; } = "";
        [Parameter]
        public Severity Severity { get; set; } = Severity.Info;
        [Parameter]
        public int? VisibleDuration { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Class", "flex-grow-1");
            builder.AddComponentParameter(2, "Spacing", 1);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                // Splitting with None keeps empty entries, so blank lines become empty rows; line
                // breaks that do not match the platform's Environment.NewLine are not split.
                foreach (var line in Message.Split(Environment.NewLine, StringSplitOptions.None))
                {
                    content.OpenComponent<MudText>(4);
                    content.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, line)));
                    content.CloseComponent();
                }
                content.OpenComponent<MudSpacer>(7);
                content.CloseComponent();
                content.OpenComponent<ProgressCountdown>(9);
                // Both durations are in milliseconds, which matches ProgressCountdown's 100 ms
                // step.
                content.AddComponentParameter(10, "Duration", VisibleDuration ?? Snackbar.Configuration.VisibleStateDuration);
                content.AddComponentParameter(11, "Color", GetColor(Severity));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Maps severity to the bar color; any severity without a case here, such as Normal, falls
        /// back to Primary.
        /// </summary>
        private Color GetColor(Severity severity)
        {
            return severity switch
            {
                Severity.Success => Color.Success,
                Severity.Error => Color.Error,
                Severity.Warning => Color.Warning,
                Severity.Info => Color.Info,
                _ => Color.Primary
            };
        }
    }
}
