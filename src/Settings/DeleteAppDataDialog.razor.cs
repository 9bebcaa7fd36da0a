/*
 * Renders a confirmation dialog asking whether to delete all saved data, built directly with a
 * render tree instead of markup. The two buttons report back only through the cascaded dialog
 * instance: Delete closes it with an Ok result carrying true, and Cancel cancels it. Code that
 * awaits the dialog result can tell the two outcomes apart by its Canceled flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Solvelia.Components.Settings
{
    public class DeleteAppDataDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by MudBlazor when the component is shown through the dialog service; Submit and
        /// Cancel both call it, so it must be present by the time a button is clicked.
        /// </summary>
        [CascadingParameter]
        MudBlazor.IMudDialogInstance MudDialog { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, "Are you sure you want to delete all saved data? This cannot be undone.")));
                content.CloseComponent();
            }));
            builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(6);
                actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Cancel")));
                actions.CloseComponent();
                // The second button is outlined in the error color and invokes Submit.
                actions.OpenComponent<MudButton>(11);
                actions.AddComponentParameter(12, "Color", Color.Error);
                actions.AddComponentParameter(13, "Variant", Variant.Outlined);
                actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Delete")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
        
        /// <summary>
        /// The result value true sits alongside Canceled being false; Cancel below produces a
        /// canceled result with no data.
        /// </summary>
        private void Submit() => MudDialog.Close(DialogResult.Ok(true));
        private void Cancel() => MudDialog.Cancel();
    }
}
