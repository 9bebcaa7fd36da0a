/*
 * Shows a MudBlazor dialog, built by hand on a RenderTreeBuilder, where the user picks a secret
 * from the injected SecretManagerState and gets back a reference string made by
 * SecretReferenceResolver. On start, and whenever another manager is picked, it loads the secret
 * list through RefreshSecrets if the active manager can search. That method sets _isLoading and
 * calls StateHasChanged around the await, so a spinner shows while the load runs. When a manager
 * is available, the body shows the manager selector and then one of these: a spinner, an error, or
 * a search field followed by the list, an empty notice or a manual key box. The chosen key is held
 * in _selectedSecretKey or _manualSecretKey, and Submit prefers the selected one when it closes
 * the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mythetech.Framework.Infrastructure.Secrets;
using Solvelia.Components.Theme;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Variables;

public class SecretPickerDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the MudBlazor dialog host; Submit and Cancel close the dialog through it, so
    /// this component only works when opened as a dialog.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Holds the available managers, the current manager and the cached Secrets list that the
    /// filtering and rendering below read.
    /// </summary>
    [Inject]
    public SecretManagerState SecretManagerState { get; set; } = null!;

    /// <summary>
    /// True only while RefreshSecrets awaits a load; it hides the list and disables the refresh
    /// button.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Set by a failed refresh and cleared by a new refresh or a manager change; while non-empty,
    /// it replaces the search field and list.
    /// </summary>
    private string? _errorMessage;
    private string _searchTerm = "";
    /// <summary>
    /// Key of the secret clicked in the list; it takes precedence over _manualSecretKey on submit.
    /// </summary>
    private string? _selectedSecretKey;
    /// <summary>
    /// Typed key, used only when the manager cannot list secrets.
    /// </summary>
    private string _manualSecretKey = "";

    /// <summary>
    /// Re-evaluated on every access, never cached, so the results always follow the current
    /// _searchTerm and Secrets. A blank or whitespace-only term returns every secret. Otherwise,
    /// for example, "db" matches key "Prod-DB-Password" case-insensitively, and a secret with a
    /// null Name can still match on its Key.
    /// </summary>
    private IEnumerable<Secret> FilteredSecrets
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_searchTerm))
            {
                return SecretManagerState.Secrets.Where(s =>
                    s.Key.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ||
                    (s.Name?.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ?? false));
            }
            return SecretManagerState.Secrets;
        }
    }

    /// <summary>
    /// Selecting a list item clears the manual key, but typing does not clear a selection, so both
    /// can be set at once.
    /// </summary>
    private bool CanSubmit => !string.IsNullOrWhiteSpace(_selectedSecretKey) || !string.IsNullOrWhiteSpace(_manualSecretKey);

    /// <summary>
    /// Sequence numbers are fixed literals per call site so Blazor's diff can match frames between
    /// renders. Keep them constant and unique within each builder when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(14, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(131, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(2);
        builder.AddComponentParameter(3, "Row", true);
        builder.AddComponentParameter(4, "Spacing", 2);
        builder.AddComponentParameter(5, "AlignItems", AlignItems.Center);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<SolveliaIcon>(7);
            row.AddComponentParameter(8, "Icon", SolveliaIcons.Key);
            row.CloseComponent();
            row.OpenComponent<SolveliaText>(10);
            row.AddComponentParameter(11, "Typo", Typo.h6);
            row.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, "Select Secret")));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaStack>(15);
        builder.AddComponentParameter(16, "Spacing", 3);
        builder.AddComponentParameter(17, "Class", "py-2");
        builder.AddComponentParameter(18, "Style", "min-width: 400px; min-height: 300px;");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)RenderDialogBody);
        builder.CloseComponent();
    }

    private void RenderDialogBody(RenderTreeBuilder builder)
    {
        // With no manager available, only the warning renders and the manager selector is skipped.
        if (!SecretManagerState.IsAvailable)
        {
            builder.OpenComponent<MudAlert>(20);
            builder.AddComponentParameter(21, "Severity", Severity.Warning);
            builder.AddComponentParameter(22, "Dense", true);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(alert =>
                alert.AddContent(24, "No secret managers are available. Please configure a secret manager.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SolveliaStack>(25);
        builder.AddComponentParameter(26, "Row", true);
        builder.AddComponentParameter(27, "Spacing", 2);
        builder.AddComponentParameter(28, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(29, "Class", "w-100");
        builder.AddAttribute(30, "ChildContent", (RenderFragment)RenderManagerSelector);
        builder.CloseComponent();

        // The manager row has already rendered above, so the user can still see the selector while
        // the spinner is shown.
        if (_isLoading)
        {
            builder.OpenComponent<SolveliaStack>(49);
            builder.AddComponentParameter(50, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(51, "Justify", Justify.Center);
            builder.AddComponentParameter(52, "Class", "py-4");
            builder.AddAttribute(53, "ChildContent", (RenderFragment)(loading =>
            {
                loading.OpenComponent<MudProgressCircular>(54);
                loading.AddComponentParameter(55, "Indeterminate", true);
                loading.AddComponentParameter(56, "Size", Size.Medium);
                loading.CloseComponent();
                loading.OpenComponent<SolveliaText>(58);
                loading.AddComponentParameter(59, "Typo", Typo.body2);
                loading.AddComponentParameter(60, "Color", Color.Secondary);
                loading.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, "Loading secrets...")));
                loading.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // The error alert replaces the search field and list; the refresh button in the manager
        // row stays usable to retry.
        if (!string.IsNullOrEmpty(_errorMessage))
        {
            builder.OpenComponent<MudAlert>(63);
            builder.AddComponentParameter(64, "Severity", Severity.Error);
            builder.AddComponentParameter(65, "Dense", true);
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(alert => alert.AddContent(67, _errorMessage)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudTextField<string>>(68);
        builder.AddComponentParameter(69, "Placeholder", "Search secrets...");
        builder.AddComponentParameter(70, "Adornment", Adornment.Start);
        builder.AddComponentParameter(71, "AdornmentIcon", SolveliaIcons.Search);
        builder.AddComponentParameter(72, "Immediate", true);
        // Because Immediate is set, the value is pushed while typing, once input pauses for 300
        // ms. ValueChanged then stores the term, and the EventCallback bound to this component
        // re-renders it, so FilteredSecrets re-filters.
        builder.AddComponentParameter(73, "DebounceInterval", 300d);
        builder.AddComponentParameter(74, "Clearable", true);
        builder.AddComponentParameter(75, "Value", _searchTerm);
        builder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _searchTerm = value));
        builder.CloseComponent();

        // Any() enumerates the filter once, and RenderSecretList enumerates it again, so the
        // predicate runs twice per render.
        if (FilteredSecrets.Any())
        {
            builder.OpenComponent<MudList<Secret>>(77);
            builder.AddComponentParameter(78, "Dense", true);
            builder.AddComponentParameter(79, "Class", "overflow-auto");
            builder.AddComponentParameter(80, "Style", "max-height: 250px;");
            builder.AddAttribute(81, "ChildContent", (RenderFragment)RenderSecretList);
            builder.CloseComponent();
            return;
        }

        // The manager can list secrets but nothing matched. An empty search term means nothing has
        // loaded yet, so the message points the user to refresh.
        if (SecretManagerState.CanSearch())
        {
            builder.OpenComponent<SolveliaStack>(109);
            builder.AddComponentParameter(110, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(111, "Justify", Justify.Center);
            builder.AddComponentParameter(112, "Class", "py-4");
            builder.AddAttribute(113, "ChildContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<SolveliaIcon>(114);
                empty.AddComponentParameter(115, "Icon", SolveliaIcons.Empty);
                empty.AddComponentParameter(116, "Style", "font-size: 2em;");
                empty.AddComponentParameter(117, "Color", Color.Secondary);
                empty.CloseComponent();
                empty.OpenComponent<SolveliaText>(119);
                empty.AddComponentParameter(120, "Typo", Typo.body2);
                empty.AddComponentParameter(121, "Color", Color.Secondary);
                empty.AddAttribute(122, "ChildContent", (RenderFragment)(text => text.AddContent(123,
                    string.IsNullOrEmpty(_searchTerm) ? "No secrets found. Click refresh to load." : "No matching secrets.")));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // Reached only when the manager cannot search and no secrets are cached, so the key has to
        // be typed in.
        builder.OpenComponent<MudTextField<string>>(124);
        builder.AddComponentParameter(125, "Label", "Secret Key");
        builder.AddComponentParameter(126, "Placeholder", "Enter the secret key manually");
        builder.AddComponentParameter(127, "HelperText", "This secret manager doesn't support listing secrets. Enter the key directly.");
        builder.AddAttribute(128, "autofocus", "true");
        builder.AddComponentParameter(129, "Value", _manualSecretKey);
        builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _manualSecretKey = value));
        builder.CloseComponent();
    }

    private void RenderManagerSelector(RenderTreeBuilder builder)
    {
        // ValueChanged routes through OnManagerChanged, which switches the active manager in
        // shared state rather than holding the choice locally.
        builder.OpenComponent<MudSelect<ISecretManager>>(31);
        builder.AddComponentParameter(32, "Value", SecretManagerState.CurrentManager);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<ISecretManager>(this, OnManagerChanged));
        builder.AddComponentParameter(34, "Label", "Secret Manager");
        builder.AddComponentParameter(35, "Dense", true);
        builder.AddComponentParameter(36, "FullWidth", true);
        builder.AddComponentParameter(37, "Style", "flex: 1;");
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var manager in SecretManagerState.AvailableManagers)
            {
                items.OpenComponent<MudSelectItem<ISecretManager>>(39);
                items.AddComponentParameter(40, "Value", manager);
                items.AddAttribute(41, "ChildContent", (RenderFragment)(item => item.AddContent(42, manager.Name)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<SolveliaIconButton>(44);
        builder.AddComponentParameter(45, "Icon", SolveliaIcons.Refresh);
        builder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create(this, RefreshSecrets));
        builder.AddComponentParameter(47, "Tooltip", "Refresh secrets");
        // Blocks a second overlapping refresh from the button while one is in flight.
        builder.AddComponentParameter(48, "Disabled", _isLoading);
        builder.CloseComponent();
    }

    private void RenderSecretList(RenderTreeBuilder builder)
    {
        foreach (var secret in FilteredSecrets)
        {
            // The foreach variable is a fresh variable on each iteration, so each OnClick closure
            // selects its own secret.
            builder.OpenComponent<MudListItem<Secret>>(82);
            builder.AddComponentParameter(83, "Value", secret);
            builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSecret(secret)));
            // Highlights the row whose Key equals the current selection by adding a primary-text
            // class.
            builder.AddComponentParameter(85, "Class", "rounded pa-1" + (secret.Key == _selectedSecretKey ? " mud-primary-text" : ""));
            builder.AddAttribute(86, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<SolveliaStack>(87);
                item.AddComponentParameter(88, "Row", true);
                item.AddComponentParameter(89, "Spacing", 2);
                item.AddComponentParameter(90, "AlignItems", AlignItems.Center);
                item.AddAttribute(91, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<SolveliaIcon>(92);
                    row.AddComponentParameter(93, "Icon", SolveliaIcons.Key);
                    row.AddComponentParameter(94, "Size", Size.Small);
                    row.CloseComponent();
                    row.OpenComponent<SolveliaStack>(96);
                    row.AddComponentParameter(97, "Spacing", 0);
                    row.AddComponentParameter(98, "Class", "w-100");
                    row.AddAttribute(99, "ChildContent", (RenderFragment)(details =>
                    {
                        details.OpenComponent<SolveliaText>(100);
                        details.AddComponentParameter(101, "Typo", Typo.body2);
                        details.AddAttribute(102, "ChildContent", (RenderFragment)(text => text.AddContent(103, secret.Key)));
                        details.CloseComponent();
                        // A caption is added only when Name is set and differs from Key, which
                        // avoids showing the same text twice.
                        if (!string.IsNullOrEmpty(secret.Name) && secret.Name != secret.Key)
                        {
                            details.OpenComponent<SolveliaText>(104);
                            details.AddComponentParameter(105, "Typo", Typo.caption);
                            details.AddComponentParameter(106, "Color", Color.Secondary);
                            details.AddAttribute(107, "ChildContent", (RenderFragment)(text => text.AddContent(108, secret.Name)));
                            details.CloseComponent();
                        }
                    }));
                    row.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaButton>(132);
        builder.AddComponentParameter(133, "Variant", Variant.Text);
        builder.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(135, "ChildContent", (RenderFragment)(text => text.AddContent(136, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<SolveliaButton>(138);
        builder.AddComponentParameter(139, "Variant", Variant.Filled);
        builder.AddComponentParameter(140, "OnClick", EventCallback.Factory.Create(this, Submit));
        // Select stays disabled until a list item is picked or a non-blank key is typed.
        builder.AddComponentParameter(141, "Disabled", !CanSubmit);
        builder.AddAttribute(142, "ChildContent", (RenderFragment)(text => text.AddContent(143, "Select")));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Loads only when the cache is empty, so reopening the dialog reuses secrets already held
        // in shared state.
        if (SecretManagerState.IsAvailable && SecretManagerState.CanSearch())
        {
            if (!SecretManagerState.Secrets.Any())
            {
                await RefreshSecrets();
            }
        }
    }

    /// <summary>
    /// A null selection is ignored. Switching clears the selection and the error, but the manual
    /// key and search term carry over. Secrets reload only when the new manager can search.
    /// </summary>
    private async Task OnManagerChanged(ISecretManager? manager)
    {
        if (manager != null)
        {
            SecretManagerState.SetActiveManager(manager);
            _selectedSecretKey = null;
            _errorMessage = null;

            if (SecretManagerState.CanSearch())
            {
                await RefreshSecrets();
            }
        }
    }

    /// <summary>
    /// This guard makes the method a no-op without a searchable active manager. Both direct calls
    /// and the refresh button go through it.
    /// </summary>
    private async Task RefreshSecrets()
    {
        if (!SecretManagerState.HasActiveManager || !SecretManagerState.CanSearch())
            return;

        _isLoading = true;
        _errorMessage = null;
        // Renders before the await so the spinner appears during the load, not just after it.
        StateHasChanged();

        try
        {
            // Failures come back either as a result with Success false or as an exception, and
            // both end up in _errorMessage instead of propagating.
            var result = await SecretManagerState.RefreshSecretsAsync();

            if (!result.Success)
            {
                // Falls back to a generic text when the result carries no message.
                _errorMessage = result.ErrorMessage ?? "Failed to load secrets";
            }
        }
        catch (Exception ex)
        {
            _errorMessage = "Error loading secrets: " + ex.Message;
        }
        finally
        {
            // The finally block always clears the loading flag and re-renders, even after an
            // exception, so the dialog never stays stuck on the spinner.
            _isLoading = false;
            StateHasChanged();
        }
    }

    private void SelectSecret(Secret secret)
    {
        // Clearing the manual key keeps the two inputs from both carrying a value after a click.
        _selectedSecretKey = secret.Key;
        _manualSecretKey = "";
    }

    private void Submit()
    {
        // A non-blank selection wins; otherwise the typed key is used.
        var keyToUse = !string.IsNullOrWhiteSpace(_selectedSecretKey) ? _selectedSecretKey : _manualSecretKey;

        // If both are blank, nothing happens and the dialog stays open; the disabled button
        // normally prevents this case.
        if (!string.IsNullOrWhiteSpace(keyToUse))
        {
            var reference = SecretReferenceResolver.CreateSecretReference(keyToUse);
            // The caller receives the reference string from CreateSecretReference as the dialog's
            // Ok data, not the raw key.
            MudDialog.Close(DialogResult.Ok(reference));
        }
    }

    private void Cancel()
    {
        // Closes the dialog with a canceled result, so the caller gets no reference.
        MudDialog.Cancel();
    }
}
