/*
 * Keeps an editable list of query parameters in step with a bound request URI string, in both
 * directions. When the parent passes a new RequestUri, OnParametersSet parses its query into the
 * rows. When the user adds, edits, toggles or deletes a row, SyncToUri rebuilds the URI from the
 * rows, keeps the base and fragment, and reports it through RequestUriChanged. _previousUri and
 * _isSyncing let the URI this component itself emits come back without being parsed over the rows.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Theme;
using System.Linq;

namespace Solvelia.Components.Http.QueryParams;

public partial class QueryParamsEditor
{
    /// <summary>
    /// Last URI either received or emitted; a parameter set with the same value is treated as no
    /// change.
    /// </summary>
    private string? _previousUri;
    /// <summary>
    /// True only while RequestUriChanged is being awaited, so parameter sets arriving during that
    /// callback are ignored.
    /// </summary>
    private bool _isSyncing;
    
    [Parameter] public string? RequestUri { get; set; }
    [Parameter] public EventCallback<string?> RequestUriChanged { get; set; }
    
    [Inject] public IJsApiService JsApiService { get; set; } = null!;
    [Inject] public ISnackbar Snackbar { get; set; } = null!;

    protected override void OnParametersSet()
    {
        if (!_isSyncing && RequestUri != _previousUri)
        {
            _previousUri = RequestUri;
            ParseQueryParamsFromUri();
        }
    }

    private void ParseQueryParamsFromUri()
    {
        // Clearing first means a blank URI, or one with no query, leaves no rows, and disabled
        // rows are dropped whenever the URI changes from outside.
        _queryParams.Clear();
        if (string.IsNullOrWhiteSpace(RequestUri))
            return;

        try
        {
            // A '?' inside the fragment starts no query, so "#x?y" is not treated as having one.
            var queryStart = RequestUri.IndexOf('?');
            var fragmentStart = RequestUri.IndexOf('#');
            if (queryStart < 0 || (fragmentStart >= 0 && fragmentStart < queryStart))
                return;

            var queryString = fragmentStart >= 0 
                ? RequestUri.Substring(queryStart + 1, fragmentStart - queryStart - 1)
                : RequestUri.Substring(queryStart + 1);

            if (string.IsNullOrEmpty(queryString))
                return;

            var pairs = queryString.Split('&', StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                // The limit of 2 keeps later '=' in the value, so "k=a=b" gives key "k" and value
                // "a=b"; a bare "k" gets an empty value.
                var parts = pair.Split('=', 2);
                _queryParams.Add(new QueryParameterModel
                {
                    Key = Uri.UnescapeDataString(parts[0]),
                    Value = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "",
                    Enabled = true
                });
            }
        }
        catch
        {
            // Ignore parse errors
        }
    }

    private async Task SyncToUri()
    {
        // With a blank URI only a bare "?query" is emitted, and nothing at all when no row
        // qualifies.
        if (string.IsNullOrWhiteSpace(RequestUri))
        {
            // No existing URI, create just the query string
            var enabledParams = _queryParams.Where(p => p.Enabled && !string.IsNullOrWhiteSpace(p.Key));
            if (enabledParams.Any())
            {
                var queryString = string.Join("&", enabledParams.Select(p => 
                    Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
                _isSyncing = true;
                _previousUri = "?" + queryString;
                await RequestUriChanged.InvokeAsync(_previousUri);
                _isSyncing = false;
            }
            return;
        }

        try
        {
            var uri = RequestUri;
            var questionIndex = uri.IndexOf('?');
            var hashIndex = uri.IndexOf('#');

            string basePart;
            string fragmentPart = "";

            // Extract fragment first (doesn't move in standard URLs)
            if (hashIndex >= 0)
            {
                fragmentPart = uri.Substring(hashIndex);
                
                // Base is everything before question mark (or before hash if no valid query)
                if (questionIndex >= 0 && questionIndex < hashIndex)
                {
                    basePart = uri.Substring(0, questionIndex);
                }
                else
                {
                    basePart = uri.Substring(0, hashIndex);
                }
            }
            else if (questionIndex >= 0)
            {
                basePart = uri.Substring(0, questionIndex);
            }
            else
            {
                basePart = uri;
            }

            // A row counts only when enabled and its key is not blank; keys and values are
            // percent-encoded, so "a b" becomes "a%20b".
            var enabledParams = _queryParams.Where(p => p.Enabled && !string.IsNullOrWhiteSpace(p.Key));
            string result;
            
            if (enabledParams.Any())
            {
                var queryString = string.Join("&", enabledParams.Select(p => 
                    Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
                result = basePart + "?" + queryString + fragmentPart;
            }
            else
            {
                // With no qualifying row the query is removed but base and fragment stay.
                result = basePart + fragmentPart;
            }

            _isSyncing = true;
            // Recording the emitted URI before invoking the callback means the value fed back by
            // the parent matches it, so the rows, including disabled ones, are not re-parsed.
            _previousUri = result;
            await RequestUriChanged.InvokeAsync(result);
            _isSyncing = false;
        }
        catch
        {
            // Ignore sync errors
        }
    }

    private async Task AddParameter()
    {
        _queryParams.Add(new QueryParameterModel { Key = "", Value = "" });
        // A new row has a blank key, which SyncToUri would skip, so no sync is needed yet.
        StateHasChanged();
    }

    private async Task UpdateParameter(QueryParameterModel model)
    {
        await SyncToUri();
        StateHasChanged();
    }

    private async Task DeleteParameter(QueryParameterModel model)
    {
        _queryParams.Remove(model);
        await SyncToUri();
        StateHasChanged();
    }

    private async Task ToggleEnabled(QueryParameterModel model, bool enabled)
    {
        model.Enabled = enabled;
        await SyncToUri();
        StateHasChanged();
    }

    private List<QueryParameterModel> _queryParams = [];
    
    private async Task CopyToClipboard(string value)
    {
        // An empty value copies nothing and shows no snackbar.
        if (string.IsNullOrEmpty(value))
            return;
            
        await JsApiService.CopyToClipboardAsync(value);
        Snackbar.Add($"Copied `{value}` to clipboard", Severity.Info);
    }
}
