using System.Net.Http;
using Microsoft.AspNetCore.Components;

namespace Solvelia.Components.History;

public partial class HistoryPanel
{
    [Inject] private IHistoryService HistoryService { get; set; } = null!;

    [Inject] private SolveliaAppState AppState { get; set; } = null!;

    private List<HistoryRecord> _records = [];

    [Parameter]
    public bool IsDarkMode { get; set; }

    protected override void OnInitialized()
    {
        HistoryService.HistoryChanged += Refresh;
        _records = HistoryService.GetHistory()?.ToList() ?? [];
    }

    private void Refresh() => InvokeAsync(() =>
    {
        _records = HistoryService.GetHistory()?.ToList() ?? [];
        StateHasChanged();
    });

    /// <summary>Puts the record's request (or its method and address) into the active tab.</summary>
    private void Load(HistoryRecord record)
    {
        var active = AppState.Active;
        if (active == null)
            return;
        active.Request = record.Request?.Copy() ?? new Solvelia.Components.Http.Models.HttpRequest
        {
            Method = new HttpMethod(record.HttpMethod.Method),
            RequestUri = record.RequestUri,
        };
        AppState.SetActive(active);
    }

    public void Dispose() => HistoryService.HistoryChanged -= Refresh;
}
