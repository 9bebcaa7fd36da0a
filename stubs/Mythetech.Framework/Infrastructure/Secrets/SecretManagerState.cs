// Stand-in, part of the replacement of the maker's framework (Mythetech.Framework): OS
// keychains and password managers become one manager that reads key/name/value entries from
// secrets.json in the app-data folder.
using System.Text.Json;

namespace Mythetech.Framework.Infrastructure.Secrets;

public record Secret(string Key, string? Name);

public record SecretOperationResult(bool Success, string? ErrorMessage = null);

public interface ISecretManager
{
    string Name { get; }

    /// <summary>Whether the manager can list its secrets (otherwise keys are typed by hand).</summary>
    bool CanList { get; }

    Task<IReadOnlyList<Secret>> ListSecretsAsync();

    /// <summary>The secret's value, or null when the manager holds no such key.</summary>
    Task<string?> GetSecretValueAsync(string key);
}

/// <summary>Secrets from a JSON array of {"key", "name", "value"} objects.</summary>
public class JsonFileSecretManager(AppDataFolder folder) : ISecretManager
{
    private record Entry(string Key, string? Name, string? Value);

    public string Name => "Local secrets file";

    public bool CanList => true;

    public async Task<IReadOnlyList<Secret>> ListSecretsAsync() =>
        (await ReadAsync()).Select(e => new Secret(e.Key, e.Name)).ToList();

    public async Task<string?> GetSecretValueAsync(string key) =>
        (await ReadAsync()).FirstOrDefault(e => e.Key == key)?.Value;

    public override string ToString() => Name;

    private async Task<List<Entry>> ReadAsync()
    {
        var path = folder.File("secrets.json");
        if (!File.Exists(path))
            return [];
        var entries = JsonSerializer.Deserialize<List<Entry>>(await File.ReadAllTextAsync(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        return entries?.Where(e => !string.IsNullOrEmpty(e.Key)).ToList() ?? [];
    }
}

/// <summary>The secret managers, the one in use, and its listed secrets.</summary>
public class SecretManagerState(IEnumerable<ISecretManager> managers)
{
    private readonly List<ISecretManager> _managers = managers.ToList();

    public IEnumerable<ISecretManager> AvailableManagers => _managers;

    public bool IsAvailable => _managers.Count > 0;

    public ISecretManager? CurrentManager { get; private set; } = managers.FirstOrDefault();

    public bool HasActiveManager => CurrentManager != null;

    public IEnumerable<Secret> Secrets { get; private set; } = [];

    public bool CanSearch() => CurrentManager?.CanList == true;

    public void SetActiveManager(ISecretManager manager)
    {
        CurrentManager = manager;
        Secrets = [];
    }

    public async Task<SecretOperationResult> RefreshSecretsAsync()
    {
        if (CurrentManager == null)
            return new SecretOperationResult(false, "No secret manager is selected");
        try
        {
            Secrets = await CurrentManager.ListSecretsAsync();
            return new SecretOperationResult(true);
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return new SecretOperationResult(false, e.Message);
        }
    }

    /// <summary>The value of a key in the current manager; null when there is none.</summary>
    public Task<string?> GetSecretValueAsync(string key) =>
        CurrentManager?.GetSecretValueAsync(key) ?? Task.FromResult<string?>(null);
}
