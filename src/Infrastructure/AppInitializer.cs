using Mythetech.Framework.Desktop.Updates;
using Mythetech.Framework.Infrastructure;

namespace Solvelia.Components.Infrastructure;

/// <summary>
/// Prepares the app-data folder (the stores read their files on first use), then checks the
/// release feed.
/// </summary>
public class AppInitializer(AppDataFolder folder, FeedUpdateService updates) : IAppAsyncInitializer
{
    private Task? _initialized;

    public Task InitializeAsync() => _initialized ??= InitializeOnceAsync();

    private async Task InitializeOnceAsync()
    {
        Directory.CreateDirectory(Path.Combine(folder.Path, "exports"));
        await updates.CheckForUpdatesAsync();
    }
}
