namespace Solvelia.Components.MockServer.Models;

/// <summary>A set of endpoints that one local mock server answers on Port.</summary>
public class MockServerConfiguration
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = "";

    public int Port { get; set; } = 5050;

    public List<MockEndpoint> Endpoints { get; set; } = [];

    public int EndpointCount => Endpoints.Count;
}

/// <summary>
/// Answers requests whose method and route match; a "{name}" segment of RoutePattern matches any
/// one path segment. Of several matches the highest Priority answers.
/// </summary>
public class MockEndpoint
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = "";

    public string Method { get; set; } = "GET";

    public string RoutePattern { get; set; } = "/";

    public MockResponse Response { get; set; } = new();

    public bool IsEnabled { get; set; } = true;

    public int Priority { get; set; }

    public Guid? SourceRequestId { get; set; }
}

public class MockResponse
{
    public int StatusCode { get; set; } = 200;

    /// <summary>The body; {{name}} is replaced by the active environment's variable.</summary>
    public string Body { get; set; } = "";

    public Dictionary<string, string> Headers { get; set; } = new();

    public int DelayMs { get; set; }
}

public enum MockServerStatus
{
    Stopped,
    Starting,
    Running,
    Stopping,
    Error
}
