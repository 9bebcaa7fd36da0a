/*
 * Backs a dialog that previews how each given variable resolves in a chosen environment. On
 * initialization, RefreshPreview walks Variables in order and asks the substitution service to
 * resolve a placeholder for each key. Each result becomes a PreviewItem row holding the raw value,
 * resolved value, secret and dynamic flags, and any error text. Errors from every variable are
 * also pooled into one list.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Services;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Variables;

public partial class VariablePreviewDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public string? Environment { get; set; }

    [Parameter]
    public List<Variable> Variables { get; set; } = new();

    [Inject]
    public IVariableSubstitutionService VariableSubstitutionService { get; set; } = null!;

    private List<PreviewItem> _previewItems = new();
    private List<string> _errors = new();
    private bool _isLoading = false;
    private bool _showSecrets = false;

    protected override async Task OnInitializedAsync()
    {
        await RefreshPreview();
    }

    private async Task RefreshPreview()
    {
        _isLoading = true;
        // Both lists are cleared first so a repeated refresh doesn't duplicate rows or errors.
        _previewItems.Clear();
        _errors.Clear();
        // Renders the loading state before the first await.
        StateHasChanged();
        try
        {
            foreach (var variable in Variables)
            {
                // Secret if flagged, or if the value starts with "$secret:" in any case; dynamic
                // only when the whole value is a listed supported variable.
                var item = new PreviewItem
                {
                    Key = variable.Key,
                    RawValue = variable.Value,
                    IsSecret = variable.Secret || variable.Value.StartsWith("$secret:", StringComparison.OrdinalIgnoreCase),
                    IsDynamic = variable.Value.StartsWith('$') && 
                                DynamicVariableResolver.SupportedVariables.Contains(variable.Value)
                };

                // Doubled braces are escapes, so the key "host" yields the placeholder "{{host}}".
                var result = await VariableSubstitutionService.SubstituteVariablesAsync(
                    $"{{{{{variable.Key}}}}}",
                    Environment,
                    false);

                item.ResolvedValue = result.Value;
                // A secret met during resolution marks the row secret even when the raw value
                // didn't.
                item.IsSecret = item.IsSecret || result.HasSecrets;
                
                if (result.HasErrors)
                {
                    item.HasError = true;
                    item.ErrorMessage = string.Join("; ", result.Errors);
                    _errors.AddRange(result.Errors);
                }

                _previewItems.Add(item);
            }
        }
        finally
        {
            // Runs even if resolution throws, so loading ends; rows added before the failure stay.
            _isLoading = false;
            StateHasChanged();
        }
    }

    private void Close() => MudDialog.Close();

    private class PreviewItem
    {
        public string Key { get; set; } = "";
        public string RawValue { get; set; } = "";
        public string ResolvedValue { get; set; } = "";
        public bool IsSecret { get; set; }
        public bool IsDynamic { get; set; }
        public bool HasError { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
