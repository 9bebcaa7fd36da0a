/*
 * Shows the app's variables grouped by environment and lets the user add, edit, copy, delete and
 * restore them, rename or delete whole environments, choose the active environment and open
 * preview, help and secret-picker dialogs. The render tree is built by hand. Its data comes from
 * the Environments field, which LoadVariables fills from VariableState at startup and again
 * whenever VariableState raises StateChanged. Grid cells change Variable objects in place and then
 * call UpdateVariable, which writes to VariableState only when a tracked field differs from the
 * stored copy with the same Id. OnInitialized subscribes to the two state events and Dispose
 * removes them, so each handler lives only as long as the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mythetech.Framework.Infrastructure.Secrets;
using MudBlazor;
using Solvelia.Components.Shared;
using Solvelia.Components.Shared.Notifications;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Variables;

public class VariablesPanel : ComponentBase, IDisposable
{
    [Inject] public VariableState VariableState { get; set; }
    [Inject] public IJsApiService JsApiService { get; set; }
    [Inject] public ISnackbar Snackbar { get; set; }
    [Inject] public SolveliaAppState AppState { get; set; }
    [Inject] public IDialogService DialogService { get; set; }
    [Inject] public SecretManagerState SecretManagerState { get; set; }

    /// <summary>
    /// Starts true so the first render shows the spinner branch; OnInitializedAsync clears it once
    /// the environments are loaded.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Begins as an empty list so rendering before the first load sees zero environments rather
    /// than null; LoadVariables later replaces it with the list reference
    /// VariableState.Environments holds.
    /// </summary>
    private List<Environment> Environments = new();

    /// <summary>
    /// Has two exclusive branches: a centred spinner with a caption while loading, otherwise the
    /// toolbar followed by either the empty state or one tree per environment. The loading branch
    /// returns early, so the toolbar and content never render during loading.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_loading)
        {
            builder.OpenComponent<SolveliaStack>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(2, "Justify", Justify.Center);
            builder.AddComponentParameter(3, "Class", "h-100 w-100 py-8");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(loading =>
            {
                loading.OpenComponent<MudProgressCircular>(5);
                loading.AddComponentParameter(6, "Indeterminate", true);
                loading.AddComponentParameter(7, "Size", Size.Medium);
                loading.CloseComponent();

                loading.OpenComponent<SolveliaText>(8);
                loading.AddComponentParameter(9, "Typo", Typo.body2);
                loading.AddComponentParameter(10, "Color", Color.Secondary);
                loading.AddComponentParameter(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, "Loading variables...")));
                loading.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SolveliaStack>(13);
        builder.AddComponentParameter(14, "Spacing", 9);
        builder.AddComponentParameter(15, "Class", "w-100");
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(17, RenderToolbar());

            // Shows the empty state only with no environments, or with exactly one environment
            // that has no variables. For example, 0 environments gives the empty state; 1
            // environment with 3 variables gives its grid; 2 environments give both grids even if
            // both are empty.
            if (Environments.Count < 2 && (Environments.Count == 0 || Environments[0].Variables.Count == 0))
            {
                content.AddContent(18, RenderEmptyState());
                return;
            }

            // Each environment gets its own tree view and data grid, in the order
            // VariableState.Environments lists them.
            foreach (var environment in Environments)
            {
                content.AddContent(19, RenderEnvironment(environment));
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the toolbar row: a status icon, the active-environment picker, and the preview and
    /// help buttons. Every value is read from AppState and VariableState at render time, so a
    /// re-render is what refreshes them.
    /// </summary>
    private RenderFragment RenderToolbar() => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 3);
        builder.AddComponentParameter(3, "Class", "w-100 px-3");
        builder.AddComponentParameter(4, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<SolveliaIcon>(6);
            toolbar.AddComponentParameter(7, "Icon", SolveliaIcons.Environment);
            // The icon turns Warning when no environment is active (null, empty or whitespace) and
            // Info when one is active.
            toolbar.AddComponentParameter(8, "Color", string.IsNullOrWhiteSpace(AppState.ActiveEnvironment) ? Color.Warning : Color.Info);
            toolbar.CloseComponent();

            toolbar.OpenComponent<SolveliaText>(9);
            toolbar.AddComponentParameter(10, "Typo", Typo.body1);
            toolbar.AddComponentParameter(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, "Active")));
            toolbar.CloseComponent();

            toolbar.OpenComponent<SolveliaSpacer>(13);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSelect<string>>(14);
            toolbar.AddComponentParameter(15, "Value", AppState.ActiveEnvironment);
            // Picking an entry writes straight to AppState.ActiveEnvironment; the redraw comes
            // from the OnActiveEnvironmentChanged subscription made in OnInitialized.
            toolbar.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, (string env) => { AppState.ActiveEnvironment = env; }));
            toolbar.AddComponentParameter(17, "Dense", true);
            toolbar.AddComponentParameter(18, "Style", "min-width: 150px;");
            toolbar.AddComponentParameter(19, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<string>>(20);
                // The "None" entry carries a null value, so choosing it sets ActiveEnvironment to
                // null, which the preview and the icon colour treat as no active environment.
                items.AddComponentParameter(21, "Value", null);
                items.AddComponentParameter(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "None")));
                items.CloseComponent();

                // One entry per loaded environment, using the environment name as both the value
                // and the label.
                foreach (var env in Environments)
                {
                    items.OpenComponent<MudSelectItem<string>>(24);
                    items.AddComponentParameter(25, "Value", env.Name);
                    items.AddComponentParameter(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, env.Name)));
                    items.CloseComponent();
                }
            }));
            toolbar.CloseComponent();

            toolbar.OpenComponent<SolveliaIconButton>(28);
            toolbar.AddComponentParameter(29, "Icon", SolveliaIcons.Preview);
            toolbar.AddComponentParameter(30, "Tooltip", "Preview resolved variables");
            toolbar.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, OpenVariablePreview));
            // The preview button is disabled while VariableState holds no variables at all,
            // whatever environment is active.
            toolbar.AddComponentParameter(32, "Disabled", !VariableState.Variables.Any());
            toolbar.AddComponentParameter(33, "Size", Size.Small);
            toolbar.CloseComponent();

            toolbar.OpenComponent<SolveliaIconButton>(34);
            toolbar.AddComponentParameter(35, "Icon", SolveliaIcons.Help);
            toolbar.AddComponentParameter(36, "Tooltip", "Variable syntax help");
            toolbar.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create(this, OpenVariableHelp));
            toolbar.AddComponentParameter(38, "Size", Size.Small);
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Shown when there is nothing to list; its button creates a placeholder variable so the grid
    /// can appear.
    /// </summary>
    private RenderFragment RenderEmptyState() => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "Justify", Justify.Center);
        builder.AddComponentParameter(3, "Class", "w-100");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<SolveliaIcon>(5);
            empty.AddComponentParameter(6, "Icon", SolveliaIcons.Empty);
            empty.AddComponentParameter(7, "Style", "font-size:4em;");
            empty.AddComponentParameter(8, "Color", Color.Primary);
            empty.CloseComponent();

            empty.OpenComponent<SolveliaText>(9);
            empty.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, "No Variables")));
            empty.CloseComponent();

            empty.OpenComponent<SolveliaIconButton>(12);
            empty.AddComponentParameter(13, "Variant", Variant.Filled);
            // Adds a non-secret variable with placeholder key "Key" and value "Value" to the
            // system group. Once VariableState raises StateChanged the panel reloads, and the new
            // variable leaves the empty state.
            empty.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () => AddVariable(VariableGroups.SystemGroup, "Key", "Value", false)));
            empty.AddComponentParameter(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Add Variable")));
            empty.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps one environment in a single tree item that starts expanded. The header is the item's
    /// body and the data grid is its child content.
    /// </summary>
    private RenderFragment RenderEnvironment(Environment environment) => builder =>
    {
        builder.OpenComponent<MudTreeView<Variable>>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "AutoExpand", true);
        builder.AddComponentParameter(3, "ExpandOnClick", true);
        builder.AddComponentParameter(4, "Class", "w-100");
        builder.AddComponentParameter(5, "Color", Color.Primary);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(tree =>
        {
            tree.OpenComponent<MudTreeViewItem<Variable>>(7);
            tree.AddComponentParameter(8, "Expanded", true);
            // The tree item passed in is ignored; the header depends only on the captured
            // environment.
            tree.AddComponentParameter(9, "BodyContent", (RenderFragment<MudTreeViewItem<Variable>>)(item => RenderEnvironmentHeader(environment)));
            tree.AddComponentParameter(10, "ChildContent", RenderEnvironmentGrid(environment));
            tree.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Header row for one environment: name, variable count, a quick add button and a menu with
    /// add, rename and delete.
    /// </summary>
    private RenderFragment RenderEnvironmentHeader(Environment environment) => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 3);
        builder.AddComponentParameter(3, "Class", "w-100");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<SolveliaText>(5);
            // The name is highlighted only when it equals AppState.ActiveEnvironment; with no
            // active environment (null) Equals returns false and the default colour is used.
            header.AddComponentParameter(6, "Color", environment.Name.Equals(AppState.ActiveEnvironment) ? Color.Primary : Color.Default);
            header.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, environment.Name)));
            header.CloseComponent();

            header.OpenComponent<SolveliaSpacer>(9);
            header.CloseComponent();

            header.OpenComponent<SolveliaChip<string>>(10);
            header.AddComponentParameter(11, "Color", Color.Primary);
            // The chip shows how many variables the environment has, read from its list at render
            // time.
            header.AddComponentParameter(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, environment.Variables.Count.ToString())));
            header.CloseComponent();

            header.OpenComponent<SolveliaIconButton>(14);
            // Both this button and the first menu item add a placeholder variable to this
            // environment by passing its name as the group.
            header.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, () => AddVariable(environment.Name, "Key", "Value", false)));
            header.AddComponentParameter(16, "Icon", SolveliaIcons.Add);
            header.AddComponentParameter(17, "Tooltip", "Add Variable");
            header.AddComponentParameter(18, "Class", "scale-75");
            header.AddComponentParameter(19, "Size", Size.Medium);
            header.CloseComponent();

            header.OpenComponent<MudMenu>(20);
            header.AddComponentParameter(21, "Dense", true);
            header.AddComponentParameter(22, "ListClass", "pa-1");
            header.AddComponentParameter(23, "ActivatorContent", RenderMenuActivator());
            header.AddComponentParameter(24, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<MudMenuItem>(25);
                menu.AddComponentParameter(26, "Class", "rounded-lg");
                menu.AddComponentParameter(27, "Icon", SolveliaIcons.Add);
                menu.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddVariable(environment.Name, "Key", "Value", false)));
                menu.AddComponentParameter(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, "Add Variable")));
                menu.CloseComponent();

                menu.OpenComponent<MudDivider>(31);
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(32);
                menu.AddComponentParameter(33, "Class", "rounded-lg");
                menu.AddComponentParameter(34, "Icon", SolveliaIcons.Edit);
                // Rename and delete take the environment by name; both methods refuse the system
                // group before opening any dialog.
                menu.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RenameEnvironment(environment.Name)));
                menu.AddComponentParameter(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, "Rename Environment")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(38);
                menu.AddComponentParameter(39, "Class", "rounded-lg");
                menu.AddComponentParameter(40, "Icon", SolveliaIcons.Delete);
                menu.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteEnvironment(environment.Name)));
                menu.AddComponentParameter(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, "Delete Environment")));
                menu.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Lists an environment's variables in a data grid with five columns: key, type chip, value,
    /// secret switch and a per-row menu.
    /// </summary>
    private RenderFragment RenderEnvironmentGrid(Environment environment) => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Class", "w-100 rounded-0");
        builder.AddComponentParameter(2, "Spacing", 2);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudDataGrid<Variable>>(4);
            // The grid is bound to the environment's own Variable objects, so templates that
            // assign to a variable change that same object.
            stack.AddComponentParameter(5, "Items", environment.Variables);
            stack.AddComponentParameter(6, "Class", "w-100 rounded-0");
            stack.AddComponentParameter(7, "Bordered", false);
            stack.AddComponentParameter(8, "Elevation", 0);
            stack.AddComponentParameter(9, "RowClass", "text-truncate hover-error-zone");
            stack.AddComponentParameter(10, "Style", "overflow:hidden;");
            // Cell edit mode with a manual trigger keeps cells in their display templates until
            // editing starts from code; committed cell changes are routed to UpdateVariable.
            stack.AddComponentParameter(11, "EditMode", DataGridEditMode.Cell);
            stack.AddComponentParameter(12, "EditTrigger", DataGridEditTrigger.Manual);
            stack.AddComponentParameter(13, "CommittedItemChanges", EventCallback.Factory.Create<Variable>(this, UpdateVariable));
            stack.AddComponentParameter(14, "ReadOnly", false);
            stack.AddComponentParameter(15, "Dense", true);
            stack.AddComponentParameter(16, "Hover", true);
            stack.AddComponentParameter(17, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<PropertyColumn<Variable, string>>(18);
                columns.AddComponentParameter(19, "Property", (Expression<Func<Variable, string>>)(x => x.Key));
                // The key cell is itself a text field, so keys are editable even in display mode;
                // see RenderKeyField.
                columns.AddComponentParameter(20, "CellTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderKeyField(context.Item)));
                columns.CloseComponent();

                columns.OpenComponent<TemplateColumn<Variable>>(21);
                columns.AddComponentParameter(22, "Title", "Type");
                columns.AddComponentParameter(23, "Sortable", false);
                columns.AddComponentParameter(24, "Filterable", false);
                // Not editable, so cell edit mode keeps showing the type chip.
                columns.AddComponentParameter(25, "Editable", false);
                // The chip is derived from the current value each render, so it changes once a
                // value edit is committed and the grid redraws.
                columns.AddComponentParameter(25, "CellTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderValueTypeChip(context.Item)));
                columns.CloseComponent();

                columns.OpenComponent<PropertyColumn<Variable, string>>(26);
                columns.AddComponentParameter(27, "Property", (Expression<Func<Variable, string>>)(x => x.Value));
                // Display mode shows a read-only field; edit mode swaps in the same layout with a
                // writable field, chosen by the editable flag.
                columns.AddComponentParameter(28, "CellTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderValueField(context.Item, false)));
                columns.AddComponentParameter(29, "EditTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderValueField(context.Item, true)));
                columns.CloseComponent();

                columns.OpenComponent<TemplateColumn<Variable>>(30);
                columns.AddComponentParameter(31, "Title", "Secret");
                // The switch is used in both display and edit templates, so secrecy can be toggled
                // without entering edit mode.
                columns.AddComponentParameter(32, "CellTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderSecretSwitch(context.Item)));
                columns.AddComponentParameter(33, "EditTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderSecretSwitch(context.Item)));
                columns.CloseComponent();

                columns.OpenComponent<TemplateColumn<Variable>>(34);
                columns.AddComponentParameter(35, "Title", "");
                // The row menu is also used in both templates so copy and delete stay available
                // while a row is being edited.
                columns.AddComponentParameter(36, "CellTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderVariableMenu(context.Item)));
                columns.AddComponentParameter(37, "EditTemplate", (RenderFragment<CellContext<Variable>>)(context => RenderVariableMenu(context.Item)));
                columns.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each keystroke writes the new text into variable.Key right away. Leaving the field calls
    /// UpdateVariable, which compares against the stored copy and saves only if something differs.
    /// </summary>
    private RenderFragment RenderKeyField(Variable variable) => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, () => UpdateVariable(variable)));
        builder.AddComponentParameter(2, "Value", variable.Key);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { variable.Key = value; }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Picks one of three chips from GetVariableValueType: Secret (warning colour, key icon),
    /// Dynamic (info colour, refresh icon) or Plain. The first two return early so exactly one chip
    /// is drawn.
    /// </summary>
    private RenderFragment RenderValueTypeChip(Variable variable) => builder =>
    {
        var valueType = GetVariableValueType(variable.Value);

        if (valueType == "Secret")
        {
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddComponentParameter(1, "Size", Size.Small);
            builder.AddComponentParameter(2, "Color", Color.Warning);
            builder.AddComponentParameter(3, "Icon", SolveliaIcons.Key);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "Secret")));
            builder.CloseComponent();
            return;
        }

        if (valueType == "Dynamic")
        {
            builder.OpenComponent<MudChip<string>>(6);
            builder.AddComponentParameter(7, "Size", Size.Small);
            builder.AddComponentParameter(8, "Color", Color.Info);
            builder.AddComponentParameter(9, "Icon", SolveliaIcons.Refresh);
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, "Dynamic")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudChip<string>>(12);
        builder.AddComponentParameter(13, "Size", Size.Small);
        builder.AddComponentParameter(14, "Color", Color.Default);
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Plain")));
        builder.CloseComponent();
    };

    /// <summary>
    /// Shared by display and edit modes; the editable flag decides whether the text field can
    /// change the value and commit on blur.
    /// </summary>
    private RenderFragment RenderValueField(Variable variable, bool editable) => builder =>
    {
        builder.OpenComponent<SolveliaStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Spacing", 1);
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(4, "Style", "width: 100%;");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
        {
            // Masks the value when the variable is flagged secret or its value starts with
            // "$secret:". For example, Secret false with value "$secret:db" still gives a password
            // field.
            var inputType = variable.Secret || variable.Value.StartsWith("$secret:") ? InputType.Password : InputType.Text;

            // Only the editable field wires ValueChanged and OnBlur; the read-only field has
            // neither, so it cannot change the variable.
            if (editable)
            {
                row.OpenComponent<MudTextField<string>>(6);
                row.AddComponentParameter(7, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, () => UpdateVariable(variable)));
                row.AddComponentParameter(8, "InputType", inputType);
                row.AddComponentParameter(9, "Style", "flex: 1;");
                row.AddComponentParameter(10, "Value", variable.Value);
                row.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { variable.Value = value; }));
                row.CloseComponent();
            }
            else
            {
                row.OpenComponent<MudTextField<string>>(12);
                row.AddComponentParameter(13, "Value", variable.Value);
                row.AddComponentParameter(14, "ReadOnly", true);
                row.AddComponentParameter(15, "InputType", inputType);
                row.AddComponentParameter(16, "Style", "flex: 1;");
                row.CloseComponent();
            }

            // The secret-picker button appears only when SecretManagerState exists and reports
            // IsAvailable; otherwise the value field fills the row alone.
            if (SecretManagerState?.IsAvailable ?? false)
            {
                row.OpenComponent<SolveliaIconButton>(17);
                row.AddComponentParameter(18, "Icon", SolveliaIcons.Key);
                row.AddComponentParameter(19, "Size", Size.Small);
                row.AddComponentParameter(20, "Tooltip", "Select from secret manager");
                row.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, () => OpenSecretPicker(variable)));
                row.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    private RenderFragment RenderSecretSwitch(Variable variable) => builder =>
    {
        builder.OpenComponent<SolveliaSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Value", variable.Secret);
        // Flipping the switch sets the flag and commits at once through UpdateVariable, without
        // waiting for the grid to commit.
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool isSecret) =>
        {
            variable.Secret = isSecret;
            UpdateVariable(variable);
        }));
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.CloseComponent();
    };

    /// <summary>
    /// Shared activator: the same vertical-dots button opens both the environment menu and each row
    /// menu.
    /// </summary>
    private RenderFragment RenderMenuActivator() => builder =>
    {
        builder.OpenComponent<SolveliaIconButton>(0);
        builder.AddComponentParameter(1, "Icon", SolveliaIcons.MoreVert);
        builder.AddComponentParameter(2, "Variant", Variant.Text);
        builder.AddComponentParameter(3, "Color", Color.Inherit);
        builder.CloseComponent();
    };

    /// <summary>
    /// Per-row menu with copy key, copy value and delete. Copying waits for the clipboard call to
    /// finish before showing the snackbar.
    /// </summary>
    private RenderFragment RenderVariableMenu(Variable variable) => builder =>
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "ListClass", "pa-1");
        builder.AddComponentParameter(3, "ActivatorContent", RenderMenuActivator());
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<MudMenuItem>(5);
            menu.AddComponentParameter(6, "Class", "rounded-lg");
            menu.AddComponentParameter(7, "Icon", SolveliaIcons.Copy);
            menu.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                await JsApiService.CopyToClipboardAsync(variable.Key);
                // The snackbar repeats the copied text itself.
                NotifyCopied(variable.Key);
            }));
            menu.AddComponentParameter(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "Copy Key")));
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(11);
            menu.AddComponentParameter(12, "Class", "rounded-lg");
            menu.AddComponentParameter(13, "Icon", SolveliaIcons.Copy);
            menu.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                await JsApiService.CopyToClipboardAsync(variable.Value);
                NotifyCopied(variable.Value);
            }));
            menu.AddComponentParameter(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Copy Value")));
            menu.CloseComponent();

            menu.OpenComponent<MudDivider>(17);
            menu.CloseComponent();

            menu.OpenComponent<MudMenuItem>(18);
            menu.AddComponentParameter(19, "Class", "rounded-lg");
            menu.AddComponentParameter(20, "Icon", SolveliaIcons.Delete);
            // Deleting goes through DeleteVariable, whose snackbar offers an undo that re-creates
            // the same Variable object.
            menu.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteVariable(variable)));
            menu.AddComponentParameter(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "Delete Variable")));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    };
    
    /// <summary>
    /// Determines the type of variable value for the indicator chip.
    /// </summary>
    private string GetVariableValueType(string value)
    {
        // Null or empty values count as Plain before any prefix check.
        if (string.IsNullOrEmpty(value))
            return "Plain";
        
        // The secret prefix is matched ignoring case, so "$SECRET:api" is also reported as Secret.
        // It is checked before the dynamic test, so a secret reference never shows as Dynamic.
        if (value.StartsWith("$secret:", StringComparison.OrdinalIgnoreCase))
            return "Secret";
        
        // Dynamic needs a leading '$' and a match through
        // DynamicVariableResolver.SupportedVariables.Contains. Any other value, including one that
        // starts with '$' but finds no match, falls through to Plain.
        if (value.StartsWith('$') && DynamicVariableResolver.SupportedVariables.Contains(value))
            return "Dynamic";
        
        return "Plain";
    }
    
    /// <summary>
    /// Opens the secret picker and waits for the dialog to close. Only a result that was not
    /// cancelled and carries a string changes the variable.
    /// </summary>
    private async Task OpenSecretPicker(Variable variable)
    {
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };
        
        var dialog = await DialogService.ShowAsync<SecretPickerDialog>("Select Secret", options);
        var result = await dialog.Result;
        
        if (!result.Canceled && result.Data is string secretReference)
        {
            // The chosen reference replaces the value and the secret flag is forced on, so the
            // field masks it. The change is then committed through the normal update path before
            // the snackbar confirms it.
            variable.Value = secretReference;
            variable.Secret = true;
            UpdateVariable(variable);
            Snackbar.Add($"Set '{variable.Key}' to use secret reference", MudBlazor.Severity.Success);
        }
    }

    /// <summary>
    /// Gathers the variables the preview should resolve and passes them to the dialog along with
    /// the active environment name.
    /// </summary>
    private async Task OpenVariablePreview()
    {
        // Global + active environment only
        var filteredVars = string.IsNullOrEmpty(AppState.ActiveEnvironment)
            ? VariableState.Variables.Where(v => v.Group == VariableGroups.SystemGroup).ToList()
            : VariableState.Variables.Where(v => v.Group == AppState.ActiveEnvironment || v.Group == VariableGroups.SystemGroup).ToList();
        
        // "Environment" may be null when none is active; the list passed is a new list built by
        // ToList, not VariableState's own collection.
        var parameters = new DialogParameters
        {
            { "Environment", AppState.ActiveEnvironment },
            { "Variables", filteredVars }
        };
        
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Medium
        };
        
        await DialogService.ShowAsync<VariablePreviewDialog>("Variable Preview", parameters, options);
    }
    
    /// <summary>
    /// Opens the syntax help dialog and waits for it; nothing is read back.
    /// </summary>
    private async Task OpenVariableHelp()
    {
        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Medium
        };
        
        await DialogService.ShowAsync<VariableHelpDialog>("Variable Help", options);
    }

    /// <summary>
    /// These subscriptions keep the panel in step with outside changes; Dispose must remove both,
    /// or the state objects would keep calling this component after it is gone.
    /// </summary>
    protected override void OnInitialized()
    {
        // Subscribe to state changes
        AppState.OnActiveEnvironmentChanged += HandleEnvironmentChanged;
        VariableState.StateChanged += HandleStateChanged;
    }

    /// <summary>
    /// Loads through InvokeAsync so LoadVariables, which calls StateHasChanged, runs on the
    /// renderer's dispatcher. The finally block clears the loading flag even if loading throws; the
    /// framework renders after this method's task completes, which swaps the spinner for the
    /// content.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _loading = true;

        try
        {
            await InvokeAsync(LoadVariables);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// The new name is not used; a redraw is enough because the toolbar and headers read
    /// AppState.ActiveEnvironment when they render.
    /// </summary>
    private void HandleEnvironmentChanged(string environment)
    {
        StateHasChanged();
    }

    /// <summary>
    /// Any change in VariableState reloads the environments and redraws, which is how adds, deletes
    /// and restores done elsewhere reach the grids.
    /// </summary>
    private void HandleStateChanged()
    {
        LoadVariables();
    }

    /// <summary>
    /// Takes the environment list from VariableState and asks for a redraw.
    /// </summary>
    private void LoadVariables()
    {
        Environments = VariableState.Environments;
        
        StateHasChanged();
    }

    /// <summary>
    /// Commits an edited variable only when needed. It looks up the stored variable by Id: if none
    /// exists the variable is saved as is; otherwise it is saved only when Key, Value, Secret or
    /// Group differs. For example, blurring a value field without typing leaves all four equal, so
    /// nothing is saved and no snackbar appears; changing Value from "a" to "b" saves and shows
    /// "Updated".
    /// </summary>
    private void VariableUpdated(Variable v)
    {
        var existingVariable = VariableState.Variables.FirstOrDefault(x => x.Id == v.Id);
        if (existingVariable is null)
        {
            VariableState.UpdateVariable(v);
            NotifyVariableUpdated(v);
        }
        else
        {
            if (existingVariable.Key != v.Key || 
                existingVariable.Value != v.Value || 
                existingVariable.Secret != v.Secret ||
                existingVariable.Group != v.Group)
            {
                VariableState.UpdateVariable(v);
                NotifyVariableUpdated(v);
            }
        }
    }

    /// <summary>
    /// Callers pass placeholder key and value. The isSecret default means callers that omit it
    /// create a non-secret variable.
    /// </summary>
    private void AddVariable(string group, string key, string value, bool isSecret = false)
    {
        // Default to Global if group is empty or null
        if (string.IsNullOrWhiteSpace(group))
        {
            group = VariableGroups.SystemGroup;
        }

        // A new Variable is built from the given fields and handed to VariableState; this method
        // does not notify, so any redraw comes from the StateChanged event.
        var variable = Variable.Create(key, value, isSecret, group);

        VariableState.CreateVariable(variable);
    }

    protected void NotifyCopied(string value)
    {
        Snackbar.Add($"Copied `{value}` to clipboard", MudBlazor.Severity.Info);
    }

    protected void NotifyVariableUpdated(Variable v)
    {
        Snackbar.Add($"Updated `{v.Key}` successfully", MudBlazor.Severity.Success);
    }

    /// <summary>
    /// The success snackbar carries an undo action that captures the deleted Variable, so undo can
    /// bring back the same object with its original Id and fields.
    /// </summary>
    protected void NotifyVariableDeleted(Variable v)
    {
        Snackbar.AddSuccessWithUndo(
            $"Deleted `{v.Key}` successfully",
            () => RestoreVariable(v));
    }

    /// <summary>
    /// Restores a deleted variable (used for undo).
    /// </summary>
    protected void RestoreVariable(Variable v)
    {
        VariableState.CreateVariable(v);
    }

    /// <summary>
    /// Single entry point for committing edits; every grid template and the secret picker go
    /// through it, so all of them share the change check in VariableUpdated.
    /// </summary>
    protected void UpdateVariable(Variable variable)
    {
        VariableUpdated(variable);
    }

    /// <summary>
    /// Deletes by Id first, then offers undo; the Variable object stays captured in the snackbar
    /// for RestoreVariable.
    /// </summary>
    protected void DeleteVariable(Variable variable)
    {
        VariableState.DeleteVariable(variable.Id);
        NotifyVariableDeleted(variable);
    }

    /// <summary>
    /// Renames an environment (group) for all variables in that group.
    /// </summary>
    private async Task RenameEnvironment(string currentName)
    {
        // The system group cannot be renamed; the user gets a warning and no dialog opens.
        if (currentName == VariableGroups.SystemGroup)
        {
            Snackbar.Add("Cannot rename the Global environment", MudBlazor.Severity.Warning);
            return;
        }

        var parameters = new DialogParameters
        {
            { "Label", "Environment name:" },
            { "Placeholder", currentName }
        };

        var options = new DialogOptions
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var dialog = await DialogService.ShowAsync<Shared.InputDialog>("Rename Environment", parameters, options);
        var result = await dialog.Result;

        // Accepts only a non-cancelled result that is a non-blank string and differs from the
        // current name; for example, re-entering "Dev" for "Dev" changes nothing.
        if (!result.Canceled && result.Data is string newName && !string.IsNullOrWhiteSpace(newName) && newName != currentName)
        {
            // Update all variables in this environment to the new name
            var variablesInEnv = VariableState.Variables.Where(v => v.Group == currentName).ToList();
            
            foreach (var variable in variablesInEnv)
            {
                // Each variable is saved on its own, so renaming an environment with 3 variables
                // makes 3 UpdateVariable calls.
                variable.Group = newName;
                VariableState.UpdateVariable(variable);
            }

            // Update active environment if it was renamed
            if (AppState.ActiveEnvironment == currentName)
            {
                AppState.ActiveEnvironment = newName;
            }

            Snackbar.Add($"Renamed environment '{currentName}' to '{newName}'", MudBlazor.Severity.Success,
                opts => { opts.SuccessIcon = SolveliaIcons.Environment; });
        }
    }

    /// <summary>
    /// Deletes an entire environment (group) and all its variables.
    /// </summary>
    private async Task DeleteEnvironment(string environmentName)
    {
        // The system group cannot be deleted; the user gets a warning and nothing is removed.
        if (environmentName == VariableGroups.SystemGroup)
        {
            Snackbar.Add("Cannot delete the Global environment", MudBlazor.Severity.Warning);
            return;
        }

        var variables = VariableState.Variables.Where(v => v.Group == environmentName).ToList();
        // An environment with no variables returns with no dialog and no message.
        if (variables.Count == 0)
            return;

        var confirm = await DialogService.ShowMessageBox(
            "Delete Environment",
            $"Are you sure you want to delete the '{environmentName}' environment? This will delete all {variables.Count} variable(s) in this environment. This cannot be undone.",
            yesText: "Delete",
            cancelText: "Cancel"
        );

        // The message box result is compared with true, so Cancel or closing the box without
        // choosing leaves everything as it was.
        if (confirm == true)
        {
            // Delete all variables in this environment
            var variableIds = variables.Select(v => v.Id).ToList();
            VariableState.DeleteVariables(variableIds);

            // Clear active environment if it was the one being deleted
            if (AppState.ActiveEnvironment == environmentName)
            {
                AppState.ActiveEnvironment = null;
            }

            Snackbar.Add($"Deleted environment '{environmentName}'", MudBlazor.Severity.Success,
                opts => { opts.SuccessIcon = SolveliaIcons.Environment; });
        }
    }

    /// <summary>
    /// Removes both handlers added in OnInitialized, so the state objects stop calling this
    /// component once it is removed.
    /// </summary>
    public void Dispose()
    {
        AppState.OnActiveEnvironmentChanged -= HandleEnvironmentChanged;
        VariableState.StateChanged -= HandleStateChanged;
    }
}
