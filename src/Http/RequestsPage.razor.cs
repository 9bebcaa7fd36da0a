using Microsoft.AspNetCore.Components;

namespace Solvelia.Components.Http;

public partial class RequestsPage
{
    [Inject] private SolveliaAppState AppState { get; set; } = null!;

    [Inject] private RequestSender Sender { get; set; } = null!;

    private CancellationTokenSource? _sending;
    private RequestPanel _requestPanel = null!;

    protected override void OnInitialized()
    {
        AppState.OnAppStateChanged += Refresh;
        AppState.OnNetworkRequestsChanged += ActivateFirst;
        ActivateFirst();
    }

    /// <summary>With no active tab, the first one (HttpRequestTabs opens "Untitled" when there is none) becomes active.</summary>
    private void ActivateFirst()
    {
        if (AppState.Active == null && AppState.NetworkRequests.Count > 0)
            AppState.SetActive(AppState.NetworkRequests[0].Id);
    }

    private async Task SendOrCancel()
    {
        if (_sending != null)
        {
            _sending.Cancel();
            return;
        }
        var tab = AppState.Active;
        if (tab == null)
            return;
        await _requestPanel.GetPayload();
        using var sending = _sending = new CancellationTokenSource();
        StateHasChanged();
        try
        {
            await Sender.SendAsync(tab, sending.Token);
        }
        finally
        {
            _sending = null;
        }
    }

    private void Refresh(SolveliaAppState state) => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        AppState.OnAppStateChanged -= Refresh;
        AppState.OnNetworkRequestsChanged -= ActivateFirst;
        _sending?.Cancel();
    }
}
