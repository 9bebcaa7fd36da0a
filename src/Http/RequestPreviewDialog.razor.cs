/*
 * Builds a read-only preview of an HTTP request for a dialog. The URL, headers, body and form
 * fields are each passed through the injected variable substitution service after any dynamic
 * variables are swapped for a pending placeholder. An auth header built from AuthType and
 * AuthParams is then placed at the front of the header list. RefreshPreview runs on initialization
 * and again each time the show-secrets switch changes, rebuilding the resolved state each time.
 * Masking is requested from the service as the inverse of _showSecrets, and the collected secret
 * flags tell the view whether any value can be revealed.
 */
using Microsoft.AspNetCore.Components;
using Solvelia.Components.RequestContextPanel.Authentication;
using Solvelia.Components.Services;
using System.Text;
using System.Text.RegularExpressions;

namespace Solvelia.Components.Http;

public partial class RequestPreviewDialog : ComponentBase
{
    [CascadingParameter]
    private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;

    // Pre-resolved values - resolved asynchronously in OnInitializedAsync
    private string _resolvedUrl = "";
    private string _resolvedBody = "";
    private List<ResolvedHeader> _resolvedHeaders = new();
    private List<ResolvedFormField> _resolvedFormData = new();
    private List<string> _errors = new();

    /// <summary>
    /// Matches tokens such as {{$guid}}: double braces, a dollar sign, then one or more word
    /// characters. A name containing a hyphen or a space, such as {{$random-int}}, does not match
    /// and is left for the substitution service.
    /// </summary>
    private static readonly Regex DynamicVarRegex = new(@"\{\{\$\w+\}\}", RegexOptions.Compiled);

    /// <summary>
    /// The environment name for variable substitution.
    /// </summary>
    [Parameter]
    public string? Environment { get; set; }

    /// <summary>
    /// The URL to preview (with variables).
    /// </summary>
    [Parameter]
    public string Url { get; set; } = "";

    /// <summary>
    /// The HTTP method.
    /// </summary>
    [Parameter]
    public string Method { get; set; } = "GET";

    /// <summary>
    /// Headers as key-value pairs (with variables).
    /// </summary>
    [Parameter]
    public List<KeyValuePair<string, string>> Headers { get; set; } = new();

    /// <summary>
    /// Request body (with variables).
    /// </summary>
    [Parameter]
    public string? Body { get; set; }

    /// <summary>
    /// Form data (with variables).
    /// </summary>
    [Parameter]
    public Dictionary<string, string>? FormData { get; set; }

    /// <summary>
    /// Authentication type.
    /// </summary>
    [Parameter]
    public AuthenticationType AuthType { get; set; }

    /// <summary>
    /// Authentication parameters (with variables).
    /// </summary>
    [Parameter]
    public Dictionary<string, string> AuthParams { get; set; } = new();

    [Inject]
    public IVariableSubstitutionService VariableSubstitutionService { get; set; } = null!;

    private bool _isLoading;
    private bool _urlHasSecrets;
    private bool _bodyHasSecrets;
    private bool _hasAnySecrets;
    private bool _showSecrets;

    private async Task OnShowSecretsToggled(bool value)
    {
        _showSecrets = value;
        await RefreshPreview();
    }

    protected override async Task OnInitializedAsync()
    {
        await RefreshPreview();
    }

    private async Task RefreshPreview()
    {
        _isLoading = true;
        // Each run appends to these lists, so without clearing them a toggle would duplicate every
        // header, field and error.
        _errors.Clear(); // Clear errors before re-running substitution
        _resolvedHeaders.Clear();
        _resolvedFormData.Clear();
        // Renders the loading state before the first await, so it is visible while the service
        // calls run.
        StateHasChanged();

        try
        {
            // Mask secrets initially - user can toggle via the "Show Secrets" switch
            var maskSecrets = !_showSecrets;

            // Resolve URL - replace dynamic vars with placeholder to avoid confusion
            var urlResult = await VariableSubstitutionService.SubstituteVariablesAsync(ReplaceDynamicVarsWithPending(Url), Environment, maskSecrets);
            // Any dynamic variable in Url has already become {{pending}}, so the service never
            // resolves it here.
            _resolvedUrl = urlResult.Value;
            _urlHasSecrets = urlResult.HasSecrets;
            _errors.AddRange(urlResult.Errors);

            // Resolve Headers - both keys and values may contain variables
            foreach (var header in Headers)
            {
                // The key and the value are resolved separately. The header counts as secret if
                // either one of them contained a secret.
                var keyResult = await VariableSubstitutionService.SubstituteVariablesAsync(ReplaceDynamicVarsWithPending(header.Key), Environment, maskSecrets);
                var valueResult = await VariableSubstitutionService.SubstituteVariablesAsync(ReplaceDynamicVarsWithPending(header.Value), Environment, maskSecrets);
                _errors.AddRange(keyResult.Errors);
                _errors.AddRange(valueResult.Errors);
                _resolvedHeaders.Add(new ResolvedHeader
                {
                    Key = keyResult.Value,
                    Value = valueResult.Value,
                    HasSecrets = keyResult.HasSecrets || valueResult.HasSecrets
                });
            }

            // Add auth header if applicable
            AddAuthHeaderPreview();

            // Resolve Body
            if (!string.IsNullOrEmpty(Body))
            {
                // When Body is null or empty, this block is skipped and _resolvedBody and
                // _bodyHasSecrets are not reassigned.
                var bodyResult = await VariableSubstitutionService.SubstituteVariablesAsync(ReplaceDynamicVarsWithPending(Body), Environment, maskSecrets);
                _resolvedBody = bodyResult.Value;
                _bodyHasSecrets = bodyResult.HasSecrets;
                _errors.AddRange(bodyResult.Errors);
            }

            // Resolve FormData - both keys and values may contain variables
            if (FormData != null)
            {
                foreach (var field in FormData)
                {
                    var keyResult = await VariableSubstitutionService.SubstituteVariablesAsync(ReplaceDynamicVarsWithPending(field.Key), Environment, maskSecrets);
                    var valueResult = await VariableSubstitutionService.SubstituteVariablesAsync(ReplaceDynamicVarsWithPending(field.Value), Environment, maskSecrets);
                    _errors.AddRange(keyResult.Errors);
                    _errors.AddRange(valueResult.Errors);
                    _resolvedFormData.Add(new ResolvedFormField
                    {
                        Key = keyResult.Value,
                        Value = valueResult.Value,
                        HasSecrets = keyResult.HasSecrets || valueResult.HasSecrets
                    });
                }
            }

            // The auth header is already in _resolvedHeaders at this point, so its HasSecrets flag
            // is included in this check.
            _hasAnySecrets = _urlHasSecrets || _bodyHasSecrets ||
                             _resolvedHeaders.Any(h => h.HasSecrets) ||
                             _resolvedFormData.Any(f => f.HasSecrets);
        }
        finally
        {
            // Runs even if the service throws, so the loading state is cleared. The exception
            // still propagates to the caller.
            _isLoading = false;
            StateHasChanged();
        }
    }

    private void Close()
    {
        MudDialog.Close();
    }

    /// <summary>
    /// Check if a string contains dynamic variables like {{$guid}}.
    /// </summary>
    private static bool ContainsDynamicVars(string? input)
    {
        // Null or empty input never counts as containing a dynamic variable.
        if (string.IsNullOrEmpty(input))
            return false;
        return DynamicVarRegex.IsMatch(input);
    }

    /// <summary>
    /// Replace dynamic variables with a human-readable placeholder.
    /// </summary>
    private static string ReplaceDynamicVarsWithPending(string? input)
    {
        // Null or empty input is returned as it is, so null comes back as null.
        if (string.IsNullOrEmpty(input))
            return input!;
        // For example, "id={{$guid}}&n={{$randomInt}}" becomes "id={{pending}}&n={{pending}}".
        return DynamicVarRegex.Replace(input, "{{pending}}");
    }

    /// <summary>
    /// The auth values are read straight from AuthParams and never go through the substitution
    /// service. Only dynamic variables are replaced, so other variable references appear exactly as
    /// written. Masking is decided here from _showSecrets.
    /// </summary>
    private void AddAuthHeaderPreview()
    {
        if (AuthType == AuthenticationType.None)
            return;

        string headerValue;
        bool isSecret = false;
        // Set when a credential holds a dynamic variable. Such a value has no real content yet, so
        // it is shown as pending instead of being treated as a secret.
        bool unresolvedReason = false;

        switch (AuthType)
        {
            case AuthenticationType.Bearer:
                var authToken = AuthParams.GetValueOrDefault("token", "");
                unresolvedReason = ContainsDynamicVars(authToken);
                var tokenDisplay = ReplaceDynamicVarsWithPending(authToken);
                // A token of "abc" with secrets hidden displays "Bearer ********". A token of
                // "{{$guid}}" is not secret and displays "Bearer {{pending}}". An empty token also
                // displays "Bearer {{pending}}".
                isSecret = !string.IsNullOrEmpty(authToken) && !unresolvedReason;
                headerValue = $"Bearer {(isSecret && !_showSecrets ? "********" : (string.IsNullOrEmpty(tokenDisplay) ? "{{pending}}" : tokenDisplay))}";
                // Inserting at index 0 puts the auth header ahead of the user-supplied headers
                // that were already resolved.
                _resolvedHeaders.Insert(0, new ResolvedHeader
                {
                    Key = "Authorization",
                    Value = headerValue,
                    HasSecrets = isSecret
                });
                break;

            case AuthenticationType.Basic:
                var authUsername = ReplaceDynamicVarsWithPending(AuthParams.GetValueOrDefault("username", ""));
                var authPassword = ReplaceDynamicVarsWithPending(AuthParams.GetValueOrDefault("password", ""));
                unresolvedReason = ContainsDynamicVars(AuthParams.GetValueOrDefault("username", "")) ||
                                   ContainsDynamicVars(AuthParams.GetValueOrDefault("password", ""));
                // Unlike Bearer and ApiKey, this case is flagged secret even when the username and
                // password are both empty.
                isSecret = !unresolvedReason; // Always show credentials as secrets (even partial)
                if (_showSecrets && !unresolvedReason)
                {
                    // For example, username "user" and password "pw" encode "user:pw" as
                    // "dXNlcjpwdw==".
                    var credentials = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{authUsername}:{authPassword}"));
                    headerValue = $"Basic {credentials}";
                }
                else
                {
                    // If either credential holds a dynamic variable, the entire value is shown as
                    // pending and nothing is encoded.
                    headerValue = unresolvedReason ? "Basic {{pending}}" : "Basic ********";
                }
                _resolvedHeaders.Insert(0, new ResolvedHeader
                {
                    Key = "Authorization",
                    Value = headerValue,
                    HasSecrets = isSecret
                });
                break;

            case AuthenticationType.ApiKey:
                // The header name defaults to X-API-Key when no "header" entry exists. Only the
                // value can be masked; the name is always shown.
                var apiKeyHeader = ReplaceDynamicVarsWithPending(AuthParams.GetValueOrDefault("header", "X-API-Key"));
                var apiKeyValue = AuthParams.GetValueOrDefault("value", "");
                unresolvedReason = ContainsDynamicVars(apiKeyValue);
                var apiValueDisplay = ReplaceDynamicVarsWithPending(apiKeyValue);
                isSecret = !string.IsNullOrEmpty(apiKeyValue) && !unresolvedReason;
                _resolvedHeaders.Insert(0, new ResolvedHeader
                {
                    Key = apiKeyHeader,
                    Value = isSecret && !_showSecrets ? "********" : apiValueDisplay,
                    HasSecrets = isSecret
                });
                break;

            case AuthenticationType.OAuth2:
                // The OAuth2 token is never resolved in this preview, so the header is always
                // shown as pending and is not marked as secret.
                _resolvedHeaders.Insert(0, new ResolvedHeader
                {
                    Key = "Authorization",
                    Value = "Bearer {{pending}}",
                    HasSecrets = false
                });
                break;
        }

        // Sets the flag as soon as the auth header is added, so it is true even before the other
        // parts have been resolved.
        if (isSecret)
            _hasAnySecrets = true;
    }

    /// <summary>
    /// Holds one display row for a header after substitution and masking. HasSecrets marks rows
    /// whose content depends on the show-secrets switch.
    /// </summary>
    private class ResolvedHeader
    {
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";
        public bool HasSecrets { get; set; }
    }

    /// <summary>
    /// Holds one form field after substitution, in the same shape as ResolvedHeader, with
    /// HasSecrets set when the key or the value contained a secret.
    /// </summary>
    private class ResolvedFormField
    {
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";
        public bool HasSecrets { get; set; }
    }
}
