/*
 * Collects a pasted cURL command, turns it into an HttpRequest through the injected ICurlImporter,
 * and hands that request back to whoever opened the dialog. The text field is two-way bound to
 * _curlCommand. The Preview button runs Parse, which leaves at most one of _parseError and
 * _parsedRequest set. The render shows either an error alert or a summary of the method, URL,
 * header count and body type. Import is enabled only after a parse has succeeded, and it closes
 * the dialog with the parsed request as an OK result; Cancel closes it with a cancel result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Services;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Collections;

public class CurlImportDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private ICurlImporter CurlImporter { get; set; } = null!;

    /// <summary>
    /// Every ValueChanged from the text field writes this field, but editing it does not clear
    /// _parsedRequest. An earlier preview and its enabled Import button therefore stay in place
    /// until Preview is pressed again.
    /// </summary>
    private string _curlCommand = "";
    /// <summary>
    /// Non-null means the last Parse failed; the message is shown as-is in an error alert.
    /// </summary>
    private string? _parseError;
    /// <summary>
    /// Set only by a Parse whose result has a non-blank RequestUri. Import returns exactly this
    /// object to the caller.
    /// </summary>
    private HttpRequest? _parsedRequest;

    /// <summary>
    /// The integers passed to the builder are sequence numbers that Blazor's diffing uses to match
    /// frames across renders. Keep them unique and in source order here.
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
                    __builder4.AddContent(13, "Import from cURL");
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
                    __builder4.AddMarkupContent(23, "\r\n                Paste a cURL command to import it as a request. Supports headers, data, and common options.\r\n            ");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(24, "\r\n\r\n            ");
                __builder3.OpenComponent<MudTextField<string>>(25);
                __builder3.AddComponentParameter(26, "Label", "cURL Command");
                __builder3.AddComponentParameter(27, "Placeholder", "curl -X POST 'https://api.example.com/data' -H 'Content-Type: application/json' -d '{...}'");
                __builder3.AddComponentParameter(28, "Lines", 8);
                __builder3.AddComponentParameter(29, "Variant", Variant.Outlined);
                __builder3.AddComponentParameter(30, "FullWidth", true);
                __builder3.AddComponentParameter(31, "Style", "font-family: monospace;");
                __builder3.AddComponentParameter(32, "Value", _curlCommand);
                // Storing the new text lets the Preview button's Disabled check reflect it on the
                // next render.
                __builder3.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => { _curlCommand = __value; }));
                __builder3.CloseComponent();
                // Parse clears this message on each run, so a stale error disappears once a later
                // Preview succeeds.
                if (_parseError != null)
                {
                    __builder3.OpenComponent<MudAlert>(34);
                    __builder3.AddComponentParameter(35, "Severity", Severity.Error);
                    __builder3.AddComponentParameter(36, "Dense", true);
                    __builder3.AddAttribute(37, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(38, _parseError);
                    }));
                    __builder3.CloseComponent();
                }
                // The nested fragments below dereference _parsedRequest without further checks;
                // this null test is what guards them.
                if (_parsedRequest != null)
                {
                    __builder3.OpenComponent<MudAlert>(39);
                    __builder3.AddComponentParameter(40, "Severity", Severity.Success);
                    __builder3.AddComponentParameter(41, "Dense", true);
                    __builder3.AddAttribute(42, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<SolveliaStack>(43);
                        __builder4.AddComponentParameter(44, "Spacing", 1);
                        __builder4.AddAttribute(45, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.OpenComponent<SolveliaText>(46);
                            __builder5.AddComponentParameter(47, "Typo", Typo.body2);
                            __builder5.AddAttribute(48, "ChildContent", (RenderFragment)((__builder6) =>
                            {
                                __builder6.AddContent(49, "Preview:");
                            }));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(50, "\r\n                        ");
                            __builder5.OpenComponent<SolveliaText>(51);
                            __builder5.AddComponentParameter(52, "Typo", Typo.body2);
                            __builder5.AddAttribute(53, "ChildContent", (RenderFragment)((__builder6) =>
                            {
                                __builder6.OpenElement(54, "strong");
                                __builder6.AddContent(55, _parsedRequest.Method);
                                __builder6.CloseElement();
                                __builder6.AddContent(56, " ");
                                __builder6.AddContent(57, _parsedRequest.RequestUri);
                            }));
                            __builder5.CloseComponent();
                            // The null-conditional comparison is false when Headers is null, so
                            // the caption is skipped. With two headers, it renders "2 header(s)".
                            if (_parsedRequest.Headers?.Count > 0)
                            {
                                __builder5.OpenComponent<SolveliaText>(58);
                                __builder5.AddComponentParameter(59, "Typo", Typo.caption);
                                __builder5.AddComponentParameter(60, "Class", "mud-text-secondary");
                                __builder5.AddAttribute(61, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(62, _parsedRequest.Headers.Count);
                                    __builder6.AddMarkupContent(63, " header(s)\r\n                            ");
                                }));
                                __builder5.CloseComponent();
                            }
                            // The caption shows the enum value's name through its default string
                            // conversion. No caption appears when the body type is None.
                            if (_parsedRequest.BodyType != RequestBodyType.None)
                            {
                                __builder5.OpenComponent<SolveliaText>(64);
                                __builder5.AddComponentParameter(65, "Typo", Typo.caption);
                                __builder5.AddComponentParameter(66, "Class", "mud-text-secondary");
                                __builder5.AddAttribute(67, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddMarkupContent(68, "\r\n                                Body: ");
                                    __builder6.AddContent(69, _parsedRequest.BodyType);
                                }));
                                __builder5.CloseComponent();
                            }
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.AddAttribute(70, "DialogActions", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SolveliaButton>(71);
            __builder2.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create(this, Cancel));
            __builder2.AddComponentParameter(73, "Variant", Variant.Text);
            __builder2.AddAttribute(74, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddContent(75, "Cancel");
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(76, "\r\n        ");
            __builder2.OpenComponent<SolveliaButton>(77);
            __builder2.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create(this, Parse));
            __builder2.AddComponentParameter(79, "Variant", Variant.Text);
            // Blank or whitespace-only text keeps Preview disabled; for example, "   " leaves the
            // button greyed out.
            __builder2.AddComponentParameter(80, "Disabled", string.IsNullOrWhiteSpace(_curlCommand));
            __builder2.AddAttribute(81, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddMarkupContent(82, "\r\n            Preview\r\n        ");
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(83, "\r\n        ");
            __builder2.OpenComponent<SolveliaButton>(84);
            __builder2.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create(this, Import));
            __builder2.AddComponentParameter(86, "Variant", Variant.Filled);
            __builder2.AddComponentParameter(87, "Color", Color.Primary);
            // Import stays disabled until a Parse has produced a request with a URL.
            __builder2.AddComponentParameter(88, "Disabled", (_parsedRequest == null));
            __builder2.AddAttribute(89, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddMarkupContent(90, "\r\n            Import\r\n        ");
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Both result fields are cleared first, so a failed attempt never leaves an older preview or
    /// error visible next to the new outcome.
    /// </summary>
    private void Parse()
    {
        _parseError = null;
        _parsedRequest = null;

        // The Preview button is disabled for blank input, so this branch matters only if Parse is
        // reached some other way.
        if (string.IsNullOrWhiteSpace(_curlCommand))
        {
            _parseError = "Please enter a cURL command";
            return;
        }

        // A null return from the importer is reported to the user as a syntax problem.
        _parsedRequest = CurlImporter.ParseCurl(_curlCommand);
        
        if (_parsedRequest == null)
        {
            _parseError = "Failed to parse cURL command. Please check the syntax.";
            return;
        }

        // A parsed request without a URL is discarded. If the importer returns a request whose
        // RequestUri is blank, the error is set and _parsedRequest goes back to null, which keeps
        // Import disabled.
        if (string.IsNullOrWhiteSpace(_parsedRequest.RequestUri))
        {
            _parseError = "Could not find a URL in the cURL command.";
            _parsedRequest = null;
        }
    }

    /// <summary>
    /// The null check matches the button's Disabled binding; with no parsed request, the click does
    /// nothing and the dialog stays open.
    /// </summary>
    private void Import()
    {
        if (_parsedRequest != null)
        {
            MudDialog.Close(DialogResult.Ok(_parsedRequest));
        }
    }

    /// <summary>
    /// Closes without a value, so the caller receives a canceled result and nothing is imported.
    /// </summary>
    private void Cancel() => MudDialog.Close(DialogResult.Cancel());
}
