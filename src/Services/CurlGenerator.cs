/*
 * Turns a request into a cURL command: the method and address come first, then each header, then
 * the body option that fits the body type, with one option on each line.
 */
using System.Text;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Services;

public interface ICurlGenerator
{
    string GenerateCurl(HttpRequest request);
}

/// <summary>A cURL command for the request, one option a line, which CurlImporter reads back.</summary>
public class CurlGenerator : ICurlGenerator
{
    public string GenerateCurl(HttpRequest request)
    {
        var lines = new List<string> { $"curl -X {request.Method?.Method ?? "GET"} {Quote(request.RequestUri)}" };
        foreach (var (key, value) in request.Headers ?? [])
            lines.Add($"-H {Quote($"{key}: {value}")}");
        // Avoids a second Content-Type header when one is already set, in any case; for example, a
        // header content-type together with a ContentType value still gives only one -H line.
        if (!string.IsNullOrEmpty(request.ContentType) && !(request.Headers ?? []).Any(h => h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
            lines.Add($"-H {Quote("Content-Type: " + request.ContentType)}");

        // Raw and Binary write nothing when their body or path is empty, and None adds no body
        // option; FormData gives one --data-urlencode line per pair and multipart gives one -F
        // line per pair.
        switch (request.BodyType)
        {
            case RequestBodyType.Raw when !string.IsNullOrEmpty(request.RawBody):
                lines.Add($"--data-raw {Quote(request.RawBody)}");
                break;
            case RequestBodyType.FormData:
                lines.AddRange(request.FormData.Select(p => $"--data-urlencode {Quote($"{p.Key}={p.Value}")}"));
                break;
            case RequestBodyType.MultipartFormData:
                lines.AddRange(request.FormData.Select(p => $"-F {Quote($"{p.Key}={p.Value}")}"));
                break;
            case RequestBodyType.Binary when !string.IsNullOrEmpty(request.BinaryFilePath):
                lines.Add($"--data-binary {Quote("@" + request.BinaryFilePath)}");
                break;
        }
        // Every option after the first starts a new line: a backslash ends the previous line and
        // the new line is indented by two spaces, as a shell line continuation.
        return string.Join(" \\\n  ", lines);
    }

    /// <summary>Single-quoted for a POSIX shell; an embedded ' becomes '\''.</summary>
    private static string Quote(string text) => "'" + (text ?? "").Replace("'", "'\\''") + "'";
}
