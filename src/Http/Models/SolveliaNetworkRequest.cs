namespace Solvelia.Components.Http.Models;

/// <summary>One open request tab: the request, and the last response with the text shown for it.</summary>
public class SolveliaNetworkRequest
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = "";

    public HttpRequest Request { get; set; } = new();

    public RequestResult? Response { get; set; }

    public string DisplayText { get; set; } = "";

    /// <summary>A duplicate with its own Id and a copy of the request.</summary>
    public SolveliaNetworkRequest Copy() => new()
    {
        Name = Name,
        Request = Request?.Copy() ?? new(),
    };
}
