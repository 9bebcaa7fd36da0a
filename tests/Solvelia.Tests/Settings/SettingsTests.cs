/*
 * Tests for the settings dialog, opened the way a user opens it from the side strip. They cover
 * the Cancel and Done behaviour, the default HTTP method and the default environment editors, and
 * a keyboard shortcut listed in the Keyboard section. Persistence is checked by building a
 * separate JsonSettingsProvider on the test's data directory and reading the settings back from
 * disk.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components;
using Solvelia.Components.Infrastructure.Keyboard;
using Solvelia.Components.SessionStats;
using Solvelia.Components.Settings;
using Solvelia.Components.Variables;

namespace Solvelia.Tests.Settings;

public class SettingsTests
{
    /// <summary>Opens the settings dialog from the side strip's Settings button (the one above the drawer toggle).</summary>
    private static IRenderedComponent<MainLayout> OpenDialog(SolveliaTestContext ctx, IRenderedComponent<MainLayout>? layout = null)
    {
        layout ??= ctx.RenderLayout();
        // [^2] picks the second-to-last icon button in the side strip, which is the Settings
        // button. Adding or reordering strip buttons changes this index.
        layout.WaitForAssertion(() => layout.FindAll(".app-context-panel .mud-icon-button")[^2].Click());
        layout.WaitForAssertion(() => layout.Find(".mf-settings-dialog"));
        return layout;
    }

    private static void ToggleSessionStats(IRenderedComponent<MainLayout> dialogs) =>
        dialogs.WaitForAssertion(() => dialogs.Find("#section-SessionStats input[type=checkbox]").Change(false));

    [Fact]
    public async Task Done_saves_a_setting_and_notifies_while_cancel_drops_it()
    {
        await using var ctx = new SolveliaTestContext();
        var settingsState = ctx.Get<SettingsState>();
        var changes = 0;
        settingsState.SettingsChanged += _ => changes++;

        var dialogs = OpenDialog(ctx);
        ToggleSessionStats(dialogs);
        // Cancel must leave the setting unchanged and raise no SettingsChanged event.
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Contains("Cancel")).Click());
        Assert.True(ctx.Get<SessionStatsSettings>().ShowSessionStats);
        Assert.Equal(0, changes);

        // The dialog must be fully closed before it is opened again, or OpenDialog could find the
        // old instance.
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".mf-settings-dialog")));
        OpenDialog(ctx, dialogs);
        ToggleSessionStats(dialogs);
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Contains("Done")).Click());
        // Done raises SettingsChanged once. The value is then checked both in memory and on disk.
        await SolveliaTestContext.WaitUntil(() => changes == 1);
        Assert.False(ctx.Get<SessionStatsSettings>().ShowSessionStats);
        Assert.False(new JsonSettingsProvider(new AppDataFolder(ctx.DataDirectory),
            [new SettingsRegistration(typeof(SessionStatsSettings))]).GetSettings<SessionStatsSettings>()!.ShowSessionStats);
    }

    [Fact]
    public async Task The_default_method_is_chosen_among_the_dropdown_methods_and_taken_by_a_new_tab()
    {
        await using var ctx = new SolveliaTestContext();
        var layout = OpenDialog(ctx, ctx.RenderLayout(typeof(Solvelia.Components.Http.RequestsPage)));

        layout.WaitForAssertion(() => layout.FindComponent<Mythetech.Framework.Components.Settings.SettingsPanel>());
        // The select is found as the one listing PATCH, because the settings panel holds other
        // string selects too.
        var select = layout.FindComponent<Mythetech.Framework.Components.Settings.SettingsPanel>().FindComponents<MudSelect<string>>().Single(s => s.FindComponents<MudSelectItem<string>>().Any(i => i.Instance.Value == "PATCH"));
        Assert.Equal(["GET", "POST", "PUT", "DELETE", "PATCH", "OPTIONS", "HEAD"], select.FindComponents<MudSelectItem<string>>().Select(i => i.Instance.Value));
        await select.InvokeAsync(() => select.Instance.SelectOption("PATCH"));
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Contains("Done")).Click());

        // This button opens a new request tab. Two tabs are expected, so the layout must already
        // have one, and the new active tab must take the saved default method.
        layout.WaitForAssertion(() => layout.Find("button.icon-btn-sm").Click());
        var state = ctx.Get<Solvelia.Components.SolveliaAppState>();
        await SolveliaTestContext.WaitUntil(() => state.NetworkRequests.Count == 2);
        Assert.Equal("PATCH", state.Active!.Request.Method!.Method);
    }

    [Fact]
    public async Task The_default_environment_editor_lists_environments_and_saves_the_choice()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<VariableState>().CreateVariable(Variable.Create("Key", "Value", false, "staging"));
        var dialogs = OpenDialog(ctx);

        var editor = dialogs.FindComponent<Solvelia.Components.Settings.Editors.EnvironmentSelectEditor>();
        var select = editor.FindComponent<MudSelect<string>>();
        // The "None" choice has a null value, which the projection shows as "None". Global comes
        // next, then each environment found in the variables, here only staging.
        Assert.Equal(["None", "Global", "staging"], select.FindComponents<MudSelectItem<string>>().Select(i => i.Instance.Value ?? "None"));
        await select.InvokeAsync(() => select.Instance.SelectOption("staging"));
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Contains("Done")).Click());

        // Choosing a default environment also sets LastActiveEnvironment. Both it and the saved
        // DefaultEnvironment are polled, because Done applies them asynchronously.
        await SolveliaTestContext.WaitUntil(() => ctx.Get<SettingsState>().LastActiveEnvironment == "staging");
        await SolveliaTestContext.WaitUntil(() => new JsonSettingsProvider(new AppDataFolder(ctx.DataDirectory),
            [new SettingsRegistration(typeof(EnvironmentSettings))]).GetSettings<EnvironmentSettings>()!.DefaultEnvironment == "staging");
    }

    [Fact]
    public async Task A_shortcut_raises_its_callback_and_is_listed_in_the_keyboard_section()
    {
        await using var ctx = new SolveliaTestContext();
        var layout = ctx.RenderLayout();
        var keys = ctx.Get<IKeyCodeService>();

        // The layout registers exactly one key listener. Ctrl+V must not open the Variables panel,
        // while Alt+Shift+V must.
        await keys.Listeners.Single().OnKeyDownAsync(new FluentKeyCodeEventArgs { KeyCode = 'V', CtrlKey = true });
        Assert.Empty(layout.FindComponents<VariablesPanel>());
        await keys.Listeners.Single().OnKeyDownAsync(new FluentKeyCodeEventArgs { KeyCode = 'V', ShiftKey = true, AltKey = true });
        layout.WaitForAssertion(() => Assert.Single(layout.FindComponents<VariablesPanel>()));

        var dialogs = OpenDialog(ctx, layout);
        dialogs.WaitForAssertion(() => Assert.Contains("Alt + Shift + V", dialogs.Find("#section-Keyboard").TextContent));
    }
}
