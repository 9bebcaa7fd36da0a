/*
 * Renders a Blazor detail panel for one collection: a header row with a filter box and two add
 * buttons, then either an empty-state prompt or a scrollable list of the collection's requests
 * narrowed by the filter text. The filter text lives in _searchString, which the text field's
 * InputChanged callback writes; because that callback is created with this component as receiver,
 * the component re-renders and FilterRequests runs again over Collection.Requests. Edit, delete
 * and the two add actions are only raised to the parent through EventCallback parameters. Copy,
 * load and mock creation act directly on the injected JS service, app state and mock server state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Collections;

public class CollectionsDetailPanel : ComponentBase
{
    [Inject] protected ICollectionsService? CollectionsService { get; set; }
    [Inject] protected SolveliaAppState? AppState { get; set; }

    /// <summary>
    /// Must be set before the first render: BuildRenderTree reads Collection.Requests with no null
    /// guard on Collection itself.
    /// </summary>
    [Parameter]
    public Collection Collection { get; set; } = null!;

    [Inject]
    public IDialogService DialogService { get; set; } = null!;

    [Parameter]
    public EventCallback<CollectionDetailPanelEventArgs> EditRequested { get; set; }

    [Parameter]
    public EventCallback<CollectionDetailPanelEventArgs> DeleteRequested { get; set; }

    /// <summary>
    /// Raised with only the collection's Id, from both the header's "Add Current Request" button
    /// and the empty-state button of the same name.
    /// </summary>
    [Parameter]
    public EventCallback<Guid> AddActiveRequestToCollection { get; set; }

    /// <summary>
    /// Raised with the whole Collection, from the header icon and the empty-state "Add New Request"
    /// button.
    /// </summary>
    [Parameter]
    public EventCallback<Collection> AddNewRequestToCollection { get; set; }

    [Inject]
    public ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    public IJsApiService JsApiService { get; set; } = null!;

	[Inject]
	public Solvelia.Components.MockServer.MockServerState MockServerState { get; set; } = null!;

	[Inject]
	public NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are literal constants tied to source position, so the renderer's diff can
    /// match frames between renders; they are not meant to be computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 3);
        builder.AddComponentParameter(3, "Class", "w-100 px-4");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<SolveliaClearableTextField<string>>(5);
            header.AddComponentParameter(6, "Input", _searchString);
            // Null is turned into an empty string so _searchString keeps its non-null starting
            // value; the callback's re-render then reapplies FilterRequests with the new text.
            header.AddComponentParameter(38, "InputChanged", EventCallback.Factory.Create<string>(this, value => _searchString = value ?? ""));
            header.AddComponentParameter(7, "Class", "w-75");
            header.AddComponentParameter(8, "Placeholder", "Filter");
            header.AddComponentParameter(9, "Icon", SolveliaIcons.Filter);
            header.CloseComponent();

            header.OpenComponent<SolveliaSpacer>(10);
            header.CloseComponent();

            header.OpenComponent<SolveliaIconButton>(11);
            header.AddComponentParameter(12, "Icon", SolveliaIcons.AddToCollection);
            header.AddComponentParameter(13, "Variant", Variant.Text);
            header.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, async () => await AddNewRequestToCollection.InvokeAsync(Collection)));
            header.AddComponentParameter(15, "Tooltip", "Add New Request");
            header.CloseComponent();

            header.OpenComponent<SolveliaIconButton>(16);
            header.AddComponentParameter(17, "Icon", SolveliaIcons.AddRequestToCollection);
            header.AddComponentParameter(18, "Variant", Variant.Text);
            header.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, async () => await AddActiveRequestToCollection.InvokeAsync(Collection.Id)));
            header.AddComponentParameter(20, "Tooltip", "Add Current Request");
            header.CloseComponent();
        }));
        builder.CloseComponent();

        // Decided on the unfiltered list: null or a count of 0 shows the empty state and returns
        // early, so the list stack below is never opened. A filter that matches nothing still
        // takes the list branch and renders an empty stack.
        if (Collection.Requests == null || Collection?.Requests?.Count < 1)
        {
            builder.OpenComponent<SolveliaStack>(21);
            builder.AddComponentParameter(22, "Justify", Justify.Center);
            builder.AddComponentParameter(23, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(24, "Spacing", 1);
            builder.AddComponentParameter(25, "Class", "w-100");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<SolveliaIcon>(27);
                empty.AddComponentParameter(28, "Icon", SolveliaIcons.Empty);
                empty.AddComponentParameter(29, "Style", "font-size:4em;");
                empty.AddComponentParameter(30, "Color", Color.Primary);
                empty.CloseComponent();
                empty.AddMarkupContent(31, "\r\n        No Requests\r\n        ");

                empty.OpenComponent<SolveliaButton>(32);
                empty.AddComponentParameter(33, "Variant", Variant.Filled);
                empty.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, async () => await AddActiveRequestToCollection.InvokeAsync(Collection.Id)));
                empty.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(36, "\r\n            Add Current Request\r\n        ")));
                empty.CloseComponent();
                empty.AddMarkupContent(37, "\r\n\r\n        ");

                empty.OpenComponent<SolveliaButton>(38);
                empty.AddComponentParameter(39, "Variant", Variant.Text);
                empty.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, async () => await AddNewRequestToCollection.InvokeAsync(Collection)));
                empty.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(42, "\r\n            Add New Request\r\n        ")));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SolveliaStack>(43);
        builder.AddComponentParameter(44, "Spacing", 1);
        builder.AddComponentParameter(45, "Class", "w-100 h-100");
        // The fixed max-height with overflow-y:auto makes a long request list scroll inside the
        // panel instead of growing the page.
        builder.AddComponentParameter(46, "Style", "min-width:330px;max-height:75dvh;overflow-y:auto;");
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(list =>
        {
            // FilterRequests builds a new list on every render, so rows always reflect the current
            // _searchString.
            foreach (var req in FilterRequests(Collection.Requests))
            {
                list.OpenComponent<SolveliaStack>(48);
                list.AddComponentParameter(49, "Spacing", 1);
                list.AddComponentParameter(50, "Row", true);
                list.AddComponentParameter(51, "Class", "w-100 collection-detail-item");
                list.AddComponentParameter(52, "AlignItems", AlignItems.Center);
                list.AddComponentParameter(53, "Style", "min-height:24px");
                // Each row lambda captures its own req (a foreach variable is fresh per
                // iteration), so every button handler below acts on that row's request.
                list.AddAttribute(54, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<HttpMethodChip>(55);
                    item.AddComponentParameter(56, "Method", req.Method);
                    item.CloseComponent();

                    item.OpenComponent<SolveliaText>(57);
                    item.AddComponentParameter(58, "Class", "text-truncate hover-truncate");
                    item.AddAttribute(59, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(60, !string.IsNullOrWhiteSpace(req.DisplayUri) ? req.DisplayUri : req.RequestUri)));
                    item.CloseComponent();

                    item.OpenComponent<SolveliaSpacer>(61);
                    item.CloseComponent();

                    item.OpenComponent<SolveliaIconButton>(62);
                    item.AddComponentParameter(63, "Color", Color.Error);
                    // All five row actions share this pattern: hidden by the inline display:none
                    // and tagged with the hover-visible class.
                    item.AddComponentParameter(64, "Style", "display:none;");
                    item.AddComponentParameter(65, "Class", "hover-visible");
                    item.AddComponentParameter(66, "Tooltip", "Delete");
                    item.AddComponentParameter(67, "Size", Size.Small);
                    // Deletion itself is not done here; the parent receives the collection Id and
                    // the row's request and must remove it.
                    item.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create(this, async () => await DeleteRequested.InvokeAsync(new CollectionDetailPanelEventArgs(Collection.Id, req))));
                    item.AddComponentParameter(69, "Icon", SolveliaIcons.Delete);
                    item.CloseComponent();

                    item.OpenComponent<SolveliaIconButton>(70);
                    item.AddComponentParameter(71, "Style", "display:none;");
                    item.AddComponentParameter(72, "Class", "hover-visible");
                    item.AddComponentParameter(73, "Tooltip", "Edit");
                    item.AddComponentParameter(74, "Size", Size.Small);
                    item.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create(this, async () => await EditRequested.InvokeAsync(new CollectionDetailPanelEventArgs(Collection.Id, req))));
                    item.AddComponentParameter(76, "Icon", SolveliaIcons.Edit);
                    item.CloseComponent();

                    item.OpenComponent<SolveliaIconButton>(77);
                    item.AddComponentParameter(78, "Style", "display:none;");
                    item.AddComponentParameter(79, "Class", "hover-visible");
                    item.AddComponentParameter(80, "Tooltip", "Copy uri");
                    item.AddComponentParameter(81, "Size", Size.Small);
                    item.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create(this, async () => await HandleCopy(req)));
                    item.AddComponentParameter(83, "Icon", SolveliaIcons.Copy);
                    item.CloseComponent();

                    item.OpenComponent<SolveliaIconButton>(84);
                    item.AddComponentParameter(85, "Style", "display:none;");
                    item.AddComponentParameter(86, "Class", "hover-visible");
                    item.AddComponentParameter(87, "Tooltip", "Load request");
                    item.AddComponentParameter(88, "Size", Size.Small);
                    item.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create(this, () => LoadRequest(req)));
                    item.AddComponentParameter(90, "Icon", SolveliaIcons.Load);
                    item.CloseComponent();

                    item.OpenComponent<SolveliaIconButton>(91);
                    item.AddComponentParameter(92, "Style", "display:none;");
                    item.AddComponentParameter(93, "Class", "hover-visible");
                    item.AddComponentParameter(94, "Tooltip", "Create mock endpoint");
                    item.AddComponentParameter(95, "Size", Size.Small);
                    item.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create(this, () => CreateMockFromRequest(req)));
                    item.AddComponentParameter(97, "Icon", SolveliaIcons.MockServer);
                    item.CloseComponent();
                }));
                list.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

	/// <summary>
	/// Returns without change when the app state has no active item, or when Collection or req is
	/// null. Otherwise it puts req.Copy() into the active item's Request before calling SetActive,
	/// so SetActive receives the item with the new request already in place.
	/// </summary>
	protected void LoadRequest(HttpRequest req)
    {
        var active = AppState?.Active;

        if (active == null)
        {
            return;
        }

        if (Collection == null || req == null)
        {
            return;
        }

        active.Request = req.Copy();

        // AppState cannot be null here: active was read through AppState?.Active and passed the
        // null check above.
        AppState.SetActive(active);

        StateHasChanged();
    }

    private string _searchString = "";

    /// <summary>
    /// Blank or whitespace-only filter text returns every request. Otherwise a request is kept when
    /// its RequestUri contains the text or its method name equals the text, both ignoring case.
    /// Example: "get" keeps every GET request and also a URI containing "widgets", while "po"
    /// matches URIs containing "po" but not POST, since the method must match exactly.
    /// </summary>
    private List<HttpRequest> FilterRequests(IEnumerable<HttpRequest> requests)
    {
        if (string.IsNullOrWhiteSpace(_searchString))
        {
            return requests.ToList();
        }

        return requests.Where(x => x.RequestUri.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
                                   x.Method.Method.Equals(_searchString, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// Skips a null request or a blank RequestUri. It copies RequestUri, not the DisplayUri shown
    /// in the row, and only shows the two-second success snackbar after the clipboard call
    /// completes.
    /// </summary>
    protected async Task HandleCopy(HttpRequest req)
    {
        if (string.IsNullOrWhiteSpace(req?.RequestUri))
        {
            return;
        }

        await JsApiService.CopyToClipboardAsync(req.RequestUri);
        Snackbar.Add("Copied to clipboard!", MudBlazor.Severity.Success, opts => opts.VisibleStateDuration = 2000);
    }

    /// <summary>
    /// Chooses a target configuration in order: the active one, else the first stored one, else a
    /// newly created one named "Mock Server". The endpoint is added to that configuration, then the
    /// app navigates to its page.
    /// </summary>
    private void CreateMockFromRequest(HttpRequest req)
    {
        var config = MockServerState.ActiveConfiguration ?? MockServerState.Configurations.FirstOrDefault();
        if (config is null)
            config = MockServerState.CreateConfiguration("Mock Server");

        // Fallback route used when RequestUri cannot be parsed as an absolute URI.
        var routePattern = "/api/endpoint";
        try
        {
            // A relative value such as "/users", a malformed string or a null RequestUri makes the
            // Uri constructor throw; the empty catch keeps the fallback. An absolute URI whose
            // path is /api/users and whose query is ?id=1 yields "/api/users", since AbsolutePath
            // drops the query.
            var uri = new Uri(req.RequestUri);
            routePattern = uri.AbsolutePath;
        }
        catch
        {
        }

        // The new endpoint carries the source request's Id and method, and defaults to a 200
        // response with a JSON content type and an empty object body.
        var endpoint = new MockServer.Models.MockEndpoint
        {
            Name = $"From collection: {req.DisplayUri ?? req.RequestUri}",
            Method = req.Method.Method,
            RoutePattern = routePattern,
            SourceRequestId = req.Id,
            Response = new MockServer.Models.MockResponse
            {
                StatusCode = 200,
                Body = "{\n  \n}",
                Headers = new Dictionary<string, string> { ["Content-Type"] = "application/json" }
            }
        };

        MockServerState.AddEndpoint(config.Id, endpoint);

        Snackbar.Add("Mock endpoint created", Severity.Success);
        // forceLoad: false keeps the navigation client-side, so the app is not reloaded when the
        // mock server page opens.
        NavigationManager.NavigateTo($"/mock-server/{config.Id}", forceLoad: false);
    }

    /// <summary>
    /// Pairs the owning collection's Id with the row's request, so an EditRequested or
    /// DeleteRequested handler knows both which collection and which request the action targets.
    /// </summary>
    public class CollectionDetailPanelEventArgs
    {
        public CollectionDetailPanelEventArgs(Guid collectionId, HttpRequest request)
        {
            CollectionId = collectionId;
            Request = request;
        }

        public Guid CollectionId { get; set; }

        public HttpRequest Request { get; set; }
    }
}
