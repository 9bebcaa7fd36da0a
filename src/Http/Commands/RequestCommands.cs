using System.Net;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Http.Commands;

/// <summary>Asks to save the request to a file; BodyType is none, raw, form-data, multipart-form-data or binary.</summary>
public record SaveRequest(string Method, string RequestUri, string? DisplayUri, Dictionary<string, string> QueryParameters,
    List<KeyValuePair<string, string>> Headers, Dictionary<string, string> FormData, string? ContentType, string? RawBody,
    string BodyType, int? Timeout, int RetryAttempts, Guid Id);

/// <summary>Asks to save the response to a file.</summary>
public record SaveResponse(HttpStatusCode HttpStatusCode, int StatusCode, TimeSpan Duration, HttpPayloadSize? RequestSize,
    HttpPayloadSize? ResponseSize, Dictionary<string, string> Headers, List<KeyValuePair<string, string>> ActualRequestHeaders,
    string? ResponseText, DateTimeOffset SavedAt);

/// <summary>Asks to open a request saved by SaveRequest in a new tab.</summary>
public record ImportRequest;
