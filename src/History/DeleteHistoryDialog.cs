/*
 * Builds a MudBlazor confirmation dialog directly in a render tree, asking whether to delete the
 * history, with a Cancel button and an outlined, error-coloured Delete button. The hosting dialog
 * instance arrives as a cascading parameter, and each button closes it in a different way, so the
 * caller learns the user's choice from the dialog result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Solvelia.Components.History;

public class DeleteHistoryDialog : ComponentBase
{
    /// <summary>
    /// Set by the enclosing dialog through cascading, and both Submit and Cancel rely on it being
    /// present.
    /// </summary>
    [CascadingParameter]
    IMudDialogInstance MudDialog { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals so the renderer can match elements between
        // renders.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                text.AddContent(4, "Are you sure you want to delete your history? This cannot be undone.")));
            content.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(6);
            actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Cancel")));
            actions.CloseComponent();
            actions.AddMarkupContent(10, "\r\n        ");
            actions.OpenComponent<MudButton>(11);
            actions.AddComponentParameter(12, "Color", Color.Error);
            actions.AddComponentParameter(13, "Variant", Variant.Outlined);
            actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Delete")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void Submit()
    {
        // A result of Ok(true) marks confirmation, while Cancel returns a cancelled result
        // instead.
        MudDialog.Close(DialogResult.Ok(true));
    }

    void Cancel()
    {
        MudDialog.Cancel();
    }
}
