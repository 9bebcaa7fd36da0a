using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.Commands;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.Components.Infrastructure;
using Solvelia.Components.MockServer.Models;
using Solvelia.Components.Services;

namespace Solvelia.Components.MockServer;

/// <summary>
/// The mock server configurations (kept in mock-servers.json in the app-data folder; reads hand
/// out the state's own objects, so every page shows the current configuration and edits it in
/// place) and the one server that runs at a time, on 127.0.0.1 at the configuration's port.
/// The server reads the endpoints on every request, so edits take effect at once.
/// </summary>
public class MockServerState(AppDataFolder folder, IVariableSubstitutionService substitution, SolveliaAppState appState, IMessageBus bus)
{
    private readonly object _lock = new();
    private List<MockServerConfiguration>? _configurations;
    private WebApplication? _server;

    public event Action? StateChanged;

    public IReadOnlyList<MockServerConfiguration> Configurations
    {
        get
        {
            lock (_lock)
                return Stored.ToList();
        }
    }

    public Guid? ActiveConfigurationId { get; private set; }

    public MockServerConfiguration? ActiveConfiguration => ActiveConfigurationId is { } id ? GetConfiguration(id) : null;

    public bool IsRunning { get; private set; }

    public MockServerStatus Status { get; private set; }

    public int ActualPort { get; private set; }

    public string? BaseUrl { get; private set; }

    private string Path => folder.File("mock-servers.json");

    private List<MockServerConfiguration> Stored => _configurations ??= JsonFile.Read<List<MockServerConfiguration>>(Path) ?? [];

    public MockServerConfiguration? GetConfiguration(Guid id)
    {
        lock (_lock)
            return Stored.FirstOrDefault(c => c.Id == id);
    }

    public MockServerConfiguration CreateConfiguration(string name)
    {
        var configuration = new MockServerConfiguration { Name = name };
        SaveConfiguration(configuration);
        return configuration;
    }

    /// <summary>Adds the configuration or replaces the saved one with its Id.</summary>
    public void SaveConfiguration(MockServerConfiguration configuration)
    {
        lock (_lock)
        {
            var index = Stored.FindIndex(c => c.Id == configuration.Id);
            if (index < 0)
                Stored.Add(configuration);
            else
                Stored[index] = configuration;
            JsonFile.Write(Path, Stored);
        }
        StateChanged?.Invoke();
    }

    public void DeleteConfiguration(Guid id)
    {
        lock (_lock)
        {
            Stored.RemoveAll(c => c.Id == id);
            JsonFile.Write(Path, Stored);
        }
        StateChanged?.Invoke();
    }

    public void AddEndpoint(Guid configId, MockEndpoint endpoint)
    {
        var configuration = GetConfiguration(configId) ?? throw new KeyNotFoundException($"No mock server configuration {configId}");
        configuration.Endpoints.Add(endpoint);
        SaveConfiguration(configuration);
    }

    /// <summary>Starts the configuration's server (stopping another first); a failure sets Status Error and is notified.</summary>
    public async Task StartServerAsync(Guid configId)
    {
        await StopServerAsync();
        var configuration = GetConfiguration(configId);
        if (configuration == null)
            return;
        ActiveConfigurationId = configId;
        SetStatus(MockServerStatus.Starting);
        try
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, configuration.Port));
            var server = builder.Build();
            server.Run(context => AnswerAsync(configId, context));
            await server.StartAsync();
            _server = server;
            ActualPort = configuration.Port;
            BaseUrl = $"http://127.0.0.1:{ActualPort}";
            IsRunning = true;
            SetStatus(MockServerStatus.Running);
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or System.Net.Sockets.SocketException)
        {
            IsRunning = false;
            SetStatus(MockServerStatus.Error);
            await bus.PublishAsync(new AddNotification($"Mock server could not start on port {configuration.Port}: {e.Message}", Severity.Error));
        }
    }

    public async Task StopServerAsync()
    {
        if (_server == null)
            return;
        SetStatus(MockServerStatus.Stopping);
        await _server.StopAsync();
        await _server.DisposeAsync();
        _server = null;
        IsRunning = false;
        BaseUrl = null;
        SetStatus(MockServerStatus.Stopped);
    }

    private async Task AnswerAsync(Guid configId, HttpContext context)
    {
        var request = context.Request;
        var endpoint = GetConfiguration(configId)?.Endpoints
            .Where(e => e.IsEnabled && string.Equals(e.Method, request.Method, StringComparison.OrdinalIgnoreCase) && Matches(e.RoutePattern, request.Path.Value ?? "/"))
            .OrderByDescending(e => e.Priority)
            .FirstOrDefault();
        if (endpoint == null)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            await context.Response.WriteAsync($"No mock endpoint matches {request.Method} {request.Path}");
            return;
        }

        var response = endpoint.Response;
        if (response.DelayMs > 0)
            await Task.Delay(response.DelayMs, context.RequestAborted);
        context.Response.StatusCode = response.StatusCode;
        foreach (var (key, value) in response.Headers)
            context.Response.Headers[key] = value;
        var body = await substitution.SubstituteVariablesAsync(response.Body ?? "", appState.ActiveEnvironment, false);
        await context.Response.WriteAsync(body.Value);
    }

    /// <summary>Segment by segment, ignoring case; "{name}" matches any one segment.</summary>
    private static bool Matches(string pattern, string path)
    {
        var expected = (pattern ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        var actual = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return expected.Length == actual.Length && expected.Zip(actual).All(p =>
            (p.First.StartsWith('{') && p.First.EndsWith('}')) || string.Equals(p.First, p.Second, StringComparison.OrdinalIgnoreCase));
    }

    private void SetStatus(MockServerStatus status)
    {
        Status = status;
        StateChanged?.Invoke();
    }
}
