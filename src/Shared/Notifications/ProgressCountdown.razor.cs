/*
 * Draws a linear progress bar that drains from 100 to 0 over Duration milliseconds, stepping every
 * 100 ms and re-rendering at each step. The countdown runs inside OnInitializedAsync, so
 * initialization does not finish until the countdown ends; Dispose sets a flag that the loop reads
 * before each step.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared.Notifications
{
    public class ProgressCountdown : ComponentBase, IDisposable
    {
        [Parameter]
        public int Duration { get; set; } = 5000; // Default duration in milliseconds
        [Parameter]
        public Color Color { get; set; } = Color.Primary;
        [Parameter]
        public bool Rounded { get; set; } = true;
        [Parameter]
        public bool Striped { get; set; } = false;

        private bool _disposed = false;
        private int Value { get; set; } = 100;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudProgressLinear>(0);
            builder.AddComponentParameter(1, "Color", Color);
            builder.AddComponentParameter(2, "Value", (double)Value);
            builder.AddComponentParameter(3, "Rounded", Rounded);
            builder.AddComponentParameter(4, "Striped", Striped);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {

            await base.OnInitializedAsync();

            await StartCountdownAsync(Duration);
        }

        private async Task StartCountdownAsync(int durationInSeconds)
        {
            var interval = 100;
            // The duration is treated as milliseconds; for example, 5000 / 100 gives 50 steps,
            // each lowering the value by about 2. Integer division drops any remainder, and
            // durations under 100 give zero steps, so the bar jumps straight to 0.
            var totalIntervals = durationInSeconds / interval;
            for (int i = 0; i < totalIntervals; i++)
            {
                if (_disposed)
                    return;

                Value = 100 - (int)((float)i / totalIntervals * 100);
                StateHasChanged();
                await Task.Delay(interval);
            }
            // The last loop step stays above 0, so the bar is set to empty explicitly.
            Value = 0;
            StateHasChanged();
        }

        public void Dispose()
        {
            // The flag is only checked at the top of each iteration, so a delay that is already
            // running still finishes first.
            _disposed = true;
        }
    }

}
