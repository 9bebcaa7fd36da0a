/*
 * Dialog code-behind that builds HAR text from the supplied history records once at
 * initialization, then lets the user copy that text to the clipboard or close the dialog.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Services;

namespace Solvelia.Components.History;

public partial class HarExportDialog : ComponentBase
{
    /// <summary>
    /// MudBlazor dialog instance (cascaded).
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// History records to export.
    /// </summary>
    [Parameter] public List<HistoryRecord> Records { get; set; } = null!;

    /// <summary>
    /// HAR exporter service.
    /// </summary>
    [Inject] private IHarExporter HarExporter { get; set; } = null!;

    /// <summary>
    /// JavaScript interop service.
    /// </summary>
    [Inject] private IJsApiService JsApiService { get; set; } = null!;

    /// <summary>
    /// Stays empty when no records are supplied, so copying then sends an empty string.
    /// </summary>
    private string _harContent = "";
    private List<HistoryRecord> _records = null!;
    private bool _copied;

    protected override void OnInitialized()
    {
        // A null Records parameter becomes an empty list, so the count check needs no null guard.
        _records = Records ?? new List<HistoryRecord>();
        if (_records.Count > 0)
        {
            _harContent = HarExporter.GenerateHar(_records);
        }
    }

    private async Task CopyToClipboard()
    {
        await JsApiService.CopyToClipboardAsync(_harContent);
        // Set only after the clipboard call completes; StateHasChanged re-renders so the markup
        // can show it.
        _copied = true;
        StateHasChanged();
    }

    private void Close() => MudDialog.Close(DialogResult.Cancel());
}
