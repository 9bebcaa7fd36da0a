using System.Text.RegularExpressions;
using Mythetech.Framework.Infrastructure.Secrets;
using Solvelia.Components.Variables;

namespace Solvelia.Components.Services;

public record VariableSubstitutionResult(string Value, bool HasSecrets, IReadOnlyList<string> Errors)
{
    public bool HasErrors => Errors.Count > 0;
}

public interface IVariableSubstitutionService
{
    /// <summary>Replaces each {{name}} in the text by the variable's value in the environment (Global when none).</summary>
    Task<VariableSubstitutionResult> SubstituteVariablesAsync(string input, string? environment, bool maskSecrets);
}

/// <summary>
/// {{name}} takes the value of the variable with that key (any case) in the environment, else in
/// Global; an unknown name stays as written. {{$name}} and a value equal to a dynamic name get a
/// fresh value; a value "$secret:key" is looked up in the secret manager. Secret values read
/// "********" when masked.
/// </summary>
public partial class VariableSubstitutionService(IVariableService variables, SecretManagerState secrets) : IVariableSubstitutionService
{
    public const string Mask = "********";

    [GeneratedRegex(@"\{\{(\$?[\w.-]+(?::[^\s{}]+)?)\}\}")]
    private static partial Regex Token();

    public async Task<VariableSubstitutionResult> SubstituteVariablesAsync(string input, string? environment, bool maskSecrets)
    {
        if (string.IsNullOrEmpty(input))
            return new VariableSubstitutionResult(input ?? "", false, []);

        var scope = variables.GetVariables()
            .Where(v => v.Group == VariableGroups.SystemGroup || (!string.IsNullOrEmpty(environment) && v.Group == environment))
            .OrderBy(v => v.Group == VariableGroups.SystemGroup)
            .ToList();
        var errors = new List<string>();
        var hasSecrets = false;
        var values = new Dictionary<string, string>();
        foreach (var name in Token().Matches(input).Select(m => m.Groups[1].Value).Distinct())
        {
            var variable = scope.FirstOrDefault(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase));
            if (variable == null)
            {
                if (DynamicVariableResolver.Resolve(name) is { } dynamicValue)
                    values[name] = dynamicValue;
                continue;
            }

            var isSecret = variable.Secret;
            string? value = variable.Value;
            if (SecretReferenceResolver.TryGetSecretKey(variable.Value, out var secretKey))
            {
                isSecret = true;
                value = await LookUpSecretAsync(secretKey);
                if (value == null)
                    errors.Add($"Secret '{secretKey}' of variable '{variable.Key}' could not be resolved");
            }
            else if (DynamicVariableResolver.SupportedVariables.Contains(variable.Value))
            {
                value = DynamicVariableResolver.Resolve(variable.Value);
            }

            if (value == null)
                continue;
            hasSecrets |= isSecret;
            values[name] = isSecret && maskSecrets ? Mask : value;
        }

        var result = Token().Replace(input, m => values.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);
        return new VariableSubstitutionResult(result, hasSecrets, errors);
    }

    private async Task<string?> LookUpSecretAsync(string key)
    {
        try
        {
            return await secrets.GetSecretValueAsync(key);
        }
        catch (Exception e) when (e is IOException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
