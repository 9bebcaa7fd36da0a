using Mythetech.Framework.Infrastructure;
using Solvelia.Components.Infrastructure;

namespace Solvelia.Components.Variables;

/// <summary>
/// The saved variables, kept in variables.json in the app-data folder. Environments are the
/// distinct groups, Global always first; they hold copies, so an edit in a grid is compared with
/// the stored variable before it is saved.
/// </summary>
public class VariableState : IVariableService
{
    private readonly string _path;
    private List<Variable> _variables = [];

    public VariableState(AppDataFolder folder)
    {
        _path = folder.File("variables.json");
        Load();
    }

    public event Action? StateChanged;

    public IEnumerable<Variable> Variables => _variables;

    public List<Environment> Environments { get; private set; } = [];

    public IEnumerable<Variable> GetVariables() => _variables.Select(v => v.Copy()).ToList();

    /// <summary>Adds the variable, keeping its Id (an undo restores the same variable).</summary>
    public void CreateVariable(Variable variable)
    {
        _variables.RemoveAll(v => v.Id == variable.Id);
        _variables.Add(variable.Copy());
        Changed();
    }

    public void UpdateVariable(Variable variable)
    {
        var index = _variables.FindIndex(v => v.Id == variable.Id);
        if (index < 0)
            _variables.Add(variable.Copy());
        else
            _variables[index] = variable.Copy();
        Changed();
    }

    public void DeleteVariable(Guid id)
    {
        _variables.RemoveAll(v => v.Id == id);
        Changed();
    }

    public void DeleteVariables(IEnumerable<Guid> ids)
    {
        var set = ids.ToHashSet();
        _variables.RemoveAll(v => set.Contains(v.Id));
        Changed();
    }

    private void Load()
    {
        _variables = JsonFile.Read<List<Variable>>(_path) ?? [];
        BuildEnvironments();
        StateChanged?.Invoke();
    }

    private void Changed()
    {
        JsonFile.Write(_path, _variables);
        BuildEnvironments();
        StateChanged?.Invoke();
    }

    private void BuildEnvironments()
    {
        var groups = _variables.Select(v => v.Group).Where(g => g != VariableGroups.SystemGroup).Distinct().Order();
        Environments = new[] { VariableGroups.SystemGroup }.Concat(groups)
            .Select(name => new Environment
            {
                Name = name,
                Variables = _variables.Where(v => v.Group == name).Select(v => v.Copy()).ToList(),
            })
            .ToList();
    }
}
