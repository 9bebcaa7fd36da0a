/*
 * Shows a dialog that turns one HttpRequest into a cURL command line and lets the user copy it.
 * OnInitialized asks the injected ICurlGenerator for the text once and keeps it in _curlCommand.
 * BuildRenderTree then shows that text in a read-only, monospace, twelve-line field. The Copy
 * button sends the same string through IJsApiService and sets _copied, so a success alert appears
 * on the next render. Close dismisses the dialog through the cascaded dialog instance with a
 * cancel result, so no value flows back to the caller.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Services;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Collections;

public class CurlExportDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Must be supplied by whoever opens the dialog; if it is null, OnInitialized skips generation
    /// and the text field shows an empty string.
    /// </summary>
    [Parameter]

    public HttpRequest Request { get; set; } = null!;

    [Inject]
    private ICurlGenerator CurlGenerator { get; set; } = null!;

    [Inject]
    private IJsApiService JsApiService { get; set; } = null!;

    /// <summary>
    /// Only OnInitialized writes this field, so the shown command reflects Request as it was when
    /// the component first initialized.
    /// </summary>
    private string _curlCommand = "";
    /// <summary>
    /// Nothing here resets this flag, so once a copy succeeds the alert stays until the dialog
    /// closes.
    /// </summary>
    private bool _copied;

    /// <summary>
    /// The integer passed to each builder call is a sequence number that Blazor's diffing uses to
    /// match frames between renders. Keep them unique and in source order within this method when
    /// editing the markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "TitleContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SolveliaStack>(2);
            __builder2.AddComponentParameter(3, "Row", true);
            __builder2.AddComponentParameter(4, "AlignItems", AlignItems.Center);
            __builder2.AddAttribute(5, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<SolveliaIcon>(6);
                __builder3.AddComponentParameter(7, "Icon", SolveliaIcons.Code);
                __builder3.AddComponentParameter(8, "Class", "mr-3");
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(9, "\r\n            ");
                __builder3.OpenComponent<SolveliaText>(10);
                __builder3.AddComponentParameter(11, "Typo", Typo.h6);
                __builder3.AddAttribute(12, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(13, "Export as cURL");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.AddAttribute(14, "DialogContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SolveliaStack>(15);
            __builder2.AddComponentParameter(16, "Spacing", 4);
            __builder2.AddComponentParameter(17, "Class", "w-100");
            __builder2.AddAttribute(18, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<SolveliaText>(19);
                __builder3.AddComponentParameter(20, "Typo", Typo.body2);
                __builder3.AddComponentParameter(21, "Class", "mud-text-secondary");
                __builder3.AddAttribute(22, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddMarkupContent(23, "\r\n                Copy this cURL command to use in your terminal or share with others.\r\n            ");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(24, "\r\n\r\n            ");
                __builder3.OpenComponent<MudTextField<string>>(25);
                __builder3.AddComponentParameter(26, "Value", _curlCommand);
                __builder3.AddComponentParameter(27, "ReadOnly", true);
                __builder3.AddComponentParameter(28, "Lines", 12);
                __builder3.AddComponentParameter(29, "Variant", Variant.Outlined);
                __builder3.AddComponentParameter(30, "FullWidth", true);
                __builder3.AddComponentParameter(31, "Style", "font-family: monospace;");
                __builder3.CloseComponent();
                // The alert is added below the text field inside the same stack only after a copy
                // has completed.
                if (_copied)
                {
                    __builder3.OpenComponent<MudAlert>(32);
                    __builder3.AddComponentParameter(33, "Class", "w-100");
                    __builder3.AddComponentParameter(34, "Severity", Severity.Success);
                    __builder3.AddComponentParameter(35, "Dense", true);
                    __builder3.AddAttribute(36, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(37, "Copied to clipboard!");
                    }));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.AddAttribute(38, "DialogActions", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SolveliaButton>(39);
            __builder2.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, Close));
            __builder2.AddComponentParameter(41, "Variant", Variant.Text);
            __builder2.AddAttribute(42, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddContent(43, "Close");
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(44, "\r\n        ");
            __builder2.OpenComponent<SolveliaButton>(45);
            __builder2.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create(this, CopyToClipboard));
            __builder2.AddComponentParameter(47, "Variant", Variant.Filled);
            __builder2.AddComponentParameter(48, "Color", Color.Primary);
            __builder2.AddComponentParameter(49, "StartIcon", SolveliaIcons.Copy);
            __builder2.AddAttribute(50, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddMarkupContent(51, "\r\n            Copy\r\n        ");
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// A null Request leaves _curlCommand as the empty string rather than calling the generator.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Request != null)
        {
            _curlCommand = CurlGenerator.GenerateCurl(Request);
        }
    }

    /// <summary>
    /// _copied is set only after the await returns, so if CopyToClipboardAsync throws, the alert
    /// never appears. StateHasChanged requests a render so the alert shows.
    /// </summary>
    private async Task CopyToClipboard()
    {
        await JsApiService.CopyToClipboardAsync(_curlCommand);
        _copied = true;
        StateHasChanged();
    }

    /// <summary>
    /// The dialog closes with a cancel result even after a successful copy, so an awaiting caller
    /// sees it as canceled.
    /// </summary>
    private void Close() => MudDialog.Close(DialogResult.Cancel());
}
