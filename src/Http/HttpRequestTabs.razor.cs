/*
 * Shows the open network requests as a tab strip and keeps the tabs and the shared app state in
 * step. Tab actions write to AppState: add, close, switch and duplicate. AppState events come back
 * here to add a missing tab, activate a tab by index or re-render. The reference to the tab
 * component is only captured during a render. Code that calls _tabs therefore relies on at least
 * one render having happened. After the first render, an "Untitled" request is created if the
 * state holds none.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Solvelia.Components.Http
{
    /// <summary>
    /// Hosts the request tabs and keeps them in step with SolveliaAppState: tab events write to the
    /// app state, and app state events update the tabs. The render tree is built by hand, so each
    /// sequence number must stay fixed and unique for Blazor to diff renders correctly.
    /// </summary>
    public class HttpRequestTabs : ComponentBase, IDisposable
    {
        /// <summary>
        /// Set by the reference capture at sequence 11 on every render and null before the first
        /// one. RefreshTabsFromState, HandleActiveNetworkRequestChanged and
        /// HandleNetworkRequestIndexChanged all dereference it without a null check.
        /// </summary>
        protected SolveliaDynamicTabs<SolveliaNetworkRequest> _tabs;

        [Inject] protected SolveliaAppState AppState { get; set; }
        [Inject] protected Settings.SettingsState Settings { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SolveliaDynamicTabs<SolveliaNetworkRequest>>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddComponentParameter(2, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(3, "Items", AppState.NetworkRequests);
            // Re-evaluated on every render, so a re-render triggered by HandleAppStateChanged
            // applies the narrower tab class while the sidebar is open.
            builder.AddComponentParameter(4, "Class", "w-100 " + (AppState.SideBarOpen ? "solvelia-app-short-tabs" : "solvelia-app-tabs"));
            builder.AddComponentParameter(5, "Style", "height:48px");
            builder.AddComponentParameter(6, "ItemAdded", EventCallback.Factory.Create(this, HandleNetworkRequestAdded));
            builder.AddComponentParameter(7, "ItemClosed", EventCallback.Factory.Create<SolveliaNetworkRequest>(this, HandleNetworkRequestRemoved));
            builder.AddComponentParameter(8, "TabChanged", EventCallback.Factory.Create<SolveliaNetworkRequest>(this, HandleTabChange));
            builder.AddComponentParameter(9, "TabDuplicated", EventCallback.Factory.Create<SolveliaNetworkRequest>(this, HandleTabDuplicated));
            // ItemDisplayFunc builds a new delegate each time it is read, so every render passes a
            // fresh instance to the tab component.
            builder.AddComponentParameter(10, "ItemLabelDisplayFunc", ItemDisplayFunc);
            builder.AddComponentReferenceCapture(11, component => _tabs = (SolveliaDynamicTabs<SolveliaNetworkRequest>)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the tab label from the request's method and URI. With neither, the label is "New
        /// Request". Without a method, it is the raw URI. Without a URI, it is the method alone.
        /// With both, the scheme text and every "//" are stripped and anything longer than 15
        /// characters is cut to 12 plus "...". For example, GET with a remaining 20-character host
        /// and path gives "GET | " followed by its first 12 characters and "...".
        /// </summary>
        private Func<SolveliaNetworkRequest, string> ItemDisplayFunc
        {
            get
            {
                return new Func<SolveliaNetworkRequest, string>(x =>
                {
                    var formatted = x?.Request?.RequestUri;
                    if (string.IsNullOrWhiteSpace(x?.Request?.Method?.Method))
                    {
                        if (string.IsNullOrWhiteSpace(formatted))
                        {
                            return "New Request";
                        }
                        else
                        {
                            return formatted;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(formatted))
                    {
                        return x?.Request?.Method?.Method ?? "";
                    }

                    // Replace acts anywhere in the string, so a "//" or "http:" inside the path is
                    // removed as well.
                    formatted = formatted.Replace("http:", "").Replace("https:", "").Replace("//", "");

                    return $"{x?.Request?.Method?.Method} | {(formatted.Length > 15 ? $"{formatted.Substring(0, 12)}..." : formatted)}";
                });
            }
        }

        /// <summary>
        /// Runs only once, after the first render. By then the reference capture has assigned
        /// _tabs.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Yields so the check below runs in a later continuation rather than inline in the
                // render callback.
                await Task.Yield();

                // True when _tabs is null, when its UserTabs is null, or when UserTabs is empty.
                if (_tabs?.UserTabs is null || _tabs?.UserTabs?.Count() < 1)
                {
                    RefreshTabsFromState();
                }
            }
        }

        /// <summary>
        /// When the state has no requests, creates one named "Untitled" and registers it in
        /// AppState and as a tab, then re-renders. When requests already exist, it only re-renders.
        /// </summary>
        protected void RefreshTabsFromState()
        {
            if (AppState.NetworkRequests.Count < 1)
            {
                var request = new Solvelia.Components.Http.Models.HttpRequest();
                // The whitespace check matters because HttpMethod rejects an empty method string.
                // When the setting is unset, the request keeps its default Method.
                if (!string.IsNullOrWhiteSpace(Settings.DefaultHttpMethod))
                {
                    request.Method = new System.Net.Http.HttpMethod(Settings.DefaultHttpMethod);
                }
                var networkRequest = new SolveliaNetworkRequest
                {
                    Name = "Untitled",
                    Request = request
                };
                AppState.AddNetworkRequest(networkRequest);
                _tabs.AddTab(networkRequest.Id, networkRequest.Name);
                StateHasChanged();
            }
            StateHasChanged();
        }

        /// <summary>
        /// Subscribes four handlers to AppState events. Dispose removes the same four, so these two
        /// lists must change together.
        /// </summary>
        protected override void OnInitialized()
        {
            AppState.OnNetworkRequestsChanged += HandleNetworkRequestsChanged;
            AppState.OnNetworkRequestIndexChanged += HandleNetworkRequestIndexChanged;
            AppState.OnActiveNetworkRequestChanged += HandleActiveNetworkRequestChanged;
            AppState.OnAppStateChanged += HandleAppStateChanged;
        }

        public void Dispose()
        {
            AppState.OnNetworkRequestsChanged -= HandleNetworkRequestsChanged;
            AppState.OnNetworkRequestIndexChanged -= HandleNetworkRequestIndexChanged;
            AppState.OnAppStateChanged -= HandleAppStateChanged;
            AppState.OnActiveNetworkRequestChanged -= HandleActiveNetworkRequestChanged;
        }

        /// <summary>
        /// Swaps the injected AppState reference for the instance carried by the event, then
        /// re-renders so parameters such as Items and the sidebar class are re-read.
        /// </summary>
        public void HandleAppStateChanged(SolveliaAppState state)
        {
            AppState = state;
            StateHasChanged();
        }

        protected void HandleActiveNetworkRequestChanged(SolveliaNetworkRequest request)
        {
            if (request is null) return;
            // Skips requests that already have a tab, so activating an existing request does not
            // add a duplicate tab.
            if (_tabs.Items.Any(x => x.Id.Equals(request.Id))) return;

            _tabs.AddTab(request.Id, request.Name);
            StateHasChanged();
        }

        protected void HandleNetworkRequestsChanged()
        {
            StateHasChanged();
        }

        /// <summary>
        /// async void, as an event handler. The yield lets the event raiser continue before the tab
        /// at the given index is activated.
        /// </summary>
        protected async void HandleNetworkRequestIndexChanged(int index)
        {
            await Task.Yield();

            _tabs.ActivateTab(index);

            StateHasChanged();
        }

        /// <summary>
        /// Unlike RefreshTabsFromState, this never calls _tabs.AddTab. It only adds the request to
        /// AppState and makes it active by Id.
        /// </summary>
        protected void HandleNetworkRequestAdded()
        {
            var request = new Solvelia.Components.Http.Models.HttpRequest();
            if (!string.IsNullOrWhiteSpace(Settings.DefaultHttpMethod))
            {
                request.Method = new System.Net.Http.HttpMethod(Settings.DefaultHttpMethod);
            }
            var networkRequest = new SolveliaNetworkRequest
            {
                Name = "New Request",
                Request = request
            };
            AppState.AddNetworkRequest(networkRequest);
            AppState.SetActive(networkRequest.Id);
            StateHasChanged();
        }

        protected void HandleNetworkRequestRemoved(SolveliaNetworkRequest request)
        {
            // Expects a non-null request, since its Id is read directly.
            AppState.RemoveNetworkRequest(request.Id);
            StateHasChanged();
        }

        protected void HandleTabChange(SolveliaNetworkRequest n)
        {
            // Passes the request object to SetActive, while the add and duplicate handlers pass an
            // Id.
            AppState.SetActive(n);
            StateHasChanged();
        }

        /// <summary>
        /// Ignores a null tab. Otherwise it adds the copy returned by Copy to the state and
        /// activates it by the copy's Id, so the copy becomes the selected request.
        /// </summary>
        protected void HandleTabDuplicated(SolveliaNetworkRequest t)
        {
            if (t is null) return;

            var copy = t.Copy();
            AppState.AddNetworkRequest(copy);
            AppState.SetActive(copy.Id);
            StateHasChanged();
        }

    }
}
