namespace Solvelia.Components.Variables;

/// <summary>A named value of one group: Global or an environment.</summary>
public class Variable
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Key { get; set; } = "";

    public string Value { get; set; } = "";

    public bool Secret { get; set; }

    /// <summary>The environment the variable belongs to; VariableGroups.SystemGroup for Global.</summary>
    public string Group { get; set; } = VariableGroups.SystemGroup;

    public static Variable Create(string key, string value, bool isSecret, string group) =>
        new() { Key = key, Value = value ?? "", Secret = isSecret, Group = group };

    public Variable Copy() => new() { Id = Id, Key = Key, Value = Value, Secret = Secret, Group = Group };
}

/// <summary>The variables of one group, as the panels show them.</summary>
public class Environment
{
    public string Name { get; set; } = "";

    public List<Variable> Variables { get; set; } = [];
}

public static class VariableGroups
{
    /// <summary>The group of the variables that belong to no environment.</summary>
    public const string SystemGroup = "Global";
}

public interface IVariableService
{
    /// <summary>Every variable of every group.</summary>
    IEnumerable<Variable> GetVariables();
}
