using System.Net.Http;

namespace Solvelia.Components.Http.Models;

/// <summary>One request as the editor holds it; authentication lives in RequestAuthenticationState.</summary>
public class HttpRequest
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public HttpMethod? Method { get; set; } = HttpMethod.Get;

    public string RequestUri { get; set; } = "";

    public string? DisplayUri { get; set; }

    public Dictionary<string, string> QueryParameters { get; set; } = new();

    public List<KeyValuePair<string, string>> Headers { get; set; } = [];

    public Dictionary<string, string> FormData { get; set; } = new();

    public string? ContentType { get; set; }

    public string RawBody { get; set; } = "";

    public RequestBodyType BodyType { get; set; } = RequestBodyType.Raw;

    /// <summary>Path of the file sent as the body when BodyType is Binary.</summary>
    public string? BinaryFilePath { get; set; }

    /// <summary>Timeout in seconds; null uses the client's default.</summary>
    public int? Timeout { get; set; }

    public int RetryAttempts { get; set; }

    /// <summary>A deep copy with the same Id: edits to the copy do not reach this request.</summary>
    public HttpRequest Copy() => new()
    {
        Id = Id,
        Method = Method == null ? null : new HttpMethod(Method.Method),
        RequestUri = RequestUri,
        DisplayUri = DisplayUri,
        QueryParameters = new(QueryParameters ?? new()),
        Headers = [.. Headers ?? []],
        FormData = new(FormData ?? new()),
        ContentType = ContentType,
        RawBody = RawBody,
        BodyType = BodyType,
        BinaryFilePath = BinaryFilePath,
        Timeout = Timeout,
        RetryAttempts = RetryAttempts,
    };
}
