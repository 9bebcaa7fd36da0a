/*
 * Parses a cURL command into a request. Tokenize splits the text as a shell would, the loop reads
 * each option through Split and Next, and the steps after the loop choose between query and body
 * and set the method and Content-Type. An unclosed quote, a missing option value or a first word
 * other than curl gives null, not a partial request.
 */
using System.Net.Http;
using System.Text;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Services;

public interface ICurlImporter
{
    /// <summary>The request a cURL command sends, or null when the text is no cURL command.</summary>
    HttpRequest? ParseCurl(string curlCommand);
}

/// <summary>
/// Reads -X, -H, -d/--data*, -F, -u, -A, -b, -e, -I, -G and --url (or the address as an
/// argument), with shell quoting and line continuations; other options are skipped.
/// </summary>
public class CurlImporter : ICurlImporter
{
    /// <summary>
    /// These options take a value, which is consumed and dropped so it is not read as the address.
    /// </summary>
    private static readonly HashSet<string> SkippedWithValue = ["-o", "--output", "-m", "--max-time", "--connect-timeout", "-x", "--proxy", "-w", "--write-out", "--retry", "-c", "--cookie-jar"];

    public HttpRequest? ParseCurl(string curlCommand)
    {
        var tokens = Tokenize(curlCommand ?? "");
        // The first token must be exactly curl, so Curl or /usr/bin/curl is rejected.
        if (tokens == null || tokens.Count == 0 || tokens[0] != "curl")
            return null;

        var request = new HttpRequest { Method = null, BodyType = RequestBodyType.None };
        // This stays null unless -X or -I sets it, so the method can be worked out from the body
        // at the end.
        string? method = null;
        var data = new List<string>();
        var get = false;
        for (var i = 1; i < tokens.Count; i++)
        {
            var (option, value) = Split(tokens[i]);
            // Uses a value attached to the option when there is one, otherwise takes the next
            // token; past the last token it throws, and the catch turns that into null.
            string Next() => value ?? (++i < tokens.Count ? tokens[i] : throw new FormatException($"{option} needs a value"));
            try
            {
                switch (option)
                {
                    case "-X" or "--request": method = Next().ToUpperInvariant(); break;
                    case "-H" or "--header": AddHeader(request, Next()); break;
                    // Repeated -d values are joined with & at the end; for example, -d a=1 -d b=2
                    // gives a=1&b=2.
                    case "-d" or "--data" or "--data-raw" or "--data-ascii": data.Add(Next()); request.BodyType = RequestBodyType.Raw; break;
                    case "--data-binary":
                        var binary = Next();
                        if (binary.StartsWith('@'))
                        {
                            request.BodyType = RequestBodyType.Binary;
                            request.BinaryFilePath = binary[1..];
                        }
                        else
                        {
                            data.Add(binary);
                            request.BodyType = RequestBodyType.Raw;
                        }
                        break;
                    case "--data-urlencode":
                        // The value is split at the first = only, so it may itself contain =; a
                        // value with no = gives the key with an empty value, and a repeated key
                        // keeps its last value.
                        var pair = Next().Split('=', 2);
                        request.FormData[pair[0]] = pair.Length > 1 ? pair[1] : "";
                        request.BodyType = RequestBodyType.FormData;
                        break;
                    case "-F" or "--form":
                        var part = Next().Split('=', 2);
                        request.FormData[part[0]] = part.Length > 1 ? part[1] : "";
                        request.BodyType = RequestBodyType.MultipartFormData;
                        break;
                    // -u user:pass becomes a Basic Authorization header holding the Base64 of the
                    // UTF-8 text; for example, a:b gives Basic YTpi.
                    case "-u" or "--user": request.Headers.Add(new("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Next())))); break;
                    case "-A" or "--user-agent": request.Headers.Add(new("User-Agent", Next())); break;
                    case "-b" or "--cookie": request.Headers.Add(new("Cookie", Next())); break;
                    case "-e" or "--referer": request.Headers.Add(new("Referer", Next())); break;
                    case "-I" or "--head": method = "HEAD"; break;
                    case "-G" or "--get": get = true; break;
                    case "--url": request.RequestUri = Next(); break;
                    default:
                        // An unknown option is skipped without taking a value; a bare token
                        // becomes the address only while no address is set, so later bare tokens
                        // are ignored.
                        if (SkippedWithValue.Contains(option))
                            Next();
                        else if (!option.StartsWith('-') && string.IsNullOrEmpty(request.RequestUri))
                            request.RequestUri = tokens[i];
                        break;
                }
            }
            catch (FormatException)
            {
                return null;
            }
        }

        if (get && data.Count > 0)
        {
            request.RequestUri += (request.RequestUri.Contains('?') ? "&" : "?") + string.Join("&", data);
            request.BodyType = RequestBodyType.None;
        }
        else
        {
            request.RawBody = string.Join("&", data);
        }
        var hasBody = request.BodyType != RequestBodyType.None;
        // An explicit method always wins; otherwise any body gives POST and no body gives GET, so
        // -G with data ends as GET.
        request.Method = new HttpMethod(method ?? (hasBody ? "POST" : "GET"));
        request.ContentType = request.Headers.FirstOrDefault(h => h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).Value;
        return request;
    }

    private static void AddHeader(HttpRequest request, string header)
    {
        var parts = header.Split(':', 2);
        request.Headers.Add(new(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : ""));
    }

    /// <summary>"-XPOST" and "--data=x" give the option and its attached value.</summary>
    private static (string Option, string? Value) Split(string token)
    {
        if (token.StartsWith("--") && token.Contains('='))
        {
            var parts = token.Split('=', 2);
            return (parts[0], parts[1]);
        }
        // Only these short options can have their value attached: -XPOST gives -X and POST, while
        // -I stays whole.
        if (token.Length > 2 && token[0] == '-' && token[1] != '-' && "XHdFuAbe".Contains(token[1]))
            return (token[..2], token[2..]);
        return (token, null);
    }

    /// <summary>Splits like a POSIX shell: quotes, backslash escapes, "\" line continuations; null on an open quote.</summary>
    private static List<string>? Tokenize(string text)
    {
        // Backslash (POSIX shell) and caret (Windows cmd) line continuations become spaces before
        // the text is split.
        text = text.Replace("\\\r\n", " ").Replace("\\\n", " ").Replace("^\r\n", " ").Replace("^\n", " ");
        var tokens = new List<string>();
        var current = new StringBuilder();
        var inToken = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            // Whitespace outside quotes ends a token; inToken makes a quoted empty string such as
            // '' still count as a token.
            if (char.IsWhiteSpace(c))
            {
                if (inToken)
                    tokens.Add(current.ToString());
                current.Clear();
                inToken = false;
                continue;
            }
            inToken = true;
            // Single quotes copy everything up to the next ' exactly, with no escapes; if there is
            // no closing quote the whole parse fails.
            if (c == '\'')
            {
                var end = text.IndexOf('\'', i + 1);
                if (end < 0)
                    return null;
                current.Append(text, i + 1, end - i - 1);
                i = end;
            }
            else if (c == '"')
            {
                for (i++; i < text.Length && text[i] != '"'; i++)
                {
                    // Inside double quotes a backslash escapes only a double quote, a backslash, a
                    // dollar sign or a backtick; before any other character the backslash is kept.
                    if (text[i] == '\\' && i + 1 < text.Length && "\"\\$`".Contains(text[i + 1]))
                        i++;
                    current.Append(text[i]);
                }
                if (i >= text.Length)
                    return null;
            }
            else if (c == '\\' && i + 1 < text.Length)
            {
                // Outside quotes a backslash keeps the next character as it is; a lone backslash
                // at the very end is kept as itself.
                current.Append(text[++i]);
            }
            else
            {
                current.Append(c);
            }
        }
        if (inToken)
            tokens.Add(current.ToString());
        return tokens;
    }
}
