/*
 * Renders an HTTP status code as a colored chip wrapped in a tooltip. The tooltip shows the
 * numeric code, a spaced-out enum name and a category sentence. A code of 0 is treated throughout
 * as a cancelled request: "---" on the chip, "Cancelled" as the name and its own CSS classes. Chip
 * color, badge color and category text each come from their own range switch over the integer
 * code.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Net;
using System.Text.RegularExpressions;

namespace Solvelia.Components.Http;

public class HttpStatusCodeChip : ComponentBase
{
    [Parameter]
    public bool IsDarkMode { get; set; }

    [Parameter]
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// Sequence numbers keep rising across both fragments even though each fragment has its own
    /// builder. Each position keeps one fixed number so Blazor can diff renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Arrow", true);
        builder.AddComponentParameter(2, "Placement", Placement.Start);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(chip =>
        {
            chip.OpenElement(4, "div");
            chip.AddAttribute(5, "class", "solvelia-metric-chip " + GetChipClass());
            chip.OpenElement(6, "span");
            chip.AddAttribute(7, "class", "solvelia-status-code");
            chip.AddContent(8, GetStatusCodeText());
            chip.CloseElement();
            chip.CloseElement();
        }));
        builder.AddAttribute(9, "TooltipContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenElement(10, "div");
            tooltip.AddAttribute(11, "class", "solvelia-tooltip-panel solvelia-tooltip-panel--status");
            tooltip.OpenElement(12, "div");
            tooltip.AddAttribute(13, "class", "solvelia-status-detail");
            tooltip.OpenElement(14, "span");
            tooltip.AddAttribute(15, "class", "solvelia-status-badge " + GetBadgeClass());
            // Writes the raw integer even for 0, whereas the chip text goes through
            // GetStatusCodeText.
            tooltip.AddContent(16, (int)StatusCode);
            tooltip.CloseElement();
            tooltip.AddMarkupContent(17, " ");
            tooltip.OpenElement(18, "span");
            tooltip.AddAttribute(19, "class", "solvelia-status-name");
            tooltip.AddContent(20, GetStatusName());
            tooltip.CloseElement();
            tooltip.CloseElement();
            tooltip.AddMarkupContent(21, " ");
            tooltip.OpenElement(22, "div");
            tooltip.AddAttribute(23, "class", "solvelia-status-category");
            tooltip.AddContent(24, GetCategoryDescription());
            tooltip.CloseElement();
            tooltip.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 0 becomes "---". Any other value is shown as its number, for example 404 gives "404".
    /// </summary>
    private string GetStatusCodeText()
    {
        var statusCode = (int)StatusCode;
        return statusCode == 0 ? "---" : statusCode.ToString();
    }

    private string GetStatusName()
    {
        if ((int)StatusCode == 0) return "Cancelled";
        // Inserts a space at each lowercase-to-uppercase boundary of the enum name, for example
        // InternalServerError gives "Internal Server Error". An undefined code prints as digits
        // and passes through unchanged.
        return Regex.Replace(StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
    }

    /// <summary>
    /// Picks the chip color class by range, for example 404 falls in 400–499 and gets client-error.
    /// There is no 1xx case, so 100–199 and negative values get the default class. Keep these
    /// ranges aligned with GetBadgeClass.
    /// </summary>
    private string GetChipClass()
    {
        var statusCode = (int)StatusCode;
        return statusCode switch
        {
            >= 200 and < 300 => "solvelia-metric-chip--status-success",
            >= 300 and < 400 => "solvelia-metric-chip--status-redirect",
            >= 400 and < 500 => "solvelia-metric-chip--status-client-error",
            >= 500 => "solvelia-metric-chip--status-server-error",
            0 => "solvelia-metric-chip--status-cancelled",
            _ => "solvelia-metric-chip--status-default"
        };
    }

    /// <summary>
    /// Uses the same ranges as GetChipClass with the badge prefix, so the tooltip badge and the
    /// chip share a color family for any code.
    /// </summary>
    private string GetBadgeClass()
    {
        var statusCode = (int)StatusCode;
        return statusCode switch
        {
            >= 200 and < 300 => "solvelia-status-badge--success",
            >= 300 and < 400 => "solvelia-status-badge--redirect",
            >= 400 and < 500 => "solvelia-status-badge--client-error",
            >= 500 => "solvelia-status-badge--server-error",
            0 => "solvelia-status-badge--cancelled",
            _ => "solvelia-status-badge--default"
        };
    }

    /// <summary>
    /// Unlike the two class switches, this one has a 1xx case. A code such as 101 therefore reads
    /// "Informational response" while its chip uses the default class. Negative values give
    /// "Unknown status".
    /// </summary>
    private string GetCategoryDescription()
    {
        var statusCode = (int)StatusCode;
        return statusCode switch
        {
            >= 100 and < 200 => "Informational response",
            >= 200 and < 300 => "Successful response",
            >= 300 and < 400 => "Redirection message",
            >= 400 and < 500 => "Client error response",
            >= 500 => "Server error response",
            0 => "Request was cancelled",
            _ => "Unknown status"
        };
    }
}
