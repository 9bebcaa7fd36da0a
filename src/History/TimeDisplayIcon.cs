/*
 * Shows how long ago a timestamp was as an icon plus short text, with the full local time in a
 * tooltip. Now is captured once at initialization, and both GetIcon and GetDisplay receive the
 * same Now minus Timestamp span. The relative text and icon therefore do not advance while the
 * component stays alive, and a later Timestamp change is measured against that original Now.
 */
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Solvelia.Components.History
{
    public class TimeDisplayIcon : SolveliaBaseComponent
    {
        [Parameter]
        public DateTimeOffset Timestamp {get;set;}
        
        /// <summary>
        /// Set only in OnInitialized, so it stays fixed across later parameter updates and
        /// re-renders.
        /// </summary>
        DateTimeOffset Now {get;set;}


        protected override void OnInitialized()
        {
            Now = DateTimeOffset.UtcNow;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudTooltip>(0);
            // The tooltip converts to the local offset and uses the culture-dependent general
            // format "G", with a short date and long time.
            __builder.AddComponentParameter(1, "Text", Timestamp.ToLocalTime().ToString("G"));
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(3);
                __builder2.AddComponentParameter(4, "Row", true);
                __builder2.AddComponentParameter(5, "Class", "w-100");
                __builder2.AddComponentParameter(6, "Spacing", 1);
                __builder2.AddComponentParameter(7, "AlignItems", global::MudBlazor.AlignItems.Center);
                __builder2.AddAttribute(8, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaIcon>(9);
                    __builder3.AddComponentParameter(10, "Size", global::MudBlazor.Size.Small);
                    __builder3.AddComponentParameter(11, "Icon", GetIcon(Now - Timestamp));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(12, "\r\n        ");
                    __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(13);
                    __builder3.AddComponentParameter(14, "Typo", global::MudBlazor.Typo.subtitle2);
                    __builder3.AddComponentParameter(15, "Class", "mud-text-secondary");
                    __builder3.AddAttribute(16, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddContent(17, GetDisplay(Now - Timestamp));
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Picks the largest unit under its limit and rounds with F0. For example, 100 seconds is
        /// 1.67 minutes, giving "2m", and 59.6 seconds gives "60s". Negative spans from future
        /// timestamps fall into the first branch and show "now".
        /// </summary>
        protected static string GetDisplay(TimeSpan time)
        {
            if(time.TotalSeconds < 5)
            {
                return  "now";
            }
            else if (time.TotalMinutes < 1)
            {
                return  $"{time.TotalSeconds:F0}s";
            }
            else if (time.TotalHours < 1)
            {
                return  $"{time.TotalMinutes:F0}m";
            }
            else if (time.TotalDays < 1)
            {
                return  $"{time.TotalHours:F0}h";
            }
            else if (time.TotalDays < 30)
            {
                // Covers 1 up to 30 days; e.g. 36 hours gives "2d".
                return  $"{time.TotalDays:F0}d";
            }
            else
            {
                // Anything 30 days or older collapses to a fixed label instead of a count.
                return  "30d+";
            }
        }

        /// <summary>
        /// Uses thresholds separate from GetDisplay's. For example, 30 seconds pairs the JustNow
        /// icon with "30s", and 20 minutes pairs Time with "20m". Spans of one hour or more,
        /// including multi-day ones, all get History.
        /// </summary>
        protected static string GetIcon(TimeSpan time)
        {
            if(time.TotalMinutes < 1)
            {
                return  SolveliaIcons.JustNow;
            }
            else if (time.TotalMinutes < 15)
            {
                return  SolveliaIcons.Recent;
            }
            else if (time.TotalMinutes < 60)
            {
                return  SolveliaIcons.Time;
            }

            return  SolveliaIcons.History;
        }
    }
}
