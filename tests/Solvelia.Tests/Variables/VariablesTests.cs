/*
 * Tests for variables and environments: the side panel's edit, delete-with-undo, preview, help and
 * secret picker dialogs, the environment dropdown, and the substitution service's rules for
 * resolving {{name}} placeholders. Secrets come from a secrets.json file written into the test
 * data directory, and persistence is checked by building a fresh VariableState on the same folder.
 */
using Bunit;
using MudBlazor;
using Mythetech.Framework.Infrastructure;
using Solvelia.Components;
using Solvelia.Components.Services;
using Solvelia.Components.Variables;

namespace Solvelia.Tests.Variables;

public class VariablesTests
{
    private static void ClickIcon(IRenderedComponent<Solvelia.Components.MainLayout> layout, string tooltip) =>
        layout.WaitForAssertion(() => layout.FindComponents<Solvelia.Components.Shared.SolveliaIconButton>().First(b => b.Instance.Tooltip == tooltip).Find("button").Click());

    [Fact]
    public async Task The_panel_lists_environments_and_saves_an_edited_value()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<VariableState>();
        state.CreateVariable(Variable.Create("host", "one.example", false, VariableGroups.SystemGroup));
        state.CreateVariable(Variable.Create("token", "abc", true, "dev"));

        var panel = ctx.OpenSideItem("Variables");
        // Variables in the system group appear under the "Global" heading, next to the named
        // environment "dev".
        panel.WaitForAssertion(() => Assert.Contains("Global", panel.Markup));
        Assert.Contains("dev", panel.Markup);

        panel.WaitForAssertion(() => panel.FindAll("input").First(i => i.GetAttribute("value") == "one.example").Change("two.example"));
        // The value is saved only on Blur, after the Change, and the last assertion reloads it
        // from disk.
        panel.WaitForAssertion(() => panel.FindAll("input").First(i => i.GetAttribute("value") == "two.example").Blur());
        panel.WaitForAssertion(() => Assert.Equal("two.example", Assert.Single(state.Variables, v => v.Key == "host").Value));
        Assert.Equal("two.example", new VariableState(new AppDataFolder(ctx.DataDirectory)).Variables.Single(v => v.Key == "host").Value);
    }

    [Fact]
    public async Task Deleting_a_variable_from_its_menu_can_be_undone()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<VariableState>();
        var variable = Variable.Create("host", "one.example", false, VariableGroups.SystemGroup);
        state.CreateVariable(variable);
        var panel = ctx.OpenSideItem("Variables");

        panel.WaitForAssertion(() => panel.FindAll("tbody .mud-menu-activator").Last().Click());
        panel.WaitForAssertion(() => panel.FindAll(".mud-popover-open .mud-menu-item").Single(i => i.TextContent.Contains("Delete Variable")).Click());
        panel.WaitForAssertion(() => Assert.Empty(state.Variables));

        // The snackbar's action button undoes the delete and restores the same variable, with the
        // same Id.
        panel.WaitForAssertion(() => panel.Find(".mud-snackbar-action-button").Click());
        Assert.Equal(variable.Id, Assert.Single(state.Variables).Id);
    }

    [Fact]
    public async Task The_preview_from_the_panel_shows_resolved_values_and_hides_secrets_until_asked()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<VariableState>();
        state.CreateVariable(Variable.Create("id", "$guid", false, VariableGroups.SystemGroup));
        state.CreateVariable(Variable.Create("token", "s3cret", true, VariableGroups.SystemGroup));
        state.CreateVariable(Variable.Create("host", "dev.example", false, "dev"));
        state.CreateVariable(Variable.Create("other", "prod.example", false, "prod"));
        ctx.Get<SolveliaAppState>().ActiveEnvironment = "dev";
        var layout = ctx.OpenSideItem("Variables");

        layout.WaitForAssertion(() => layout.FindComponents<Solvelia.Components.Shared.SolveliaIconButton>()
            .Single(b => b.Instance.Tooltip == "Preview resolved variables").Find("button").Click());

        // The secret variable is shown as its {{token}} placeholder, and its value stays hidden
        // until the checkbox is ticked.
        layout.WaitForAssertion(() => Assert.Contains("{{token}}", layout.Find(".mud-dialog").InnerHtml));
        var dialog = layout.Find(".mud-dialog");
        Assert.DoesNotContain("s3cret", dialog.InnerHtml);
        // The $guid value is shown resolved, which the start of the GUID pattern confirms.
        Assert.Matches("[0-9a-f]{8}-[0-9a-f]{4}-", dialog.InnerHtml);
        Assert.Contains("dev.example", dialog.InnerHtml);
        Assert.Contains("OK", dialog.QuerySelectorAll(".mud-chip").Select(c => c.TextContent.Trim()));
        // Only the active "dev" environment and Global are resolved, so the "prod" value must not
        // appear.
        Assert.DoesNotContain("prod.example", dialog.InnerHtml);
        layout.WaitForAssertion(() => layout.Find(".mud-dialog input[type=checkbox]").Change(true));
        layout.WaitForAssertion(() => Assert.Contains("s3cret", layout.Find(".mud-dialog").InnerHtml));
    }

    [Fact]
    public async Task Add_environment_from_the_tools_menu_takes_one_click_on_ok()
    {
        await using var ctx = new SolveliaTestContext();
        var layout = ctx.RenderLayout();

        SolveliaTestContext.ClickMenu(layout, "Tools", "Variables", "Add Environment");
        // Only Input is fired, with no Change, and one OK click must still create the environment
        // as a variable group.
        layout.WaitForAssertion(() => layout.Find(".mud-dialog input").Input("staging"));
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog-actions button").Single(b => b.TextContent.Trim() == "OK").Click());

        layout.WaitForAssertion(() => Assert.Contains(ctx.Get<VariableState>().Variables, v => v.Group == "staging"));
    }

    [Fact]
    public async Task The_help_lists_every_supported_dynamic_variable()
    {
        await using var ctx = new SolveliaTestContext();
        var panel = ctx.OpenSideItem("Variables");
        ClickIcon(panel, "Variable syntax help");
        panel.WaitForAssertion(() => Assert.Contains("{{$guid}}", panel.Find(".mud-dialog").InnerHtml));
        // Every name in SupportedVariables must appear in the help as {{name}}, so a new dynamic
        // variable fails this test until the help lists it.
        foreach (var name in DynamicVariableResolver.SupportedVariables)
            Assert.Contains("{{" + name + "}}", panel.Find(".mud-dialog").InnerHtml);
    }

    [Fact]
    public async Task The_secret_picker_searches_the_manager_and_returns_a_reference()
    {
        await using var ctx = new SolveliaTestContext();
        File.WriteAllText(Path.Combine(ctx.DataDirectory, "secrets.json"),
            """[{"key":"db-pass","name":"Database","value":"x"},{"key":"api-key","name":"API","value":"y"}]""");
        var state = ctx.Get<VariableState>();
        state.CreateVariable(Variable.Create("password", "plain", false, VariableGroups.SystemGroup));
        var panel = ctx.OpenSideItem("Variables");
        ClickIcon(panel, "Select from secret manager");

        panel.WaitForAssertion(() => Assert.Contains("api-key", panel.Find(".mud-dialog").InnerHtml));
        // "datab" matches no key, and matches the name "Database" only when case is ignored, so
        // api-key must drop out of the list.
        panel.WaitForAssertion(() => panel.Find(".mud-dialog input[type=text]").Input("datab"));
        panel.WaitForAssertion(() => Assert.DoesNotContain("api-key", panel.Find(".mud-dialog").InnerHtml));
        panel.WaitForAssertion(() => panel.FindAll(".mud-dialog .mud-list-item").Single(e => e.TextContent.Contains("db-pass")).Click());
        panel.WaitForAssertion(() => panel.FindAll(".mud-dialog-actions button").Last().Click());

        // Picking a secret turns the only variable into a "$secret:" reference to the chosen key
        // and marks it as secret.
        panel.WaitForAssertion(() => Assert.Equal(("$secret:db-pass", true), (state.Variables.Single().Value, state.Variables.Single().Secret)));
    }

    [Fact]
    public async Task The_environment_dropdown_sets_the_active_environment()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<VariableState>().CreateVariable(Variable.Create("Key", "Value", false, "staging"));
        var page = ctx.RenderLayout(typeof(Solvelia.Components.Http.RequestsPage));
        page.WaitForAssertion(() => page.FindComponent<EnvironmentDropdown>());
        var dropdown = page.FindComponent<EnvironmentDropdown>();

        await dropdown.FindComponent<MudSelect<string>>().InvokeAsync(() => dropdown.FindComponent<MudSelect<string>>().Instance.SelectOption("staging"));
        Assert.Equal("staging", ctx.Get<SolveliaAppState>().ActiveEnvironment);
    }

    [Fact]
    public async Task Substitution_follows_the_environment_global_secret_and_dynamic_rules()
    {
        await using var ctx = new SolveliaTestContext();
        File.WriteAllText(Path.Combine(ctx.DataDirectory, "secrets.json"), """[{"key":"pw","value":"hunter2"}]""");
        var state = ctx.Get<VariableState>();
        state.CreateVariable(Variable.Create("host", "global.example", false, VariableGroups.SystemGroup));
        state.CreateVariable(Variable.Create("user", "admin", false, VariableGroups.SystemGroup));
        // HOST in "dev" overrides the global host even though the case differs, so key matching
        // ignores case.
        state.CreateVariable(Variable.Create("HOST", "dev.example", false, "dev"));
        state.CreateVariable(Variable.Create("other", "only-staging", false, "staging"));
        state.CreateVariable(Variable.Create("password", "$secret:pw", false, VariableGroups.SystemGroup));
        state.CreateVariable(Variable.Create("missing", "$secret:nope", false, VariableGroups.SystemGroup));
        state.CreateVariable(Variable.Create("id", "$guid", false, VariableGroups.SystemGroup));
        var service = ctx.Get<IVariableSubstitutionService>();

        Assert.Equal("dev.example/admin", (await service.SubstituteVariablesAsync("{{host}}/{{user}}", "dev", false)).Value);
        // With no environment, variables that exist only in "staging" and unknown names are left
        // as they are.
        Assert.Equal("global.example {{other}} {{unknown}}", (await service.SubstituteVariablesAsync("{{host}} {{other}} {{unknown}}", null, false)).Value);

        var secret = await service.SubstituteVariablesAsync("{{password}}", null, false);
        Assert.Equal("hunter2", secret.Value);
        Assert.True(secret.HasSecrets);
        // With masking on, a resolved secret becomes eight asterisks.
        Assert.Equal("********", (await service.SubstituteVariablesAsync("{{password}}", null, true)).Value);

        var failed = await service.SubstituteVariablesAsync("{{missing}}", null, false);
        Assert.True(failed.HasErrors);
        // A secret reference to a missing key sets HasErrors and keeps the placeholder unchanged.
        Assert.Equal("{{missing}}", failed.Value);

        var first = (await service.SubstituteVariablesAsync("{{id}} {{$guid}}", null, false)).Value.Split(' ');
        var second = (await service.SubstituteVariablesAsync("{{id}} {{$guid}}", null, false)).Value.Split(' ');
        Assert.All(first.Concat(second), v => Assert.True(Guid.TryParse(v, out _)));
        // Both calls resolve the $guid variable and the direct {{$guid}} to new GUIDs each time,
        // so all four values are distinct.
        Assert.Equal(4, first.Concat(second).Distinct().Count());
    }
}
