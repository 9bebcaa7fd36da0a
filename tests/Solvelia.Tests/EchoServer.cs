/*
 * A disposable HTTP server for tests that talk to a real endpoint. StartAsync reserves a port,
 * builds a slim ASP.NET Core app with logging removed, installs one catch-all handler and starts
 * listening before returning. The handler first checks the path against the optional documents,
 * then applies delay and status from the query, reads the body and writes the JSON echo.
 * DisposeAsync stops the app. FreePort and Parse are static helpers used by tests directly.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Solvelia.Tests;

/// <summary>
/// A server on 127.0.0.1 (a free port of its own) that answers every request with a JSON echo of
/// its method, path, query, headers and body; "?status=N" sets the status, "?delay=ms" waits first.
/// A path given in <c>documents</c> answers with that text instead.
/// </summary>
public sealed class EchoServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    public string BaseUrl { get; }

    private EchoServer(WebApplication app, string baseUrl)
    {
        _app = app;
        BaseUrl = baseUrl;
    }

    public static async Task<EchoServer> StartAsync(Dictionary<string, string>? documents = null)
    {
        var port = FreePort();
        var builder = WebApplication.CreateSlimBuilder();
        // Logging providers are cleared so that server logs do not mix into the test output.
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        app.Run(async context =>
        {
            // Document paths are matched before the delay and status handling, so query parameters
            // have no effect on them. A null path is treated as an empty string.
            if (documents?.TryGetValue(context.Request.Path.Value ?? "", out var document) == true)
            {
                await context.Response.WriteAsync(document);
                return;
            }
            var query = context.Request.Query;
            if (int.TryParse(query["delay"], out var delay))
                await Task.Delay(delay, context.RequestAborted);
            using var reader = new StreamReader(context.Request.Body);
            var body = await reader.ReadToEndAsync();
            // Any integer in status is used as the response code, for example ?status=201 gives
            // 201. A missing or non-numeric value gives 200.
            context.Response.StatusCode = int.TryParse(query["status"], out var status) ? status : 200;
            // The X-Echo header lets callers check that response headers were read back.
            context.Response.Headers["X-Echo"] = "yes";
            await context.Response.WriteAsJsonAsync(new
            {
                method = context.Request.Method,
                path = context.Request.Path.Value,
                headers = context.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString()),
                contentType = context.Request.ContentType,
                body,
            });
        });
        await app.StartAsync();
        return new EchoServer(app, $"http://127.0.0.1:{port}");
    }

    /// <summary>
    /// Binding to port 0 makes the OS pick a free port. The listener is disposed on return, so the
    /// port is left with nothing listening; tests use this to get a refused connection.
    /// </summary>
    public static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public static JsonElement Parse(string json) => JsonDocument.Parse(json).RootElement;

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
