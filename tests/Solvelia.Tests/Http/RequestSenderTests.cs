/*
 * Tests for RequestSender against a live EchoServer, checking what actually goes on the wire and
 * what the sender writes back. Each test wraps an HttpRequest in a tab with Tab, sends it with
 * SendAsync and reads the echoed JSON to see the resolved method, path, headers and body. The
 * sender is expected to update the tab's Response and DisplayText, add a history record and feed
 * session stats. Failures such as cancellation, a refused connection or an empty URI must yield
 * status 0 and a message rather than throw.
 */
using System.Net;
using System.Net.Http;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components;
using Solvelia.Components.History;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.RequestContextPanel.Authentication;
using Solvelia.Components.Variables;
using HttpRequest = Solvelia.Components.Http.Models.HttpRequest;

namespace Solvelia.Tests.Http;

public class RequestSenderTests
{
    /// <summary>
    /// Wraps a request in a named tab, which is the unit SendAsync works on.
    /// </summary>
    private static SolveliaNetworkRequest Tab(HttpRequest request) => new() { Name = "Test", Request = request };

    [Fact]
    public async Task Sends_method_headers_variables_and_auth_and_records_the_result()
    {
        await using var ctx = new SolveliaTestContext();
        await using var server = await EchoServer.StartAsync();
        // SaveHttpContent is turned on so the history record keeps the request content checked at
        // the end.
        ctx.Get<ISettingsProvider>().GetSettings<HistorySettings>()!.SaveHttpContent = true;
        ctx.Get<VariableState>().CreateVariable(Variable.Create("base", server.BaseUrl, false, VariableGroups.SystemGroup));
        ctx.Get<VariableState>().CreateVariable(Variable.Create("name", "dev-name", false, "dev"));
        // The dev environment is selected so that {{name}} resolves to the dev group's value,
        // while {{base}} comes from the system group.
        ctx.Get<SolveliaAppState>().ActiveEnvironment = "dev";
        var auth = ctx.Get<RequestAuthenticationState>();
        auth.AuthType = AuthenticationType.Bearer;
        // The bearer token itself holds a variable, so the auth header must be resolved as well:
        // "{{name}}-token" becomes "dev-name-token".
        auth.AuthParams["token"] = "{{name}}-token";
        var tab = Tab(new HttpRequest
        {
            Method = HttpMethod.Put,
            RequestUri = "{{base}}/items/1?status=201",
            Headers = [new("X-Name", "{{name}}")],
            BodyType = RequestBodyType.Raw,
            RawBody = """{"name":"{{name}}"}""",
        });

        var result = await ctx.Get<RequestSender>().SendAsync(tab, CancellationToken.None);

        Assert.Equal(HttpStatusCode.Created, result.HttpStatusCode);
        var echo = EchoServer.Parse(result.ResponseText);
        Assert.Equal("PUT", echo.GetProperty("method").GetString());
        Assert.Equal("/items/1", echo.GetProperty("path").GetString());
        Assert.Equal("dev-name", echo.GetProperty("headers").GetProperty("X-Name").GetString());
        Assert.Equal("Bearer dev-name-token", echo.GetProperty("headers").GetProperty("Authorization").GetString());
        Assert.Equal("""{"name":"dev-name"}""", echo.GetProperty("body").GetString());
        Assert.Equal("yes", result.Headers["X-Echo"]);
        Assert.Contains(result.ActualRequestHeaders, h => h.Key == "X-Name" && h.Value == "dev-name");
        Assert.Equal(result.ResponseText, tab.DisplayText);
        Assert.Same(result, tab.Response);
        // The request body size is the resolved body length: {"name":"dev-name"} is 1 + 6 + 1 + 10
        // + 1 = 19 characters.
        Assert.True(result.ResponseSize!.Body > 0 && result.RequestSize!.Body == 19);
        Assert.NotNull(result.Timeline!.DnsLookup);
        Assert.NotNull(result.Timeline.TcpConnection);
        Assert.NotNull(result.Timeline.RequestSent);
        // The measured phases added together must not exceed the total duration.
        var phases = result.Timeline.DnsLookup + result.Timeline.TcpConnection + result.Timeline.RequestSent + result.Timeline.WaitingForResponse + result.Timeline.ContentDownload;
        Assert.True(phases <= result.Timeline.TotalDuration);
        Assert.StartsWith("127.0.0.1:", result.NetworkInfo!.RemoteAddress);

        var record = Assert.Single(ctx.Get<IHistoryService>().GetHistory()!);
        Assert.Equal(HttpStatusCode.Created, record.StatusCode);
        // History keeps the unresolved template URI, not the one that was sent.
        Assert.Equal("{{base}}/items/1?status=201", record.Request!.RequestUri);
        Assert.Equal(("127.0.0.1", 1), ctx.Get<Solvelia.Components.SessionStats.SessionStatsState>().GetTopDomain());
    }

    [Fact]
    public async Task Builds_form_multipart_and_binary_bodies()
    {
        await using var ctx = new SolveliaTestContext();
        await using var server = await EchoServer.StartAsync();
        var sender = ctx.Get<RequestSender>();
        var file = Path.Combine(ctx.DataDirectory, "upload.txt");
        File.WriteAllText(file, "file-content");

        var form = await sender.SendAsync(Tab(new HttpRequest
        {
            Method = HttpMethod.Post, RequestUri = server.BaseUrl, BodyType = RequestBodyType.FormData,
            FormData = new() { ["a"] = "1 2", ["b"] = "x&y" },
        }), CancellationToken.None);
        // The form body is URL-encoded: the space becomes + and the & inside a value becomes %26,
        // so the pairs stay separable.
        Assert.Equal("a=1+2&b=x%26y", EchoServer.Parse(form.ResponseText).GetProperty("body").GetString());

        var multipart = EchoServer.Parse((await sender.SendAsync(Tab(new HttpRequest
        {
            Method = HttpMethod.Post, RequestUri = server.BaseUrl, BodyType = RequestBodyType.MultipartFormData,
            FormData = new() { ["field"] = "value", ["upload"] = "@" + file },
        }), CancellationToken.None)).ResponseText);
        Assert.StartsWith("multipart/form-data", multipart.GetProperty("contentType").GetString());
        var body = multipart.GetProperty("body").GetString()!;
        Assert.Contains("name=field", body);
        Assert.Contains("filename=upload.txt", body);
        Assert.Contains("file-content", body);

        var binary = EchoServer.Parse((await sender.SendAsync(Tab(new HttpRequest
        {
            Method = HttpMethod.Post, RequestUri = server.BaseUrl, BodyType = RequestBodyType.Binary, BinaryFilePath = file,
        }), CancellationToken.None)).ResponseText);
        Assert.Equal("file-content", binary.GetProperty("body").GetString());
        // A binary body is sent as the raw file bytes with application/octet-stream.
        Assert.Equal("application/octet-stream", binary.GetProperty("contentType").GetString());
    }

    [Fact]
    public async Task Cancelling_gives_status_0_and_an_unreachable_host_gives_its_error()
    {
        await using var ctx = new SolveliaTestContext();
        await using var server = await EchoServer.StartAsync();
        var sender = ctx.Get<RequestSender>();

        // The token fires after 300 ms while the server waits 5000 ms, so the send is cancelled
        // mid-request.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        var slow = Tab(new HttpRequest { RequestUri = server.BaseUrl + "/?delay=5000" });
        var cancelled = await sender.SendAsync(slow, cancel.Token);
        Assert.Equal((HttpStatusCode)0, cancelled.HttpStatusCode);
        Assert.Equal("Request cancelled", slow.DisplayText);

        // FreePort leaves nothing listening on the port, so the connection is refused.
        var unreachable = Tab(new HttpRequest { RequestUri = $"http://127.0.0.1:{EchoServer.FreePort()}/" });
        var failed = await sender.SendAsync(unreachable, CancellationToken.None);
        Assert.Equal((HttpStatusCode)0, failed.HttpStatusCode);
        Assert.Contains("refused", unreachable.DisplayText, StringComparison.OrdinalIgnoreCase);

        // An empty URI fails before any network call and is reported as invalid.
        var empty = Tab(new HttpRequest { RequestUri = "" });
        Assert.Equal((HttpStatusCode)0, (await sender.SendAsync(empty, CancellationToken.None)).HttpStatusCode);
        Assert.Contains("invalid request URI", empty.DisplayText);
        // All three failed sends are still recorded in history.
        Assert.Equal(3, ctx.Get<IHistoryService>().GetHistory()!.Count());
    }
}
