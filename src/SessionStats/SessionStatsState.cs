namespace Solvelia.Components.SessionStats;

/// <summary>Figures about the requests sent since the app started (or since Reset).</summary>
public class SessionStatsState
{
    private readonly Dictionary<string, int> _domains = new(StringComparer.OrdinalIgnoreCase);

    public event Action? OnStatsChanged;

    public int TotalRequests { get; private set; }

    /// <summary>Successful (2xx) responses in a row, up to the latest.</summary>
    public int SuccessStreak { get; private set; }

    public double? FastestResponseMs { get; private set; }

    public string? FastestResponseUrl { get; private set; }

    public void RecordRequest(string url, int statusCode, double durationMs)
    {
        TotalRequests++;
        SuccessStreak = statusCode is >= 200 and < 300 ? SuccessStreak + 1 : 0;
        if (statusCode > 0 && (FastestResponseMs == null || durationMs < FastestResponseMs))
        {
            FastestResponseMs = durationMs;
            FastestResponseUrl = url;
        }
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            _domains[uri.Host] = _domains.GetValueOrDefault(uri.Host) + 1;
        OnStatsChanged?.Invoke();
    }

    /// <summary>The most requested host and its count; a null host before any request.</summary>
    public (string? Domain, int Count) GetTopDomain()
    {
        if (_domains.Count == 0)
            return (null, 0);
        var top = _domains.MaxBy(d => d.Value);
        return (top.Key, top.Value);
    }

    public void Reset()
    {
        TotalRequests = 0;
        SuccessStreak = 0;
        FastestResponseMs = null;
        FastestResponseUrl = null;
        _domains.Clear();
        OnStatsChanged?.Invoke();
    }
}
