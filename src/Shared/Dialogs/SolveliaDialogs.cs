/*
 * Builds the shared dialog options: full width, closable by Escape or a close button, styled with
 * the solvelia-dialog background class.
 */
using MudBlazor;

namespace Solvelia.Components.Shared.Dialogs
{
    public static class SolveliaDialogs
    {
        /// <summary>
        /// Returns a new instance on every call, and the width defaults to Large.
        /// </summary>
        public static DialogOptions CreateDefaultOptions(MaxWidth maxWidth = MaxWidth.Large)
        {
            return new DialogOptions
            {
                CloseOnEscapeKey = true,
                BackgroundClass = "solvelia-dialog",
                MaxWidth = maxWidth,
                FullWidth = true,
                CloseButton = true
            };
        }
    }
}
