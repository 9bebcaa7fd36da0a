/*
 * Renders a help panel that explains how request variables are written and resolved, shown inside
 * a MudBlazor dialog. One render method fills the dialog's three slots. The title slot holds a
 * help icon and a heading. The body slot holds five grey panels that scroll inside a fixed height.
 * The actions slot holds a single Close button. Four panels are fixed text and markup, while the
 * dynamic-variables panel builds its table rows at render time from
 * DynamicVariableResolver.GetVariableInfos(). The Close button calls Close, which ends the dialog
 * instance cascaded in by the dialog host, so the component only works once that host has supplied
 * it.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Variables;

/// <summary>
/// Derives from ComponentBase and overrides BuildRenderTree directly. Its only state is the
/// cascaded dialog instance, so every render produces the same tree apart from the dynamic-variable
/// rows.
/// </summary>
public class VariableHelpDialog : ComponentBase
{
    /// <summary>
    /// Filled by cascade, not by the caller: MudBlazor's dialog host cascades the instance when the
    /// component is shown through its dialog service. The null! initializer only silences the
    /// nullable warning, so outside a dialog the value stays null and Close would throw
    /// NullReferenceException.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Called only from the Close button's callback; closes the hosting dialog without passing any
    /// data back.
    /// </summary>
    private void Close() => MudDialog.Close();

    /// <summary>
    /// Builds the whole tree in one pass. The integer in every builder call is a sequence number
    /// that Blazor's diff uses to match frames between renders. These numbers rise in source order
    /// and stay fixed per call site, so a new element needs a number that keeps that order. Every
    /// OpenComponent or OpenElement is paired with a Close call at the same depth; a missing one
    /// makes later frames nest under the wrong parent.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The outer MudDialog receives three RenderFragment parameters, TitleContent,
        // DialogContent and DialogActions, and places each in its own region. It is closed only at
        // the very end of the method.
        __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
        // Each fragment lambda takes its own builder (__builder2, __builder3 and so on) and runs
        // when the receiving component renders that slot, not at this point in the method. The
        // depth in the builder's name mirrors the nesting of the markup.
        __builder.AddAttribute(1, "TitleContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(2);
            // Row true lays the icon and heading side by side, with spacing 2 between them and
            // both centred vertically.
            __builder2.AddComponentParameter(3, "Row", true);
            __builder2.AddComponentParameter(4, "Spacing", 2);
            __builder2.AddComponentParameter(5, "AlignItems", AlignItems.Center);
            __builder2.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaIcon>(7);
                __builder3.AddComponentParameter(8, "Icon", SolveliaIcons.Help);
                __builder3.CloseComponent();
                // Whitespace kept as a markup frame between sibling items; the same pattern recurs
                // between sibling items throughout the body below.
                __builder3.AddMarkupContent(9, "\r\n            ");
                __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(10);
                __builder3.AddComponentParameter(11, "Typo", Typo.h6);
                __builder3.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // AddContent with a string writes a text node, so the heading is shown
                    // literally and never parsed as HTML.
                    __builder4.AddContent(13, "Variable Syntax Help");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        // The body is a vertical stack with spacing 4 that holds five sections in a fixed order:
        // basic syntax, secret references, dynamic variables, environments and tips.
        __builder.AddAttribute(14, "DialogContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(15);
            __builder2.AddComponentParameter(16, "Spacing", 4);
            __builder2.AddComponentParameter(17, "Class", "py-2");
            // The inline style sets a minimum width and caps the height at 500px with vertical
            // scrolling. The long dynamic-variable table therefore scrolls inside the dialog
            // instead of stretching it.
            __builder2.AddComponentParameter(18, "Style", "min-width: 500px; max-height: 500px; overflow-y: auto;");
            __builder2.AddAttribute(19, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // Each section is a flat MudPaper (elevation 0) with padding and the palette's
                // grey background. The same parameters are repeated for every section, so a
                // styling change has to be made in each one.
                __builder3.OpenComponent<global::MudBlazor.MudPaper>(20);
                __builder3.AddComponentParameter(21, "Elevation", 0);
                __builder3.AddComponentParameter(22, "Class", "pa-3");
                __builder3.AddComponentParameter(23, "Style", "background-color: var(--mud-palette-background-grey);");
                __builder3.AddAttribute(24, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(25);
                    __builder4.AddComponentParameter(26, "Spacing", 2);
                    __builder4.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        // Section heading: subtitle typography in the primary colour, the same
                        // heading style every section uses.
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(28);
                        __builder5.AddComponentParameter(29, "Typo", Typo.subtitle1);
                        __builder5.AddComponentParameter(30, "Color", Color.Primary);
                        __builder5.AddAttribute(31, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddContent(32, "Basic Variable Syntax");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(33, "\r\n                    ");
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(34);
                        __builder5.AddComponentParameter(35, "Typo", Typo.body2);
                        __builder5.AddAttribute(36, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(37, "\r\n                        Use double curly braces to reference variables in URLs, headers, body, or form data:\r\n                    ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(38, "\r\n                    ");
                        // An inner paper with the surface colour frames the syntax sample, setting
                        // it apart from the grey section around it.
                        __builder5.OpenComponent<global::MudBlazor.MudPaper>(39);
                        __builder5.AddComponentParameter(40, "Elevation", 0);
                        __builder5.AddComponentParameter(41, "Class", "pa-2 rounded");
                        __builder5.AddComponentParameter(42, "Style", "background-color: var(--mud-palette-surface);");
                        __builder5.AddAttribute(43, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // AddMarkupContent inserts the string as raw HTML, so the code tag
                            // becomes a real element. The doubled braces are plain characters
                            // here, not a binding.
                            __builder6.AddMarkupContent(44, "<code>{{variableName}}</code>");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(45, "\r\n                    ");
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(46);
                        __builder5.AddComponentParameter(47, "Typo", Typo.body2);
                        __builder5.AddComponentParameter(48, "Color", Color.Secondary);
                        __builder5.AddAttribute(49, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // The label and the code sample are two separate raw-markup frames,
                            // rendered one after the other inside the secondary-coloured text.
                            __builder6.AddMarkupContent(50, "\r\n                        Example: ");
                            __builder6.AddMarkupContent(51, "<code>https://api.example.com/{{apiVersion}}/users</code>");
                        }
                        ));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(52, "\r\n\r\n            ");
                // Secret-references section, with the same layout as the first: heading,
                // explanation, framed sample, then a secondary-coloured note.
                __builder3.OpenComponent<global::MudBlazor.MudPaper>(53);
                __builder3.AddComponentParameter(54, "Elevation", 0);
                __builder3.AddComponentParameter(55, "Class", "pa-3");
                __builder3.AddComponentParameter(56, "Style", "background-color: var(--mud-palette-background-grey);");
                __builder3.AddAttribute(57, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(58);
                    __builder4.AddComponentParameter(59, "Spacing", 2);
                    __builder4.AddAttribute(60, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(61);
                        __builder5.AddComponentParameter(62, "Typo", Typo.subtitle1);
                        __builder5.AddComponentParameter(63, "Color", Color.Primary);
                        __builder5.AddAttribute(64, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddContent(65, "Secret References");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(66, "\r\n                    ");
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(67);
                        __builder5.AddComponentParameter(68, "Typo", Typo.body2);
                        __builder5.AddAttribute(69, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(70, "\r\n                        Reference secrets stored in your secret manager (Keychain, 1Password, etc.):\r\n                    ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(71, "\r\n                    ");
                        __builder5.OpenComponent<global::MudBlazor.MudPaper>(72);
                        __builder5.AddComponentParameter(73, "Elevation", 0);
                        __builder5.AddComponentParameter(74, "Class", "pa-2 rounded");
                        __builder5.AddComponentParameter(75, "Style", "background-color: var(--mud-palette-surface);");
                        __builder5.AddAttribute(76, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // Shows the $secret: prefix form. The note beneath describes it as a
                            // variable value resolved at runtime; this component only documents
                            // that and checks nothing.
                            __builder6.AddMarkupContent(77, "<code>$secret:secretKeyName</code>");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(78, "\r\n                    ");
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(79);
                        __builder5.AddComponentParameter(80, "Typo", Typo.body2);
                        __builder5.AddComponentParameter(81, "Color", Color.Secondary);
                        __builder5.AddAttribute(82, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(83, "\r\n                        Set this as a variable's value to pull from your secret manager at runtime.\r\n                    ");
                        }
                        ));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(84, "\r\n\r\n            ");
                // Dynamic-variables section, the only part whose content is not fixed, because its
                // table body comes from DynamicVariableResolver.
                __builder3.OpenComponent<global::MudBlazor.MudPaper>(85);
                __builder3.AddComponentParameter(86, "Elevation", 0);
                __builder3.AddComponentParameter(87, "Class", "pa-3");
                __builder3.AddComponentParameter(88, "Style", "background-color: var(--mud-palette-background-grey);");
                __builder3.AddAttribute(89, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(90);
                    __builder4.AddComponentParameter(91, "Spacing", 2);
                    __builder4.AddAttribute(92, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(93);
                        __builder5.AddComponentParameter(94, "Typo", Typo.subtitle1);
                        __builder5.AddComponentParameter(95, "Color", Color.Primary);
                        __builder5.AddAttribute(96, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddContent(97, "Dynamic Variables");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(98, "\r\n                    ");
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(99);
                        __builder5.AddComponentParameter(100, "Typo", Typo.body2);
                        __builder5.AddAttribute(101, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(102, "\r\n                        These generate fresh values on each request:\r\n                    ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(103, "\r\n                    ");
                        // Dense, hover-highlighted table without borders. Its header is static
                        // markup and its body is built element by element.
                        __builder5.OpenComponent<global::MudBlazor.MudSimpleTable>(104);
                        __builder5.AddComponentParameter(105, "Dense", true);
                        __builder5.AddComponentParameter(106, "Hover", true);
                        __builder5.AddComponentParameter(107, "Bordered", false);
                        __builder5.AddComponentParameter(108, "Class", "mt-2");
                        __builder5.AddAttribute(109, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // The header is one raw-markup frame with three columns, which must
                            // stay in step with the three td elements each row emits below.
                            __builder6.AddMarkupContent(110, "<thead><tr><th>Variable</th>\r\n                                <th>Description</th>\r\n                                <th>Example Output</th></tr></thead>\r\n                        ");
                            // tbody is opened before the loop and closed after it, so it exists
                            // even when GetVariableInfos yields nothing; the table then shows only
                            // its header.
                            __builder6.OpenElement(111, "tbody");
                            // Enumerated afresh on every render, so the rows reflect the
                            // resolver's list at that moment. Each entry supplies Name,
                            // Description and ExampleOutput. Every row reuses sequence numbers 112
                            // to 124 and has no key, so the diff matches rows by position and
                            // updates them in place when the list changes order.
                            foreach (var variable in DynamicVariableResolver.GetVariableInfos())
                            {
                                __builder6.OpenElement(112, "tr");
                                __builder6.OpenElement(113, "td");
                                __builder6.OpenElement(114, "code");
                                // The braces and the name are three separate text frames, so a
                                // name abc shows as {{abc}} inside a code element. Being text
                                // frames, they are escaped, and angle brackets in a name would
                                // show literally.
                                __builder6.AddContent(115, "{{");
                                __builder6.AddContent(116, variable.Name);
                                __builder6.AddContent(117, "}}");
                                // Closes the code element, then the first cell; the description
                                // cell follows.
                                __builder6.CloseElement();
                                __builder6.CloseElement();
                                __builder6.AddMarkupContent(118, "\r\n                                    ");
                                __builder6.OpenElement(119, "td");
                                // Description goes in as escaped text in the middle column.
                                __builder6.AddContent(120, variable.Description);
                                __builder6.CloseElement();
                                __builder6.AddMarkupContent(121, "\r\n                                    ");
                                __builder6.OpenElement(122, "td");
                                __builder6.OpenElement(123, "code");
                                __builder6.AddContent(124, variable.ExampleOutput);
                                // These three closes end the code element, the third cell and the
                                // row, in that order. Dropping one would nest the next row inside
                                // this one.
                                __builder6.CloseElement();
                                __builder6.CloseElement();
                                __builder6.CloseElement();
                            }
                            // Closes tbody after the last row; it pairs with the OpenElement
                            // before the loop.
                            __builder6.CloseElement();
                        }
                        ));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(125, "\r\n\r\n            ");
                // Environments section: a heading, one sentence and a bullet list.
                __builder3.OpenComponent<global::MudBlazor.MudPaper>(126);
                __builder3.AddComponentParameter(127, "Elevation", 0);
                __builder3.AddComponentParameter(128, "Class", "pa-3");
                __builder3.AddComponentParameter(129, "Style", "background-color: var(--mud-palette-background-grey);");
                __builder3.AddAttribute(130, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(131);
                    __builder4.AddComponentParameter(132, "Spacing", 2);
                    __builder4.AddAttribute(133, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(134);
                        __builder5.AddComponentParameter(135, "Typo", Typo.subtitle1);
                        __builder5.AddComponentParameter(136, "Color", Color.Primary);
                        __builder5.AddAttribute(137, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddContent(138, "Environments");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(139, "\r\n                    ");
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(140);
                        __builder5.AddComponentParameter(141, "Typo", Typo.body2);
                        __builder5.AddAttribute(142, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddMarkupContent(143, "\r\n                        Variables are scoped to environments. When an environment is selected:\r\n                    ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(144, "\r\n                    ");
                        // The whole list is a single raw-markup frame. The precedence and fallback
                        // rules it states are display text and are not taken from the code that
                        // resolves variables.
                        __builder5.AddMarkupContent(145, "<ul class=\"mud-typography-body2 ml-4\"><li>Environment-specific variables take precedence</li>\r\n                        <li>Global variables are available as fallback</li>\r\n                        <li>Unresolved variables remain as <code>{{variableName}}</code></li></ul>");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(146, "\r\n\r\n            ");
                __builder3.OpenComponent<global::MudBlazor.MudPaper>(147);
                __builder3.AddComponentParameter(148, "Elevation", 0);
                __builder3.AddComponentParameter(149, "Class", "pa-3");
                __builder3.AddComponentParameter(150, "Style", "background-color: var(--mud-palette-background-grey);");
                __builder3.AddAttribute(151, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(152);
                    __builder4.AddComponentParameter(153, "Spacing", 2);
                    __builder4.AddAttribute(154, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(155);
                        __builder5.AddComponentParameter(156, "Typo", Typo.subtitle1);
                        __builder5.AddComponentParameter(157, "Color", Color.Primary);
                        __builder5.AddAttribute(158, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.AddContent(159, "Tips");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(160, "\r\n                    ");
                        // Tips list, also one raw-markup frame; it mentions the {{pending}}
                        // placeholder and the Preview and Secret controls only as text.
                        __builder5.AddMarkupContent(161, "<ul class=\"mud-typography-body2 ml-4\"><li>Use the <strong>Preview</strong> button to see resolved values before sending</li>\r\n                        <li>Mark sensitive variables as <strong>Secret</strong> to hide their values</li>\r\n                        <li>Dynamic variables show as <code>{{pending}}</code> in preview since they generate on send</li></ul>");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        // The actions slot holds one filled button, the only interactive element the component
        // renders. All three slot attributes come straight after OpenComponent with no other
        // frames between them, as component attributes require.
        __builder.AddAttribute(162, "DialogActions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::Solvelia.Components.Shared.SolveliaButton>(163);
            __builder2.AddComponentParameter(164, "Variant", Variant.Filled);
            // EventCallback.Factory.Create with this as receiver runs Close through the
            // component's event handling. ComponentBase then calls StateHasChanged on this
            // component after the handler returns.
            __builder2.AddComponentParameter(165, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Close));
            __builder2.AddAttribute(166, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(167, "Close");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        // Closes the outer MudDialog opened at the start, ending the tree. It is the last call, so
        // all three slot attributes stay attached to that component.
        __builder.CloseComponent();
    }
}
