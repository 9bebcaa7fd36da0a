using System.Net;

namespace Solvelia.Components.Http.Models;

/// <summary>The outcome of one send. HttpStatusCode 0 means the send was cancelled or failed.</summary>
public class RequestResult
{
    public HttpStatusCode HttpStatusCode { get; set; }

    public int StatusCode => (int)HttpStatusCode;

    public TimeSpan Duration { get; set; }

    public HttpPayloadSize? RequestSize { get; set; }

    public HttpPayloadSize? ResponseSize { get; set; }

    public Dictionary<string, string> Headers { get; set; } = new();

    public List<KeyValuePair<string, string>> ActualRequestHeaders { get; set; } = [];

    public string ResponseText { get; set; } = "";

    public List<Cookie> Cookies { get; set; } = [];

    public NetworkInfo? NetworkInfo { get; set; }

    public RequestTimeline? Timeline { get; set; }
}

public class HttpPayloadSize
{
    public long Body { get; set; }

    public long Headers { get; set; }
}

/// <summary>Phases of one send; a null phase did not happen (for instance a reused connection).</summary>
public class RequestTimeline
{
    public TimeSpan? DnsLookup { get; set; }

    public TimeSpan? TcpConnection { get; set; }

    public TimeSpan? TlsHandshake { get; set; }

    public TimeSpan? RequestSent { get; set; }

    public TimeSpan? WaitingForResponse { get; set; }

    public TimeSpan? ContentDownload { get; set; }

    public TimeSpan TotalDuration { get; set; }
}

public class NetworkInfo
{
    public string? LocalAddress { get; set; }

    public string? RemoteAddress { get; set; }

    public string? TlsProtocol { get; set; }

    public string? CipherName { get; set; }

    public string? CertificateCommonName { get; set; }

    public string? CertificateIssuer { get; set; }

    public DateTimeOffset? CertificateValidUntil { get; set; }
}
