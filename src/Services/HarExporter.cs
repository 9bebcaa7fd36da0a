/*
 * Builds one indented HAR JSON string from a list of history records by serializing anonymous
 * objects, so property names in the code are the names written to the JSON. GenerateHar wraps the
 * entries in the log header. Entry maps one record, taking the stored request and response first
 * and the record's own fields when those are null. PostData, Query, Pairs, Header and Ms each
 * shape one part of an entry. Nothing is shared between calls except the static serializer
 * options, so the exporter holds no state.
 */
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Solvelia.Components.History;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Services;

public interface IHarExporter
{
    string GenerateHar(List<HistoryRecord> records);
}

/// <summary>
/// HAR 1.2 JSON, one entry a record. A record without its stored request falls back to its
/// method and address; phases that were not measured read -1.
/// </summary>
public class HarExporter : IHarExporter
{
    /// <summary>
    /// One options instance is reused for every call, and WriteIndented makes the output
    /// multi-line.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public string GenerateHar(List<HistoryRecord> records) => JsonSerializer.Serialize(new
    {
        log = new
        {
            version = "1.2",
            creator = new { name = "Solvelia", version = typeof(HarExporter).Assembly.GetName().Version?.ToString(3) ?? "1.0.0" },
            entries = records.Select(Entry).ToList(),
        },
    }, Options);

    private static object Entry(HistoryRecord record)
    {
        var request = record.Request;
        var response = record.Response;
        // The URL also feeds queryString, so a record without a stored request still gets its
        // query parsed.
        var url = request?.RequestUri ?? record.RequestUri;
        var timeline = response?.Timeline;
        // The headers actually sent, recorded on the response, win when there is at least one.
        // Otherwise the request's configured headers are used, then an empty list. PostData reads
        // its Content-Type from this same set.
        var requestHeaders = response?.ActualRequestHeaders is { Count: > 0 } sent ? sent : request?.Headers ?? [];
        var responseHeaders = response?.Headers ?? new Dictionary<string, string>();
        return new
        {
            startedDateTime = record.Timestamp.ToString("o"),
            time = Ms(response?.Duration),
            request = new
            {
                method = request?.Method?.Method ?? record.HttpMethod?.Method ?? "GET",
                url,
                httpVersion = "HTTP/1.1",
                cookies = Array.Empty<object>(),
                headers = Pairs(requestHeaders),
                queryString = Query(url),
                postData = PostData(request, requestHeaders),
                headersSize = response?.RequestSize?.Headers ?? -1,
                bodySize = response?.RequestSize?.Body ?? -1,
            },
            response = new
            {
                status = (int)record.StatusCode,
                statusText = ReasonPhrases.GetReasonPhrase((int)record.StatusCode),
                httpVersion = "HTTP/1.1",
                cookies = (response?.Cookies ?? []).Select(c => new { name = c.Name, value = c.Value, path = c.Path, domain = c.Domain, httpOnly = c.HttpOnly, secure = c.Secure }),
                headers = Pairs(responseHeaders),
                content = new
                {
                    size = response?.ResponseSize?.Body ?? 0,
                    mimeType = Header(responseHeaders, "Content-Type") ?? "",
                    text = response?.ResponseText ?? record.DisplayText,
                },
                redirectURL = Header(responseHeaders, "Location") ?? "",
                headersSize = response?.ResponseSize?.Headers ?? -1,
                bodySize = response?.ResponseSize?.Body ?? -1,
            },
            cache = new { },
            timings = new
            {
                blocked = -1,
                dns = Ms(timeline?.DnsLookup, -1),
                connect = Ms(timeline?.TcpConnection, -1),
                ssl = Ms(timeline?.TlsHandshake, -1),
                send = Ms(timeline?.RequestSent),
                wait = Ms(timeline?.WaitingForResponse ?? response?.Duration),
                receive = Ms(timeline?.ContentDownload),
            },
        };
    }

    /// <summary>
    /// A raw body counts only when it is non-empty. Form data becomes URL-encoded text, so {"a b":
    /// "1&amp;2"} gives "a%20b=1%262". Multipart lists its params with empty text. No request, or
    /// any other body type, gives null.
    /// </summary>
    private static object? PostData(HttpRequest? request, IEnumerable<KeyValuePair<string, string>> headers) => request?.BodyType switch
    {
        RequestBodyType.Raw when !string.IsNullOrEmpty(request.RawBody) =>
            new { mimeType = Header(headers, "Content-Type") ?? request.ContentType ?? "text/plain", text = request.RawBody },
        RequestBodyType.FormData => new
        {
            mimeType = "application/x-www-form-urlencoded",
            @params = request.FormData.Select(p => new { name = p.Key, value = p.Value }),
            text = string.Join("&", request.FormData.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}")),
        },
        RequestBodyType.MultipartFormData => new
        {
            mimeType = "multipart/form-data",
            @params = request.FormData.Select(p => new { name = p.Key, value = p.Value }),
            text = "",
        },
        _ => null,
    };

    /// <summary>
    /// Only an absolute URL is parsed, so a relative or invalid one gives no query entries. A
    /// repeated key gives one entry per value, so "?a=1&amp;a=2" gives two entries, and a null
    /// value becomes "".
    /// </summary>
    private static IEnumerable<object> Query(string url)
    {
        var query = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Query : "";
        return QueryHelpers.ParseQuery(query).SelectMany(q => q.Value.Select(v => (object)new { name = q.Key, value = v ?? "" })).ToList();
    }

    private static IEnumerable<object> Pairs(IEnumerable<KeyValuePair<string, string>> pairs) =>
        pairs.Select(p => (object)new { name = p.Key, value = p.Value }).ToList();

    /// <summary>
    /// The match ignores case and takes the first hit. When nothing matches, the default pair's
    /// null Value is returned.
    /// </summary>
    private static string? Header(IEnumerable<KeyValuePair<string, string>> headers, string name) =>
        headers.FirstOrDefault(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>
    /// Rounds to three decimals, so 1.23456 ms becomes 1.235. A null duration gives the missing
    /// value.
    /// </summary>
    private static double Ms(TimeSpan? duration, double missing = 0) =>
        duration is { } value ? Math.Round(value.TotalMilliseconds, 3) : missing;
}
