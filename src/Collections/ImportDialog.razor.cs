/*
 * Dialog that asks for a URL, awaits CollectionsService.ImportFromOpenApiSpec on it, lists the
 * requests of the returned collection, and on Save closes with that collection as the dialog
 * result. Typing into the text field updates url, which enables the Import button. Import sets the
 * importing, imported and importError flags, and each render reads them to choose between a
 * spinner, the Import button and the Save button. A failed import leaves Import available, so
 * another URL can be tried.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using System.Globalization;
using System.Net.Http;

namespace Solvelia.Components.Collections;

public class ImportDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] public ICollectionsService CollectionsService { get; set; } = null!;
    /// <summary>
    /// Starts as an empty instance; RenderImportedRequests lists nothing while its Name or Requests
    /// is null, so the list stays empty until an import succeeds.
    /// </summary>
    private Collection Collection { get; set; } = new();

    string url = "";

    /// <summary>
    /// imported and importError together decide which action button is drawn; importing drives the
    /// spinner and disables Import.
    /// </summary>
    bool imported;
    bool importError;
    bool importing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "min-width:33vw;");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(24, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaClearableTextField<string>>(3);
        builder.AddComponentParameter(4, "Class", "w-100");
        builder.AddComponentParameter(5, "Placeholder", "Url");
        builder.AddComponentParameter(6, "Input", url);
        // An EventCallback created with this as receiver re-renders the dialog after each change,
        // so the Import button's Disabled state follows the text.
        builder.AddComponentParameter(7, "InputChanged", EventCallback.Factory.Create<string>(this, value => url = value));
        builder.CloseComponent();

        builder.OpenComponent<SolveliaStack>(9);
        builder.AddComponentParameter(10, "Class", "w-100");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderImportedRequests);
        builder.CloseComponent();
    }

    private void RenderImportedRequests(RenderTreeBuilder builder)
    {
        if (Collection?.Name == null || Collection.Requests == null)
        {
            return;
        }

        foreach (var req in Collection.Requests)
        {
            builder.OpenComponent<SolveliaStack>(12);
            builder.AddComponentParameter(13, "Spacing", 3);
            builder.AddComponentParameter(14, "Row", true);
            builder.AddComponentParameter(15, "Class", "w-100");
            // Tints each row with its method colour at 10% opacity.
            builder.AddComponentParameter(16, "Style", "background-color:" + GetBackgroundColor(req.Method.Method, 0.1));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<HttpMethodChip>(18);
                row.AddComponentParameter(19, "Method", req.Method);
                row.CloseComponent();

                row.OpenComponent<SolveliaText>(21);
                row.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(23, !string.IsNullOrWhiteSpace(req.DisplayUri) ? req.DisplayUri : req.RequestUri)));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaButton>(25);
        builder.AddComponentParameter(26, "Variant", Variant.Text);
        builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, "Cancel")));
        builder.CloseComponent();

        // Once an import has succeeded, Save replaces Import, so the same dialog cannot import
        // twice.
        if (imported && !importError)
        {
            builder.OpenComponent<SolveliaButton>(30);
            builder.AddComponentParameter(31, "Disabled", importError);
            builder.AddComponentParameter(32, "Variant", Variant.Filled);
            builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create(this, Submit));
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, "Save")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SolveliaButton>(36);
        // Stays disabled while a request is running, which blocks overlapping imports, and while
        // the URL is blank.
        builder.AddComponentParameter(37, "Disabled", importing || string.IsNullOrWhiteSpace(url));
        builder.AddComponentParameter(38, "Variant", Variant.Outlined);
        builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, Import));
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(content =>
        {
            if (importing)
            {
                content.OpenComponent<MudProgressCircular>(41);
                content.AddComponentParameter(42, "Size", Size.Small);
                content.CloseComponent();
                content.AddMarkupContent(44, "<span class=\"px-2\">Importing...</span>");
                return;
            }

            content.AddMarkupContent(45, "<span>Import</span>");
        }));
        builder.CloseComponent();
    }

    void Submit()
    {
        MudDialog.Close(DialogResult.Ok(Collection));
    }

    void Cancel() => MudDialog.Cancel();

    protected async Task Import()
    {
        // Cleared on every attempt so an earlier failure does not hide the Save button after a
        // later success.
        importError = false;

        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        // Blazor renders when the awaited call yields, so the spinner and disabled button show
        // while the import runs.
        importing = true;


        try
        {
            Collection = await CollectionsService.ImportFromOpenApiSpec(url);
            imported = true;
        }
        catch (Exception)
        {
            importError = true;
        }

        importing = false;
        StateHasChanged();
    }

    /// <summary>
    /// Matching is case-insensitive through ToUpper; any method not listed gets the default colour.
    /// </summary>
    private string GetColor(string method) => method.ToUpper() switch
    {
        "GET" => HttpMethodColors.Get,
        "POST" => HttpMethodColors.Post,
        "PUT" => HttpMethodColors.Put,
        "DELETE" => HttpMethodColors.Delete,
        "PATCH" => HttpMethodColors.Patch,
        "OPTIONS" => HttpMethodColors.Options,
        "HEAD" => HttpMethodColors.Head,
        _ => HttpMethodColors.Default
    };

    private string GetBackgroundColor(string method, double opacity = 0.10)
    {
        // Expects the colour as six hex digits with an optional leading '#', read as red, green,
        // blue pairs; for example "#FF8000" with opacity 0.1 gives "rgba(255, 128, 0, 0.1)".
        // Shorter strings throw from the range slicing.
        var hex = GetColor(method).TrimStart('#');
        var r = int.Parse(hex[..2], NumberStyles.HexNumber);
        var g = int.Parse(hex[2..4], NumberStyles.HexNumber);
        var b = int.Parse(hex[4..6], NumberStyles.HexNumber);
        // Invariant formatting keeps the opacity's decimal point a dot in cultures that write a
        // comma, which CSS would reject.
        return FormattableString.Invariant($"rgba({r}, {g}, {b}, {opacity})");
    }
}
