// Stand-in, part of the replacement of the maker's framework (Mythetech.Framework): the
// maker's update server becomes a release feed (JSON: version, notes, download address) read from
// the address or file set in configuration Updates:FeedUrl. Nothing is installed.
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Mythetech.Framework.Desktop.Updates.Events;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Mythetech.Framework.Desktop.Updates;

public record UpdateInfo(string TargetVersion, string? Notes, string? DownloadUrl);

public interface IUpdateService
{
    /// <summary>A release newer than the app's, or null.</summary>
    UpdateInfo? AvailableUpdate { get; }
}

public class FeedUpdateService(IConfiguration configuration, IMessageBus bus) : IUpdateService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    public UpdateInfo? AvailableUpdate { get; private set; }

    /// <summary>Reads the feed; a newer version sets AvailableUpdate and publishes UpdateAvailable.</summary>
    public async Task CheckForUpdatesAsync()
    {
        var feed = configuration["Updates:FeedUrl"];
        if (string.IsNullOrWhiteSpace(feed))
            return;
        try
        {
            var json = Uri.TryCreate(feed, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http")
                ? await Http.GetStringAsync(uri)
                : await File.ReadAllTextAsync(feed);
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var version = root.GetProperty("version").GetString();
            var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
            if (!Version.TryParse(version, out var target) || target <= current)
                return;
            AvailableUpdate = new UpdateInfo(version!, Text(root, "notes"), Text(root, "download"));
            await bus.PublishAsync(new UpdateAvailable(AvailableUpdate));
        }
        catch (Exception e) when (e is HttpRequestException or IOException or JsonException or KeyNotFoundException or InvalidOperationException or TaskCanceledException)
        {
            // An unreachable or unreadable feed means no update.
        }
    }

    private static string? Text(JsonElement root, string name) =>
        root.TryGetProperty(name, out var value) ? value.GetString() : null;
}
