/*
 * Shows a request's headers in two stacked grids: an editable top grid for the headers to be sent,
 * and a read-only bottom grid for the response's headers. LoadOrMergeHeaders rebuilds the
 * user-owned list requestHeaders from NetworkRequest.Request.Headers. UpdateAllHeaders then fills
 * allHeaders, the top grid's items, with those rows followed by system rows from
 * Response.ActualRequestHeaders whose keys no user row claims. Every edit, toggle, add or delete
 * changes requestHeaders, writes the enabled rows back to the request through
 * SyncToNetworkRequest, and then rebuilds allHeaders. The request arrives through the
 * NetworkRequest parameter or through AppState change events, and each arrival runs the load step
 * and then the rebuild step.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using FluentOrientation = Microsoft.FluentUI.AspNetCore.Components.Orientation;

namespace Solvelia.Components.RequestContextPanel;

/// <summary>
/// Implements IDisposable so that Dispose can detach the AppState handler attached in
/// OnInitialized.
/// </summary>
public class HeadersPanel : ComponentBase, IDisposable
{
    [Parameter] public SolveliaNetworkRequest? NetworkRequest { get; set; }
    [Inject] public IJsApiService JsApiService { get; set; } = null!;
    [Inject] public ISnackbar Snackbar { get; set; } = null!;
    [Inject] public SolveliaAppState AppState { get; set; } = null!;

    /// <summary>
    /// Rows the user controls, in display order. The same objects also sit in allHeaders, so grid
    /// edits land here directly. Only enabled rows with non-blank keys are written back to the
    /// request.
    /// </summary>
    private List<HeaderModel> requestHeaders = [];
    /// <summary>
    /// What the request grid shows: requestHeaders first, then system rows. It is cleared and
    /// refilled in place, never replaced, so the grid's Items parameter keeps pointing at the same
    /// list object.
    /// </summary>
    private List<HeaderModel> allHeaders = [];
    /// <summary>
    /// The request that requestHeaders was last merged from. LoadOrMergeHeaders compares it by
    /// reference to decide whether to keep rows the request no longer lists, such as disabled ones.
    /// </summary>
    private SolveliaNetworkRequest? _mergedRequest;

    /// <summary>
    /// Builds the layout by hand: a vertical splitter whose top 40% holds the editable request grid
    /// and whose bottom 60% holds the response grid. Sequence numbers are fixed literals so
    /// Blazor's diff can match frames between renders, and each fragment method numbers its own
    /// frames from 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Class", "w-100 h-100 d-flex");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SolveliaSplitter>(3);
            content.AddComponentParameter(4, "Orientation", FluentOrientation.Vertical);
            content.AddComponentParameter(5, "Panel1Size", "40%");
            content.AddComponentParameter(6, "Panel2Size", "60%");
            content.AddComponentParameter(7, "Class", "w-100");
            content.AddComponentParameter(8, "Panel1", (RenderFragment)BuildRequestHeadersPanel);
            content.AddComponentParameter(9, "Panel2", (RenderFragment)BuildResponseHeadersPanel);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildRequestHeadersPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "p-1 overflow-auto d-flex h-100 w-100");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SolveliaStack>(4);
            content.AddComponentParameter(5, "Row", true);
            content.AddComponentParameter(6, "Spacing", 3);
            content.AddComponentParameter(7, "Class", "w-100");
            content.AddComponentParameter(8, "AlignItems", AlignItems.Center);
            content.AddComponentParameter(9, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<SolveliaText>(10);
                toolbar.AddComponentParameter(11, "Typo", Typo.body1);
                toolbar.AddComponentParameter(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, "Request Headers")));
                toolbar.CloseComponent();

                toolbar.OpenComponent<SolveliaSpacer>(14);
                toolbar.CloseComponent();

                toolbar.OpenComponent<SolveliaIconButton>(15);
                // Adds a placeholder row named Key with the value Value, which the user then
                // renames in the grid.
                toolbar.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, () => AddRequestHeader("Key", "Value")));
                toolbar.AddComponentParameter(17, "Icon", SolveliaIcons.Add);
                toolbar.AddComponentParameter(18, "Tooltip", "Add Header");
                toolbar.AddComponentParameter(19, "Class", "scale-75");
                toolbar.AddComponentParameter(20, "Size", Size.Medium);
                toolbar.AddComponentParameter(21, "Variant", Variant.Text);
                toolbar.AddComponentParameter(22, "Color", Color.Primary);
                toolbar.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<MudDataGrid<HeaderModel>>(23);
            // Passes the shared allHeaders list, so system rows appear beside user rows; the
            // templates below keep the system rows read-only.
            content.AddComponentParameter(24, "Items", allHeaders);
            content.AddComponentParameter(25, "Class", "w-100");
            content.AddComponentParameter(26, "Bordered", false);
            content.AddComponentParameter(27, "Elevation", 0);
            content.AddComponentParameter(28, "RowClass", "text-truncate hover-error-zone");
            content.AddComponentParameter(29, "Style", "overflow:hidden;");
            // Form editing opens only on a manual trigger. A committed form goes to UpdateHeader,
            // the same path the text fields take on blur.
            content.AddComponentParameter(30, "EditMode", (DataGridEditMode?)DataGridEditMode.Form);
            content.AddComponentParameter(31, "EditTrigger", (DataGridEditTrigger?)DataGridEditTrigger.Manual);
            content.AddComponentParameter(32, "CommittedItemChanges", EventCallback.Factory.Create<HeaderModel>(this, UpdateHeader));
            content.AddComponentParameter(33, "ReadOnly", false);
            content.AddComponentParameter(34, "Dense", true);
            content.AddComponentParameter(35, "Hover", true);
            content.AddComponentParameter(36, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<PropertyColumn<HeaderModel, string>>(37);
                columns.AddComponentParameter(38, "Property", (Expression<Func<HeaderModel, string>>)(x => x.Key));
                columns.AddComponentParameter(39, "Title", "Header");
                // In normal view the cell is a text field that writes Key straight into the row
                // object as the user types. System rows get a read-only field instead.
                columns.AddComponentParameter(40, "CellTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddEditableField(cell, context.Item, context.Item.Key, value => context.Item.Key = value)));
                // The edit template only displays the value, and it is both locked and disabled
                // for system rows.
                columns.AddComponentParameter(41, "EditTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddLockedField(cell, context.Item.Key, context.Item.IsSystemHeader)));
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<HeaderModel, string>>(42);
                columns.AddComponentParameter(43, "Property", (Expression<Func<HeaderModel, string>>)(x => x.Value));
                columns.AddComponentParameter(44, "Title", "Value");
                columns.AddComponentParameter(45, "CellTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddEditableField(cell, context.Item, context.Item.Value, value => context.Item.Value = value)));
                columns.AddComponentParameter(46, "EditTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddLockedField(cell, context.Item.Value, context.Item.IsSystemHeader)));
                columns.CloseComponent();

                // Both templates render the same switch, so Enabled can be toggled without opening
                // the form.
                columns.OpenComponent<TemplateColumn<HeaderModel>>(47);
                columns.AddComponentParameter(48, "Title", "Enabled");
                columns.AddComponentParameter(49, "CellTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddEnabledSwitch(cell, context.Item)));
                columns.AddComponentParameter(50, "EditTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddEnabledSwitch(cell, context.Item)));
                columns.CloseComponent();

                columns.OpenComponent<TemplateColumn<HeaderModel>>(51);
                columns.AddComponentParameter(52, "Title", "");
                // System rows pass null as the deletable item, so their menu offers copy actions
                // only.
                columns.AddComponentParameter(53, "CellTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddHeaderMenu(cell, context.Item.Key, context.Item.Value, context.Item.IsSystemHeader ? null : context.Item)));
                columns.AddComponentParameter(54, "EditTemplate", (RenderFragment<CellContext<HeaderModel>>)(context => cell =>
                    AddHeaderMenu(cell, context.Item.Key, context.Item.Value, context.Item.IsSystemHeader ? null : context.Item)));
                columns.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildResponseHeadersPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "p-1 overflow-auto flex-grow-1 d-flex w-100 h-100");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SolveliaText>(4);
            content.AddComponentParameter(5, "Typo", Typo.body1);
            content.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Response Headers")));
            content.CloseComponent();

            // The response grid renders only when the response has headers; otherwise just the
            // title shows. Edits in the top grid never reach this grid.
            var responseHeaders = NetworkRequest?.Response?.Headers;
            if (responseHeaders is not null)
            {
                content.OpenComponent<MudDataGrid<DictionaryViewModel>>(8);
                content.AddComponentParameter(9, "Items", responseHeaders.ToViewModel());
                content.AddComponentParameter(10, "Class", "w-100 h-100 d-flex");
                content.AddComponentParameter(11, "Bordered", false);
                content.AddComponentParameter(12, "Elevation", 0);
                content.AddComponentParameter(13, "RowClass", "text-truncate hover-error-zone");
                content.AddComponentParameter(14, "Style", "overflow:hidden;");
                content.AddComponentParameter(15, "ReadOnly", true);
                content.AddComponentParameter(16, "Dense", true);
                content.AddComponentParameter(17, "Hover", true);
                // Rows are identified by their Id.
                content.AddComponentParameter(18, "RowKeySelector", (Func<DictionaryViewModel, object>)(x => x.Id));
                content.AddComponentParameter(19, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<PropertyColumn<DictionaryViewModel, string>>(20);
                    columns.AddComponentParameter(21, "Property", (Expression<Func<DictionaryViewModel, string>>)(x => x.Key));
                    columns.AddComponentParameter(22, "Title", "Header");
                    columns.AddComponentParameter(23, "CellTemplate", (RenderFragment<CellContext<DictionaryViewModel>>)(context => cell =>
                        AddReadOnlyField(cell, context.Item.Key)));
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<DictionaryViewModel, string>>(24);
                    columns.AddComponentParameter(25, "Property", (Expression<Func<DictionaryViewModel, string>>)(x => x.Value));
                    columns.AddComponentParameter(26, "Title", "Value");
                    columns.AddComponentParameter(27, "CellTemplate", (RenderFragment<CellContext<DictionaryViewModel>>)(context => cell =>
                        AddReadOnlyField(cell, context.Item.Value)));
                    columns.CloseComponent();

                    columns.OpenComponent<TemplateColumn<DictionaryViewModel>>(28);
                    columns.AddComponentParameter(29, "Title", "");
                    // Response rows pass null, so they are never deletable.
                    columns.AddComponentParameter(30, "CellTemplate", (RenderFragment<CellContext<DictionaryViewModel>>)(context => cell =>
                        AddHeaderMenu(cell, context.Item.Key, context.Item.Value, null)));
                    columns.CloseComponent();
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writing takes two steps. ValueChanged runs setValue and stores each keystroke in the row
    /// object. The request's header list, however, is rebuilt only when the field loses focus and
    /// UpdateHeader syncs, so until then the typed text lives only in the row.
    /// </summary>
    private void AddEditableField(RenderTreeBuilder builder, HeaderModel item, string value, Action<string> setValue)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, () => UpdateHeader(item)));
        builder.AddComponentParameter(2, "ReadOnly", item.IsSystemHeader);
        builder.AddComponentParameter(3, "Class", "w-100");
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Binds Value only and has no ValueChanged callback. When locked is true it sets both ReadOnly
    /// and Disabled.
    /// </summary>
    private static void AddLockedField(RenderTreeBuilder builder, string value, bool locked)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ReadOnly", locked);
        builder.AddComponentParameter(3, "Disabled", locked);
        builder.AddComponentParameter(4, "Class", "w-100");
        builder.CloseComponent();
    }

    private static void AddReadOnlyField(RenderTreeBuilder builder, string value)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ReadOnly", true);
        builder.AddComponentParameter(3, "Class", "w-100");
        builder.CloseComponent();
    }

    /// <summary>
    /// The switch is disabled for system rows, and ToggleHeaderEnabled also ignores them, so the
    /// rule holds even if the switch fires.
    /// </summary>
    private void AddEnabledSwitch(RenderTreeBuilder builder, HeaderModel item)
    {
        builder.OpenComponent<SolveliaSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Value", item.Enabled);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ToggleHeaderEnabled(item, value)));
        builder.AddComponentParameter(3, "Disabled", item.IsSystemHeader);
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "Color", Color.Primary);
        builder.CloseComponent();
    }

    /// <summary>
    /// key and value are captured when the row renders, so the copy actions copy the text shown at
    /// that render. The divider and delete item appear only when deletable is non-null.
    /// </summary>
    private void AddHeaderMenu(RenderTreeBuilder builder, string key, string value, HeaderModel? deletable)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "ListClass", "pa-1");
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "ActivatorContent", (RenderFragment)(activator =>
        {
            activator.OpenComponent<SolveliaIconButton>(4);
            activator.AddComponentParameter(5, "Icon", SolveliaIcons.MoreVert);
            activator.AddComponentParameter(6, "Variant", Variant.Text);
            activator.AddComponentParameter(7, "Color", Color.Inherit);
            activator.CloseComponent();
        }));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(items =>
        {
            AddMenuItem(items, SolveliaIcons.Copy, "Copy Key", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboardAsync(key)));
            AddMenuItem(items, SolveliaIcons.Copy, "Copy Value", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboardAsync(value)));
            if (deletable is not null)
            {
                items.OpenComponent<MudDivider>(9);
                items.CloseComponent();
                AddMenuItem(items, SolveliaIcons.Delete, "Delete Header", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteHeader(deletable)));
            }
        }));
        builder.CloseComponent();
    }

    private static void AddMenuItem(RenderTreeBuilder builder, string icon, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudMenuItem>(0);
        builder.AddComponentParameter(1, "Class", "rounded-lg");
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddComponentParameter(3, "OnClick", onClick);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(label => label.AddContent(5, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The snackbar appears only after the clipboard call returns; if that call throws, no notice
    /// is shown.
    /// </summary>
    private async Task CopyToClipboardAsync(string text)
    {
        await JsApiService.CopyToClipboardAsync(text);
        NotifyCopied(text);
    }

    /// <summary>
    /// Dispose removes the subscription. On first render OnParametersSet runs after this and
    /// repeats the load; that second merge changes nothing, because every row then matches the same
    /// request and keeps its existing object.
    /// </summary>
    protected override void OnInitialized()
    {
        AppState.OnAppStateChanged += HandleAppStateChanged;
        LoadOrMergeHeaders();
        UpdateAllHeaders();
    }

    /// <summary>
    /// Runs on every parameter update, including the first. Re-merging the same request object
    /// keeps its rows and their Enabled flags.
    /// </summary>
    protected override void OnParametersSet()
    {
        LoadOrMergeHeaders();
        UpdateAllHeaders();
    }

    /// <summary>
    /// Detaches the handler so AppState no longer holds a reference to this component once it is
    /// removed.
    /// </summary>
    public void Dispose()
    {
        AppState.OnAppStateChanged -= HandleAppStateChanged;
    }

    /// <summary>
    /// async void is needed to match the event signature. Exceptions thrown here are not observed
    /// by any caller. InvokeAsync moves the reload and re-render onto the renderer's context,
    /// because the event may be raised elsewhere. A state with no Active request is ignored, and the panel
    /// keeps its current request.
    /// </summary>
    private async void HandleAppStateChanged(SolveliaAppState state)
    {
        if (state?.Active is not null)
        {
            await InvokeAsync(() =>
            {
                // Replaces the parameter value directly. A later parameter set from the parent
                // overwrites it, and OnParametersSet then merges again.
                NetworkRequest = state.Active;
                LoadOrMergeHeaders();
                UpdateAllHeaders();
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// Rebuilds requestHeaders from the request's own header list while keeping the user's existing
    /// HeaderModel objects, so Id and Enabled survive a reload. Keys match case-insensitively.
    /// Example: the user has [X-A (enabled), Accept (disabled)] and the request now holds [x-a: 2].
    /// The result is [X-A = 2, same object and still enabled], then [Accept, still disabled].
    /// Accept survives because it was never synced back into the request; such rows are kept only
    /// while the request is the same one. Returns without touching
    /// requestHeaders when there is no request header list.
    /// </summary>
    private void LoadOrMergeHeaders()
    {
        if (NetworkRequest?.Request?.Headers is null)
            return;

        // Converts the request's key/value list into fresh row objects; only those whose key has
        // no existing row end up in the result.
        var headers = NetworkRequest.Request.Headers.ToViewModel();

        // Build lookup of existing headers by key
        var preservedHeaders = requestHeaders
            .Where(h => !string.IsNullOrWhiteSpace(h.Key))
            .GroupBy(h => h.Key.ToLowerInvariant(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        var merged = new List<HeaderModel>();
        // Walks the request's headers in order, so the result follows the request's order and
        // unmatched custom rows go at the end.
        foreach (var header in headers)
        {
            var key = header.Key?.ToLowerInvariant();
            // Matching runs even when the request is a different one, so a row's Id and Enabled
            // flag carry over to a new request that has the same key.
            if (key is not null && preservedHeaders.TryGetValue(key, out var existing))
            {
                // Preserve user's Enabled state and merge with new value
                existing.Value = header.Value;
                merged.Add(existing);
                // Removing the match means that if the request holds two x-a entries, the first
                // pairs with the existing row and the second becomes a new row.
                preservedHeaders.Remove(key);
            }
            else
            {
                merged.Add(header);
            }
        }

        // Add any custom headers that weren't in the original request, while it is the same request
        if (ReferenceEquals(NetworkRequest, _mergedRequest))
        {
            // Leftovers are rows the user kept but the request no longer lists, such as disabled
            // headers. They are dropped when a different request arrives.
            foreach (var custom in preservedHeaders.Values)
            {
                merged.Add(custom);
            }
        }

        requestHeaders = merged;
        // Recorded after the merge so the next call can tell a reload of this request from a
        // switch to another one.
        _mergedRequest = NetworkRequest;
    }

    private void UpdateAllHeaders()
    {
        allHeaders.Clear();

        // Track which headers are user-controlled (lowercase keys for comparison)
        var userHeaderKeys = requestHeaders
            .Where(h => !string.IsNullOrWhiteSpace(h.Key))
            .Select(h => h.Key.ToLowerInvariant())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Add user-controlled headers first (they take precedence)
        foreach (var header in requestHeaders)
        {
            allHeaders.Add(header);
        }

        // Add system headers that aren't overridden by user headers
        if (NetworkRequest?.Response?.ActualRequestHeaders is not null)
        {
            // Only keys not claimed by a user row survive. The filtered pairs go through a
            // dictionary and ToViewModel before being copied into new HeaderModel rows.
            var systemHeaders = NetworkRequest.Response.ActualRequestHeaders
                .Where(h => !userHeaderKeys.Contains(h.Key.ToLowerInvariant()))
                .ToDictionary(h => h.Key, h => h.Value)
                .ToViewModel();

            foreach (var header in systemHeaders)
            {
                // System rows are new objects on each rebuild, flagged IsSystemHeader and always
                // Enabled. They are absent from requestHeaders, so the Id lookups in UpdateHeader
                // and ToggleHeaderEnabled never find them.
                header.IsSystemHeader = true;
                allHeaders.Add(new HeaderModel
                {
                    Id = header.Id,
                    IsSystemHeader = header.IsSystemHeader,
                    Key = header.Key,
                    Value = header.Value,
                    Enabled = true
                });
            }
        }
    }

    /// <summary>
    /// Adds the row, then syncs and rebuilds in the same order as every edit path.
    /// SyncToNetworkRequest applies the usual enabled and blank-key rules to the placeholder.
    /// </summary>
    private void AddRequestHeader(string key, string value)
    {
        requestHeaders.Add(new HeaderModel
        {
            Key = key,
            Value = value
        });
        SyncToNetworkRequest();
        UpdateAllHeaders();
        StateHasChanged();
    }

    /// <summary>
    /// Shows the copied text, wrapped in backticks, in an info snackbar.
    /// </summary>
    protected void NotifyCopied(string value)
    {
        Snackbar.Add($"Copied `{value}` to clipboard", Severity.Info);
    }

    /// <summary>
    /// Looks the row up by Id, not by reference, and copies Key, Value and Enabled onto the stored
    /// row, so an instance with the same Id but a different identity still updates it. A system row
    /// returns without re-rendering; an unknown Id only re-renders.
    /// </summary>
    protected void UpdateHeader(HeaderModel m)
    {
        if (m.IsSystemHeader)
            return;

        var found = requestHeaders.Find(x => x.Id.Equals(m.Id));
        if (found is not null)
        {
            found.Key = m.Key;
            found.Value = m.Value;
            found.Enabled = m.Enabled;
            SyncToNetworkRequest();
            UpdateAllHeaders();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Uses the same Id lookup as UpdateHeader but changes only Enabled. Disabling a row drops it
    /// from the request's list on the next sync while the grid keeps showing it.
    /// </summary>
    protected void ToggleHeaderEnabled(HeaderModel m, bool enabled)
    {
        if (m.IsSystemHeader)
            return;

        var found = requestHeaders.Find(x => x.Id.Equals(m.Id));
        if (found is not null)
        {
            found.Enabled = enabled;
            SyncToNetworkRequest();
            UpdateAllHeaders();
        }
        StateHasChanged();
    }

    /// <summary>
    /// List.Remove uses HeaderModel's equality. The menu passes the row object from allHeaders,
    /// which for user rows is the same instance stored in requestHeaders.
    /// </summary>
    protected void DeleteHeader(HeaderModel m)
    {
        if (m.IsSystemHeader)
            return;

        requestHeaders.Remove(m);
        SyncToNetworkRequest();
        UpdateAllHeaders();
        StateHasChanged();
    }

    /// <summary>
    /// Replaces the request's whole header list with a new one holding only enabled rows whose key
    /// is not blank, sending a null value as an empty string. Example: rows [A=1 enabled, B=2
    /// disabled, blank key enabled] become [A=1]. With no request object nothing is written, though
    /// the grid still changes.
    /// </summary>
    private void SyncToNetworkRequest()
    {
        if (NetworkRequest?.Request is not null)
        {
            // Only sync enabled headers to the request
            NetworkRequest.Request.Headers = requestHeaders
                .Where(x => !string.IsNullOrWhiteSpace(x.Key) && x.Enabled)
                .Select(x => new KeyValuePair<string, string>(x.Key, x.Value ?? ""))
                .ToList();
        }
    }
}
