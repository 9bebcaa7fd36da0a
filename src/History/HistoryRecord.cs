using Solvelia.Components.Http.Models;
using System.Net;
using System.Net.Http;

namespace Solvelia.Components.History;

public class HistoryRecord
{
    /// <summary>
    /// Set at construction, so each new record gets a fresh id and a UTC timestamp unless
    /// overwritten.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Link to the HttpRequest of this request
    /// </summary>
    public Guid? RequestId { get; set; }
    public string RequestUri { get; set; } = "";
    public HttpMethod HttpMethod { get; set; } = HttpMethod.Get;
    /// <summary>
    /// Stays 0 until assigned, and 0 is not a defined HTTP status.
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    public string DisplayText { get; set; } = "";

    /// <summary>
    /// Direct storage of the http request.
    /// 
    /// This is only used if the request is not yet saved into the Requests storage
    /// </summary>
    public HttpRequest? Request { get; set; }

    /// <summary>
    /// Stores the actual response
    /// </summary>
    public RequestResult? Response { get; set; }
}
