using Mythetech.Framework.Desktop.Updates;
using Mythetech.Framework.Infrastructure;
using Solvelia.Components.MockServer;

namespace Solvelia.Components.Infrastructure;

/// <summary>
/// Prepares the app-data folder and loads the mock servers before the app first reads them (the
/// variables load when created; collections and history are read from disk on each use), then
/// checks the release feed.
/// </summary>
public class AppInitializer(AppDataFolder folder, MockServerState mockServers, FeedUpdateService updates) : IAppAsyncInitializer
{
    private Task? _initialized;

    public Task InitializeAsync() => _initialized ??= InitializeOnceAsync();

    private async Task InitializeOnceAsync()
    {
        Directory.CreateDirectory(Path.Combine(folder.Path, "exports"));
        _ = mockServers.Configurations;
        await updates.CheckForUpdatesAsync();
    }
}
