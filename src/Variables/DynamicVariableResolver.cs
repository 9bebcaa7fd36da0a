namespace Solvelia.Components.Variables;

public record DynamicVariableInfo(string Name, string Description, string ExampleOutput);

/// <summary>The built-in variables written as {{$name}}: each use gets a fresh value.</summary>
public static class DynamicVariableResolver
{
    private static readonly Dictionary<string, (string Description, string Example, Func<string> Generate)> Variables = new()
    {
        ["$guid"] = ("A new random GUID", "3f2504e0-4f89-41d3-9a0c-0305e82c3301", () => Guid.NewGuid().ToString()),
        ["$timestamp"] = ("Current Unix time in seconds", "1767225600", () => DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()),
        ["$isoTimestamp"] = ("Current UTC time in ISO 8601", "2026-01-01T00:00:00.000Z", () => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")),
        ["$randomInt"] = ("A random whole number from 0 to 1000", "417", () => Random.Shared.Next(0, 1001).ToString()),
    };

    /// <summary>The supported names, each with its leading '$' (case-sensitive).</summary>
    public static IReadOnlySet<string> SupportedVariables { get; } = Variables.Keys.ToHashSet();

    public static IEnumerable<DynamicVariableInfo> GetVariableInfos() =>
        Variables.Select(v => new DynamicVariableInfo(v.Key, v.Value.Description, v.Value.Example));

    /// <summary>A fresh value for a supported name; null for any other.</summary>
    public static string? Resolve(string name) =>
        Variables.TryGetValue(name, out var variable) ? variable.Generate() : null;
}

/// <summary>A variable value "$secret:&lt;key&gt;" stands for the secret manager's value of that key.</summary>
public static class SecretReferenceResolver
{
    public const string Prefix = "$secret:";

    public static string CreateSecretReference(string secretKey) => Prefix + secretKey;

    public static bool TryGetSecretKey(string? value, out string key)
    {
        var isReference = value?.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) == true;
        key = isReference ? value![Prefix.Length..] : "";
        return isReference;
    }
}
