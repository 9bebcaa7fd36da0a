/*
 * Blazor component that shows a request's form data as editable key/value rows and writes each
 * edit back to the request. Rows are rebuilt from the request whenever parameters arrive. Add,
 * update and delete change that row list and then replace the request's FormData from it.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Theme;

namespace Solvelia.Components.RequestContextPanel;

public partial class FormDataPanel : ComponentBase
{
    [Parameter]
    public SolveliaNetworkRequest NetworkRequest { get; set; }

    [Inject]
    public IJsApiService JsApiService { get; set; }

    [Inject]
    public ISnackbar Snackbar { get; set; }

    private List<DictionaryViewModel> formDataEntries = new();

    protected override void OnInitialized()
    {
        if (NetworkRequest?.Request?.FormData != null)
        {
            formDataEntries = NetworkRequest.Request.FormData.ToViewModel();
        }
    }

    protected override void OnParametersSet()
    {
        // Runs after OnInitialized and on every parameter change, so it discards local rows; a
        // null request or form data gives an empty list.
        formDataEntries = NetworkRequest?.Request?.FormData?.ToViewModel() ?? new();
    }

    private void AddFormDataEntry(string key, string value)
    {
        formDataEntries.Add(new DictionaryViewModel { Key = key, Value = value });
        SyncToNetworkRequest();
    }

    protected void NotifyCopied(string value)
    {
        Snackbar.Add($"Copied `{value}` to clipboard", Severity.Info);
    }

    protected void UpdateFormDataEntry(DictionaryViewModel m)
    {
        // Matches by Id, so an edited copy updates the stored row; an unknown Id changes nothing
        // but still re-renders.
        var existing = formDataEntries.Find(x => x.Id.Equals(m.Id));
        if (existing != null)
        {
            existing.Key = m.Key;
            existing.Value = m.Value;
            SyncToNetworkRequest();
        }
        StateHasChanged();
    }

    protected void DeleteFormDataEntry(DictionaryViewModel m)
    {
        formDataEntries.Remove(m);
        SyncToNetworkRequest();
        StateHasChanged();
    }

    private void SyncToNetworkRequest()
    {
        if (NetworkRequest?.Request != null)
        {
            // Replaces FormData wholesale rather than merging; without a Request, edits stay
            // local.
            NetworkRequest.Request.FormData = formDataEntries.ToSafeDictionary();
        }
    }
}
