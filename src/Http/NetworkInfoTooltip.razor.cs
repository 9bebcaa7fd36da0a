/*
 * Shows a small network icon chip whose tooltip lists the connection details carried by
 * NetworkInfo. The local and remote addresses each get a row only when non-empty. A
 * TLS/certificate section appears when HasTlsInfo finds a protocol, cipher or certificate common
 * name. Inside that section, protocol, cipher, common name, issuer and expiry date each appear
 * only when present. The expiry row is colored by GetValidityClass from the days left. When
 * NetworkInfo is null, the chip still renders but the tooltip content is empty.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Http;

public class NetworkInfoTooltip : ComponentBase
{
    [Parameter]
    public NetworkInfo NetworkInfo { get; set; }

    /// <summary>
    /// Each optional row owns a fixed block of sequence numbers. Showing or hiding one row
    /// therefore never renumbers the others, which keeps Blazor's diff aligned between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Arrow", true);
        builder.AddComponentParameter(2, "Placement", Placement.Start);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(chip =>
        {
            chip.OpenElement(4, "div");
            chip.AddAttribute(5, "class", "solvelia-metric-chip solvelia-metric-chip--network");
            chip.OpenComponent<SolveliaIcon>(6);
            chip.AddComponentParameter(7, "Icon", SolveliaIcons.Network);
            chip.AddComponentParameter(8, "Color", Color.Inherit);
            chip.AddComponentParameter(9, "Size", Size.Small);
            chip.CloseComponent();
            chip.CloseElement();
        }));
        builder.AddAttribute(10, "TooltipContent", (RenderFragment)(tooltip =>
        {
            // Returning before any element is opened keeps the builder's open and close calls
            // balanced and leaves the tooltip empty.
            if (NetworkInfo == null) return;

            tooltip.OpenElement(11, "div");
            tooltip.AddAttribute(12, "class", "solvelia-tooltip-panel");

            tooltip.OpenElement(13, "div");
            tooltip.AddAttribute(14, "class", "solvelia-tooltip-header");
            tooltip.OpenComponent<SolveliaIcon>(15);
            tooltip.AddComponentParameter(16, "Icon", SolveliaIcons.Network);
            tooltip.AddComponentParameter(17, "Color", Color.Primary);
            tooltip.AddComponentParameter(18, "Size", Size.Small);
            tooltip.CloseComponent();
            tooltip.AddMarkupContent(19, " ");
            tooltip.AddMarkupContent(20, "<span>Network</span>");
            tooltip.CloseElement();
            tooltip.AddMarkupContent(21, " ");

            tooltip.OpenElement(22, "div");
            tooltip.AddAttribute(23, "class", "solvelia-tooltip-grid");
            // If both addresses are empty, the grid div is still emitted with no rows.
            if (!string.IsNullOrEmpty(NetworkInfo.LocalAddress))
            {
                tooltip.OpenElement(24, "div");
                tooltip.AddAttribute(25, "class", "solvelia-tooltip-row");
                // The label is a fixed literal, so it goes through AddMarkupContent. The value
                // uses AddContent, which renders it as encoded text.
                tooltip.AddMarkupContent(26, "<span class=\"solvelia-tooltip-label\">Local Address</span> ");
                tooltip.OpenElement(27, "span");
                tooltip.AddAttribute(28, "class", "solvelia-tooltip-value solvelia-tooltip-value--mono");
                tooltip.AddContent(29, NetworkInfo.LocalAddress);
                tooltip.CloseElement();
                tooltip.CloseElement();
            }
            if (!string.IsNullOrEmpty(NetworkInfo.RemoteAddress))
            {
                tooltip.OpenElement(30, "div");
                tooltip.AddAttribute(31, "class", "solvelia-tooltip-row");
                tooltip.AddMarkupContent(32, "<span class=\"solvelia-tooltip-label\">Remote Address</span> ");
                tooltip.OpenElement(33, "span");
                tooltip.AddAttribute(34, "class", "solvelia-tooltip-value solvelia-tooltip-value--mono");
                tooltip.AddContent(35, NetworkInfo.RemoteAddress);
                tooltip.CloseElement();
                tooltip.CloseElement();
            }
            // Closes the address grid opened at sequence 22.
            tooltip.CloseElement();

            // Issuer and expiry alone do not open this section. They only appear when at least one
            // of protocol, cipher or common name is also present.
            if (HasTlsInfo())
            {
                tooltip.OpenElement(36, "div");
                tooltip.AddAttribute(37, "class", "solvelia-tooltip-section");

                tooltip.OpenElement(38, "div");
                tooltip.AddAttribute(39, "class", "solvelia-tooltip-section-header");
                tooltip.OpenComponent<SolveliaIcon>(40);
                tooltip.AddComponentParameter(41, "Icon", SolveliaIcons.Auth);
                tooltip.AddComponentParameter(42, "Color", Color.Success);
                tooltip.AddComponentParameter(43, "Size", Size.Small);
                tooltip.CloseComponent();
                tooltip.AddMarkupContent(44, " ");
                tooltip.AddMarkupContent(45, "<span>TLS / Certificate</span>");
                tooltip.CloseElement();
                tooltip.AddMarkupContent(46, " ");

                tooltip.OpenElement(47, "div");
                tooltip.AddAttribute(48, "class", "solvelia-tooltip-grid");
                if (!string.IsNullOrEmpty(NetworkInfo.TlsProtocol))
                {
                    tooltip.OpenElement(49, "div");
                    tooltip.AddAttribute(50, "class", "solvelia-tooltip-row");
                    tooltip.AddMarkupContent(51, "<span class=\"solvelia-tooltip-label\">Protocol</span> ");
                    tooltip.OpenElement(52, "span");
                    tooltip.AddAttribute(53, "class", "solvelia-tooltip-value solvelia-tooltip-badge solvelia-tooltip-badge--success");
                    tooltip.AddContent(54, NetworkInfo.TlsProtocol);
                    tooltip.CloseElement();
                    tooltip.CloseElement();
                }
                if (!string.IsNullOrEmpty(NetworkInfo.CipherName))
                {
                    tooltip.OpenElement(55, "div");
                    tooltip.AddAttribute(56, "class", "solvelia-tooltip-row");
                    tooltip.AddMarkupContent(57, "<span class=\"solvelia-tooltip-label\">Cipher</span> ");
                    tooltip.OpenElement(58, "span");
                    tooltip.AddAttribute(59, "class", "solvelia-tooltip-value solvelia-tooltip-value--mono solvelia-tooltip-value--wrap");
                    tooltip.AddContent(60, NetworkInfo.CipherName);
                    tooltip.CloseElement();
                    tooltip.CloseElement();
                }
                if (!string.IsNullOrEmpty(NetworkInfo.CertificateCommonName))
                {
                    tooltip.OpenElement(61, "div");
                    tooltip.AddAttribute(62, "class", "solvelia-tooltip-row");
                    tooltip.AddMarkupContent(63, "<span class=\"solvelia-tooltip-label\">Certificate</span> ");
                    tooltip.OpenElement(64, "span");
                    tooltip.AddAttribute(65, "class", "solvelia-tooltip-value");
                    tooltip.AddContent(66, NetworkInfo.CertificateCommonName);
                    tooltip.CloseElement();
                    tooltip.CloseElement();
                }
                if (!string.IsNullOrEmpty(NetworkInfo.CertificateIssuer))
                {
                    tooltip.OpenElement(67, "div");
                    tooltip.AddAttribute(68, "class", "solvelia-tooltip-row");
                    tooltip.AddMarkupContent(69, "<span class=\"solvelia-tooltip-label\">Issuer</span> ");
                    tooltip.OpenElement(70, "span");
                    tooltip.AddAttribute(71, "class", "solvelia-tooltip-value");
                    tooltip.AddContent(72, NetworkInfo.CertificateIssuer);
                    tooltip.CloseElement();
                    tooltip.CloseElement();
                }
                if (NetworkInfo.CertificateValidUntil.HasValue)
                {
                    tooltip.OpenElement(73, "div");
                    tooltip.AddAttribute(74, "class", "solvelia-tooltip-row");
                    tooltip.AddMarkupContent(75, "<span class=\"solvelia-tooltip-label\">Valid Until</span> ");
                    tooltip.OpenElement(76, "span");
                    tooltip.AddAttribute(77, "class", "solvelia-tooltip-value " + GetValidityClass());
                    // No culture is passed, so the month abbreviation follows the current culture.
                    tooltip.AddContent(78, NetworkInfo.CertificateValidUntil.Value.ToString("MMM d, yyyy"));
                    tooltip.CloseElement();
                    tooltip.CloseElement();
                }
                // Closes the TLS grid.
                tooltip.CloseElement();

                // Closes the section div opened at sequence 36.
                tooltip.CloseElement();
            }

            // Closes the panel opened at sequence 11. Both the address-only and TLS paths end
            // here.
            tooltip.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses the null-conditional operator, so it returns false when NetworkInfo is null. Issuer and
    /// validity date are not considered here.
    /// </summary>
    private bool HasTlsInfo()
    {
        return !string.IsNullOrEmpty(NetworkInfo?.TlsProtocol) || 
               !string.IsNullOrEmpty(NetworkInfo?.CipherName) || 
               !string.IsNullOrEmpty(NetworkInfo?.CertificateCommonName);
    }

    /// <summary>
    /// Returns an empty class when there is no expiry date. The render path only calls this inside
    /// the HasValue branch.
    /// </summary>
    private string GetValidityClass()
    {
        if (NetworkInfo?.CertificateValidUntil == null) return "";

        // A fractional day count measured from DateTimeOffset.Now, so the class can change between
        // renders as time passes.
        var daysUntilExpiry = (NetworkInfo.CertificateValidUntil.Value - DateTimeOffset.Now).TotalDays;

        // For example, -0.2 days gives expired, 10.5 days gives expiring, and exactly 30 days
        // falls through to valid because both bounds are strict.
        return daysUntilExpiry switch
        {
            < 0 => "solvelia-tooltip-value--expired",
            < 30 => "solvelia-tooltip-value--expiring",
            _ => "solvelia-tooltip-value--valid"
        };
    }
}
