/*
 * Renders a card for one Collection. The upper area holds an icon, the name and two small action
 * buttons, and a footer row shows the request count. Each user action raises one of three
 * EventCallback parameters and passes the bound Collection. The card changes no state itself; the
 * parent handles delete, add and navigation. Every read of Collection goes through
 * null-conditional access, so a card with no collection still renders, with an empty name and "--"
 * as the count.
 */
using MudBlazor;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace Solvelia.Components.Collections
{
    public class CollectionCard : ComponentBase
    {
        /// <summary>
        /// May be null. Name, tooltip and count fall back to empty text, "No requests" and "--".
        /// </summary>
        [Parameter]
        public Collection Collection { get; set; }

        /// <summary>
        /// Raised with the current Collection when the upper clickable div is clicked. The footer
        /// row sits outside that div and does not raise it.
        /// </summary>
        [Parameter]
        public EventCallback<Collection> CollectionCardClicked { get; set; }

        /// <summary>
        /// Raised by the close-icon button; the card only reports the request and leaves removal to
        /// the handler.
        /// </summary>
        [Parameter]
        public EventCallback<Collection> CollectionDeleted { get; set; }
        
        /// <summary>
        /// Raised by the add-icon button so the handler can attach a new request to this
        /// Collection.
        /// </summary>
        [Parameter]
        public EventCallback<Collection> AddNewRequest { get; set; }


        /// <summary>
        /// Each builder call carries a sequence number that Blazor uses to match frames between
        /// renders. When editing, keep the numbers unique and fixed for each position rather than
        /// computed at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudPaper>(0);
            __builder.AddComponentParameter(1, "Outlined", true);
            __builder.AddComponentParameter(2, "Square", true);
            __builder.AddComponentParameter(3, "Elevation", 1);
            __builder.AddComponentParameter(4, "MinHeight", "100px");
            __builder.AddComponentParameter(5, "Class", "d-flex collection-card pa-2 rounded");
            // Nested ChildContent lambdas form the layout: paper, then an outer stack, then the
            // clickable div plus the footer stack.
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(7);
                __builder2.AddComponentParameter(8, "Style", "min-height:100%;");
                __builder2.AddComponentParameter(9, "Class", "w-100");
                __builder2.AddAttribute(10, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(11, "div");
                    __builder3.AddAttribute(12, "class", "d-flex flex-column flex-grow-1 collection-card-clickable w-100");
                    // The 75% minimum height keeps the clickable area taking most of the card,
                    // with the footer below it.
                    __builder3.AddAttribute(13, "style", "min-height:75%;");
                    // Passing this as the receiver makes Blazor re-render this component after the
                    // awaited callback completes.
                    __builder3.AddAttribute(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>  await CollectionCardClicked.InvokeAsync(Collection)));
                    __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(15);
                    __builder3.AddComponentParameter(16, "Row", true);
                    __builder3.AddComponentParameter(17, "Spacing", 1);
                    __builder3.AddComponentParameter(18, "Class", "w-100");
                    __builder3.AddComponentParameter(19, "AlignItems", global::MudBlazor.AlignItems.Center);
                    __builder3.AddAttribute(20, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaIcon>(21);
                        __builder4.AddComponentParameter(22, "Icon", global::Solvelia.Components.Theme.SolveliaIcons.Collection);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(23, "\r\n                ");
                        __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(24);
                        __builder4.AddComponentParameter(25, "Class", "text-truncate");
                        __builder4.AddComponentParameter(26, "Typo", global::MudBlazor.Typo.body1);
                        __builder4.AddAttribute(27, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // With no collection this passes null, which AddContent renders as
                            // nothing.
                            __builder5.AddContent(28, Collection?.Name);
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(29, "\r\n                ");
                        __builder4.OpenComponent<global::MudBlazor.MudSpacer>(30);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(31, "\r\n                ");
                        // Both action buttons below start with inline display:none, so they stay
                        // invisible unless a stylesheet rule for the hover-visible class overrides
                        // it.
                        __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaIconButton>(32);
                        __builder4.AddComponentParameter(33, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, async () => await CollectionDeleted.InvokeAsync(Collection)));
                        __builder4.AddComponentParameter(34, "Icon", global::Solvelia.Components.Theme.SolveliaIcons.Close);
                        __builder4.AddComponentParameter(35, "Class", "collection-card-delete hover-visible");
                        // The name is wrapped in backticks, e.g. Name "Users" gives "Delete
                        // `Users`" and a null collection gives "Delete ``".
                        __builder4.AddComponentParameter(36, "Tooltip", "Delete `" + (Collection?.Name) + "`");
                        __builder4.AddComponentParameter(37, "Size", global::MudBlazor.Size.Small);
                        __builder4.AddComponentParameter(38, "Variant", global::MudBlazor.Variant.Text);
                        __builder4.AddComponentParameter(39, "Style", "display:none;");
                        __builder4.AddComponentParameter(40, "Color", global::MudBlazor.Color.Error);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(41, "\r\n\r\n                ");
                        __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaIconButton>(42);
                        // The add button carries no Color parameter, unlike the delete button, so
                        // it keeps the component's default color.
                        __builder4.AddComponentParameter(43, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, async () => await AddNewRequest.InvokeAsync(Collection)));
                        __builder4.AddComponentParameter(44, "Icon", global::Solvelia.Components.Theme.SolveliaIcons.Add);
                        __builder4.AddComponentParameter(45, "Class", "hover-visible");
                        __builder4.AddComponentParameter(46, "Tooltip", "Add Request");
                        __builder4.AddComponentParameter(47, "Size", global::MudBlazor.Size.Small);
                        __builder4.AddComponentParameter(48, "Variant", global::MudBlazor.Variant.Text);
                        __builder4.AddComponentParameter(49, "Style", "display:none;");
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(50, "\r\n            ");
                    __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaSpacer>(51);
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(52, "\r\n        ");
                    // The footer stack is a sibling of the clickable div rather than inside it, so
                    // the count and its tooltip are not part of the click target.
                    __builder3.OpenComponent<global::Solvelia.Components.Shared.SolveliaStack>(53);
                    __builder3.AddComponentParameter(54, "Row", true);
                    __builder3.AddComponentParameter(55, "Spacing", 3);
                    __builder3.AddAttribute(56, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudTooltip>(57);
                        // The lifted comparison is false when Collection or Requests is null, so
                        // those cases show "No requests". For example, 3 items give "3 requests"
                        // and an empty list gives "No requests".
                        __builder4.AddComponentParameter(58, "Text", Collection?.Requests?.Count > 0 ? Collection?.Requests?.Count + " requests" : "No requests");
                        __builder4.AddAttribute(59, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<global::Solvelia.Components.Shared.SolveliaIcon>(60);
                            __builder5.AddComponentParameter(61, "Size", global::MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(62, "Icon", global::Solvelia.Components.Theme.SolveliaIcons.Request);
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(63, "\r\n            ");
                        __builder4.OpenComponent<global::Solvelia.Components.Shared.SolveliaText>(64);
                        __builder4.AddComponentParameter(65, "Typo", global::MudBlazor.Typo.body2);
                        __builder4.AddComponentParameter(66, "Class", "mud-text-secondary");
                        __builder4.AddAttribute(67, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // This differs from the tooltip: an empty list shows "0", but a null
                            // Requests (e.g. a collection created from a null array) shows "--".
                            __builder5.AddContent(68, Collection?.Requests?.Count.ToString() ?? "--");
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
            __builder.CloseComponent();
        }
    }
}
