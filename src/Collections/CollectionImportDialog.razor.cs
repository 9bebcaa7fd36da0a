/*
 * Shows a modal preview of an HTTP request collection waiting to be imported and lets the user
 * save or dismiss it. The render tree is built by hand. The dialog's content fragment lists the
 * collection name and one tinted row per request. Its actions fragment offers Cancel, plus Save
 * when a name is present and the error flag is clear. Save registers the collection through the
 * collections service, publishes a success notification on the message bus, then closes the dialog
 * and returns the collection, while Cancel closes it without a result.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mythetech.Framework.Infrastructure.MessageBus;
using Mythetech.Framework.Infrastructure.Commands;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
namespace Solvelia.Components.Collections;
public class CollectionImportDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    [Parameter]
    public Collection Collection { get; set; } = new();

    [Inject]
    ICollectionsService CollectionsService { get; set; }
    
    [Inject]
    private IMessageBus MessageBus { get; set; }

    /// <summary>
    /// Each builder call uses a fixed literal sequence number so Blazor's diffing can match frames
    /// between renders; the content fragment uses 3–25 and the actions fragment uses 27–36.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "min-width:33vw;");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(26, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(3);
        builder.AddComponentParameter(4, "Class", "w-100");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildImportSummary);
        builder.CloseComponent();
    }

    private void BuildImportSummary(RenderTreeBuilder builder)
    {
        // The summary needs both a name and a request list, but the Save button further down only
        // checks the name.
        if (Collection?.Name is not null && Collection?.Requests is not null)
        {
            var name = Collection.Name;
            builder.OpenComponent<SolveliaText>(6);
            builder.AddComponentParameter(7, "Class", "mb-2");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, name)));
            builder.CloseComponent();

            // Every loop iteration reuses sequence numbers 10–15, because they identify the source
            // position rather than the item.
            foreach (HttpRequest req in Collection.Requests)
            {
                builder.OpenComponent<SolveliaStack>(10);
                builder.AddComponentParameter(11, "Spacing", 3);
                builder.AddComponentParameter(12, "Row", true);
                builder.AddComponentParameter(13, "Class", "w-100");
                // Each row is tinted with its method's theme color at opacity 0.1, so rows for
                // different methods are told apart by background.
                builder.AddComponentParameter(14, "Style", "background-color:" + GetBackgroundColor(req.Method.Method, 0.1));
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(row => BuildRequestRow(row, req)));
                builder.CloseComponent();
            }
        }

        // The same flag that shows this message also hides the Save button in BuildDialogActions.
        if (importError)
        {
            builder.OpenComponent<SolveliaText>(22);
            builder.AddComponentParameter(23, "Class", "text-error");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, "Failed to import collection. Please check the file format.")));
            builder.CloseComponent();
        }
    }

    private static void BuildRequestRow(RenderTreeBuilder builder, HttpRequest req)
    {
        builder.OpenComponent<HttpMethodChip>(16);
        builder.AddComponentParameter(17, "Method", req.Method);
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\n");
        builder.OpenComponent<SolveliaText>(19);
        // A DisplayUri that is null, empty or whitespace falls back to RequestUri.
        var uri = !string.IsNullOrWhiteSpace(req.DisplayUri) ? req.DisplayUri : req.RequestUri;
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, uri)));
        builder.CloseComponent();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaButton>(27);
        builder.AddComponentParameter(28, "Variant", Variant.Text);
        builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, new Action(Cancel)));
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, "Cancel")));
        builder.CloseComponent();

        if (Collection?.Name is not null && !importError)
        {
            builder.OpenComponent<SolveliaButton>(32);
            builder.AddComponentParameter(33, "Variant", Variant.Filled);
            builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(Submit)));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, "Save")));
            builder.CloseComponent();
        }
    }

    private async Task Submit()
    {
        if (Collection?.Name is not null)
        {
            // If Requests is null, null is passed instead of an empty array.
            CollectionsService.CreateCollection(Collection.Name, Collection.Requests?.ToArray());
            await MessageBus.PublishAsync(new AddNotification($"Imported collection '{Collection.Name}'", Severity.Success));
        }
        // The dialog closes with an Ok result carrying the collection even when the name is null,
        // because the null check only guards the save and the notification.
        MudDialog.Close(DialogResult.Ok(Collection));
    }

    private void Cancel() => MudDialog.Cancel();


    /// <summary>
    /// Uppercasing first makes the match case-insensitive, so "get" and "GET" get the same color;
    /// any unrecognised method gets the Default color.
    /// </summary>
    private string GetColor(string method) => method.ToUpper() switch
    {
        "GET" => Theme.HttpMethodColors.Get,
        "POST" => Theme.HttpMethodColors.Post,
        "PUT" => Theme.HttpMethodColors.Put,
        "DELETE" => Theme.HttpMethodColors.Delete,
        "PATCH" => Theme.HttpMethodColors.Patch,
        "OPTIONS" => Theme.HttpMethodColors.Options,
        "HEAD" => Theme.HttpMethodColors.Head,
        _ => Theme.HttpMethodColors.Default
    };

    private string GetBackgroundColor(string method, double opacity = 0.1)
    {
        // Expects six hex digits after an optional leading '#'; for example "#1E88E5" gives r=30,
        // g=136, b=229 and returns "rgba(30, 136, 229, 0.1)".
        var hex = GetColor(method).TrimStart('#');
        var r = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        var g = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        var b = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        // Invariant formatting keeps the opacity as "0.1", where a culture that uses a comma
        // decimal separator would write "0,1" and produce invalid CSS.
        return FormattableString.Invariant($"rgba({r}, {g}, {b}, {opacity})");
    }
    
    /// <summary>
    /// Starts false; BuildImportSummary and BuildDialogActions read it to show the error message
    /// and to hide Save.
    /// </summary>
    private bool importError = false;
}
