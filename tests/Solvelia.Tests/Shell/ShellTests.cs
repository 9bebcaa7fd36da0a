/*
 * Tests for the main window shell, driven through the side strip and the File and Tools menus.
 * They cover panel toggling, collection and history actions, saving and importing request and
 * response files, importing collections from three outside formats, HAR export, keeping the active
 * environment across restarts, and the colour mode and about dialogs. Files are written to and
 * read from the test data directory, and menu paths are clicked through the shared ClickMenu
 * helper.
 */
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.Components;
using Solvelia.Components.Collections;
using Solvelia.Components.History;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Infrastructure;

namespace Solvelia.Tests.Shell;

public class ShellTests
{
    private static IRenderedComponent<MainLayout> RenderLayout(SolveliaTestContext ctx) => ctx.RenderLayout();

    private static void ClickMenu(IRenderedComponent<MainLayout> layout, params string[] path) => SolveliaTestContext.ClickMenu(layout, path);

    private static void TypeInDialog(IRenderedComponent<MainLayout> layout, string text, string button)
    {
        // Both Input and Change are fired, so the value reaches the dialog whether its field binds
        // on input or on change.
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog input, .mud-dialog textarea").Last().Input(text));
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog input, .mud-dialog textarea").Last().Change(text));
        layout.WaitForAssertion(() =>
        {
            var target = layout.FindAll(".mud-dialog .mud-dialog-actions button").Last(b => b.TextContent.Trim() == button);
            // The button is asserted enabled before the click, so WaitForAssertion keeps retrying
            // until the dialog's validation has taken the typed text.
            Assert.False(target.HasAttribute("disabled"));
            target.Click();
        });
    }

    [Fact]
    public async Task A_side_item_opens_its_panel_and_closes_it_on_a_second_click()
    {
        await using var ctx = new SolveliaTestContext();
        var layout = RenderLayout(ctx);

        layout.WaitForAssertion(() => layout.FindAll(".app-context-panel button[aria-label=History]").Single().Click());
        layout.WaitForAssertion(() => Assert.Single(layout.FindComponents<HistoryPanel>()));
        // A second click on the same side item closes the sidebar instead of switching panels.
        Assert.True(ctx.Get<SolveliaAppState>().SideBarOpen);
        layout.WaitForAssertion(() => layout.FindAll(".app-context-panel button[aria-label=History]").Single().Click());
        layout.WaitForAssertion(() => Assert.False(ctx.Get<SolveliaAppState>().SideBarOpen));
    }

    [Fact]
    public async Task Tools_menu_items_create_a_collection_and_clear_history()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<IHistoryService>().AddRecord(new HistoryRecord { RequestUri = "http://h/" });
        var layout = RenderLayout(ctx);

        ClickMenu(layout, "Tools", "Collections", "Create new");
        layout.WaitForAssertion(() => Assert.Equal("Untitled", Assert.Single(ctx.Get<ICollectionsService>().GetCollections()).Name));

        ClickMenu(layout, "Tools", "History", "Clear");
        // Clearing history needs confirmation, and the last dialog button confirms.
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog .mud-dialog-actions button").Last().Click());
        layout.WaitForAssertion(() => Assert.Empty(ctx.Get<IHistoryService>().GetHistory()!));
    }

    [Fact]
    public async Task Save_request_writes_a_file_that_import_request_opens_in_a_new_tab()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<SolveliaAppState>();
        var tab = new SolveliaNetworkRequest { Request = new HttpRequest { Method = System.Net.Http.HttpMethod.Put, RequestUri = "http://h/x", BodyType = RequestBodyType.MultipartFormData, FormData = new() { ["f"] = "1" } } };
        state.AddNetworkRequest(tab);
        state.SetActive(tab.Id);
        var layout = RenderLayout(ctx);
        var file = Path.Combine(ctx.DataDirectory, "saved.json");

        ClickMenu(layout, "File", "Save Request");
        TypeInDialog(layout, file, "OK");
        await SolveliaTestContext.WaitUntil(() => File.Exists(file));
        // The body type is saved as the string "multipart-form-data", not as an enum number, and
        // importing the file must map it back.
        Assert.Equal("multipart-form-data", JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("BodyType").GetString());

        ClickMenu(layout, "File", "Import Request");
        TypeInDialog(layout, file, "Open");
        // Importing opens the file in a second tab that becomes active. Method, address and body
        // type must match the saved tab.
        await SolveliaTestContext.WaitUntil(() => state.NetworkRequests.Count == 2 && state.Active != tab);
        Assert.Equal(("PUT", "http://h/x", RequestBodyType.MultipartFormData), (state.Active!.Request.Method!.Method, state.Active.Request.RequestUri, state.Active.Request.BodyType));
    }

    [Fact]
    public async Task Save_response_writes_the_response_to_a_file_in_the_exports_folder()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<SolveliaAppState>();
        var tab = new SolveliaNetworkRequest { Response = new RequestResult { HttpStatusCode = System.Net.HttpStatusCode.Accepted, ResponseText = "done" } };
        state.AddNetworkRequest(tab);
        state.SetActive(tab.Id);
        var layout = RenderLayout(ctx);

        ClickMenu(layout, "File", "Save Response");
        TypeInDialog(layout, "answer", "OK");
        // Only the name "answer" is typed, and the file is expected as answer.json under the
        // exports folder.
        var file = Path.Combine(ctx.DataDirectory, "exports", "answer.json");
        await SolveliaTestContext.WaitUntil(() => File.Exists(file));
        Assert.Equal("done", JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("ResponseText").GetString());
    }

    [Fact]
    public async Task A_postman_collection_is_reviewed_and_saved()
    {
        await using var ctx = new SolveliaTestContext();
        var file = Path.Combine(ctx.DataDirectory, "postman.json");
        File.WriteAllText(file, """
            {"info":{"name":"Shop","schema":"https://schema.getpostman.com/json/collection/v2.1.0/collection.json"},
             "item":[{"name":"Orders","item":[
                {"name":"List","request":{"method":"GET","url":{"raw":"https://shop.example/orders"},"header":[{"key":"Accept","value":"application/json"},{"key":"Off","value":"x","disabled":true}]}},
                {"name":"Create","request":{"method":"POST","url":"https://shop.example/orders","body":{"mode":"urlencoded","urlencoded":[{"key":"item","value":"pen"},{"key":"item","value":"ink"}]}}}]},
              {"name":"Upload","request":{"method":"POST","url":"https://shop.example/files","body":{"mode":"formdata","formdata":[{"key":"file","value":"old"},{"key":"file","type":"file","src":"/tmp/a.png"}]}}}]}
            """);
        var layout = RenderLayout(ctx);

        ClickMenu(layout, "Tools", "Collections", "Import from", "Postman Collection");
        TypeInDialog(layout, file, "Open");
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog .mud-dialog-actions button").Last(b => b.TextContent.Contains("Save")).Click());

        await SolveliaTestContext.WaitUntil(() => ctx.Get<ICollectionsService>().GetCollections().Count == 1);
        var collection = ctx.Get<ICollectionsService>().GetCollections().Single();
        Assert.Equal("Shop", collection.Name);
        Assert.Equal(["GET https://shop.example/orders", "POST https://shop.example/orders", "POST https://shop.example/files"], collection.Requests.Select(r => $"{r.Method} {r.RequestUri}"));
        // The header marked disabled is dropped, leaving only Accept.
        Assert.Equal([new("Accept", "application/json")], collection.Requests[0].Headers);
        // urlencoded bodies map to the FormData body type. The key "item" appears twice and the
        // later value "ink" is kept.
        Assert.Equal(("ink", RequestBodyType.FormData), (collection.Requests[1].FormData["item"], collection.Requests[1].BodyType));
        // A form-data entry of type file becomes "@" followed by its src path, and it replaces the
        // earlier text value under the same key.
        Assert.Equal("@/tmp/a.png", collection.Requests[2].FormData["file"]);
    }

    [Fact]
    public async Task Bruno_files_of_one_folder_become_one_collection()
    {
        await using var ctx = new SolveliaTestContext();
        var folder = Directory.CreateDirectory(Path.Combine(ctx.DataDirectory, "Pets")).FullName;
        File.WriteAllText(Path.Combine(folder, "list.bru"), "meta {\n  name: List pets\n  type: http\n}\n\nget {\n  url: https://pets.example/pets?x=1\n  body: none\n}\n\nheaders {\n  Accept: application/json\n  ~X-Off: 1\n}\n");
        File.WriteAllText(Path.Combine(folder, "add.bru"), "meta {\n  name: Add pet\n}\n\npost {\n  url: https://pets.example/pets\n}\n\nbody:json {\n  {\n    \"name\": \"Rex\"\n  }\n}\n");
        var layout = RenderLayout(ctx);

        ClickMenu(layout, "Tools", "Collections", "Import from", "Bruno Collection");
        // Both file paths go into one dialog field, separated by a newline. Files from one folder
        // become one collection named after that folder.
        TypeInDialog(layout, Path.Combine(folder, "list.bru") + "\n" + Path.Combine(folder, "add.bru"), "Open");
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog .mud-dialog-actions button").Last(b => b.TextContent.Contains("Save")).Click());

        await SolveliaTestContext.WaitUntil(() => ctx.Get<ICollectionsService>().GetCollections().Count == 1);
        var collection = ctx.Get<ICollectionsService>().GetCollections().Single();
        Assert.Equal("Pets", collection.Name);
        Assert.Equal("GET https://pets.example/pets?x=1", $"{collection.Requests[0].Method} {collection.Requests[0].RequestUri}");
        // The header written with a leading ~ is dropped.
        Assert.Equal([new("Accept", "application/json")], collection.Requests[0].Headers);
        // The body:json block is kept as a raw body with its outer two-space indent removed.
        Assert.Equal("{\n  \"name\": \"Rex\"\n}", collection.Requests[1].RawBody);
        Assert.Equal(RequestBodyType.Raw, collection.Requests[1].BodyType);
    }

    [Fact]
    public async Task An_openapi_document_imported_from_the_tools_menu_is_saved_as_a_collection()
    {
        await using var ctx = new SolveliaTestContext();
        await using var server = await EchoServer.StartAsync(new()
        {
            ["/openapi.json"] = """{"openapi":"3.0.1","info":{"title":"Shop","version":"1"},"paths":{"/orders":{"get":{"responses":{"200":{"description":"ok"}}}}}}""",
        });
        var layout = RenderLayout(ctx);

        ClickMenu(layout, "Tools", "Collections", "Import from", "OpenAPI");
        // The OpenAPI document is served by a local EchoServer. The dialog's Url field takes its
        // address, and the request URIs are built on that same base URL.
        layout.WaitForAssertion(() => layout.Find(".mud-dialog input[placeholder=Url]").Change(server.BaseUrl + "/openapi.json"));
        layout.WaitForAssertion(() =>
        {
            var import = layout.FindAll(".mud-dialog .mud-dialog-actions button").Last();
            Assert.False(import.HasAttribute("disabled"));
            import.Click();
        });
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog .mud-dialog-actions button").Single(b => b.TextContent.Trim() == "Save").Click());

        await SolveliaTestContext.WaitUntil(() => ctx.Get<ICollectionsService>().GetCollections().Count == 1);
        var collection = ctx.Get<ICollectionsService>().GetCollections().Single();
        Assert.Equal("Shop", collection.Name);
        Assert.Equal("GET " + server.BaseUrl + "/orders", $"{collection.Requests[0].Method} {collection.Requests[0].RequestUri}");
    }

    [Fact]
    public async Task The_last_request_is_exported_as_har()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<SolveliaAppState>();
        var tab = new SolveliaNetworkRequest { Request = new HttpRequest { RequestUri = "http://h/a?x=1" }, Response = new RequestResult { HttpStatusCode = System.Net.HttpStatusCode.OK, ResponseText = "ok" } };
        state.AddNetworkRequest(tab);
        state.SetActive(tab.Id);
        var layout = RenderLayout(ctx);

        ClickMenu(layout, "Tools", "History", "Export last request as HAR");
        // The HAR text is read from the textarea's value attribute, with its text content as the
        // fallback.
        layout.WaitForAssertion(() => Assert.Contains("\"url\": \"http://h/a?x=1\"", layout.Find(".mud-dialog textarea").GetAttribute("value") ?? layout.Find(".mud-dialog textarea").TextContent));
    }

    [Fact]
    public async Task The_last_environment_is_restored_at_start_and_each_switch_is_saved()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<Solvelia.Components.Variables.VariableState>().CreateVariable(Solvelia.Components.Variables.Variable.Create("k", "v", false, "dev"));
        var settings = ctx.Get<Solvelia.Components.Settings.SettingsState>();
        settings.LastActiveEnvironment = "dev";
        var state = ctx.Get<SolveliaAppState>();

        var layout = RenderLayout(ctx);

        // At layout start the saved LastActiveEnvironment "dev" becomes the active one. The
        // variable in "dev" makes that environment exist.
        await SolveliaTestContext.WaitUntil(() => state.ActiveEnvironment == "dev");
        await layout.InvokeAsync(() => state.ActiveEnvironment = "Global");
        // Setting ActiveEnvironment writes LastActiveEnvironment right away, so no wait is needed
        // before this assertion.
        Assert.Equal("Global", settings.LastActiveEnvironment);
    }

    [Fact]
    public async Task Colour_mode_and_the_about_dialog_work_from_the_side_strip()
    {
        await using var ctx = new SolveliaTestContext();
        var layout = RenderLayout(ctx);
        var state = ctx.Get<SolveliaAppState>();

        // The last menu in the side strip holds the colour mode toggles, and the one with value
        // "dark" switches on dark mode.
        layout.WaitForAssertion(() => layout.FindAll(".app-context-panel .mud-menu .mud-menu-activator").Last().Click());
        layout.WaitForAssertion(() => layout.FindComponents<Solvelia.Components.AppContextPanel.ToggleIcon>()
            .Single(t => t.Instance.Value == "dark").Find(".mud-toggle-item").Click());
        layout.WaitForAssertion(() => Assert.True(state.IsDarkMode));

        layout.WaitForAssertion(() => layout.FindAll(".app-context-panel > button, .app-context-panel .mud-icon-button")[0].Click());
        layout.WaitForAssertion(() => layout.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Source").Click());
        // The about dialog's Source button calls the JS function "open" with the configured
        // GitHubUrl.
        layout.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations.ToList(), i => i.Identifier == "open"
            && i.Arguments.Contains(ctx.Get<Solvelia.Components.Configuration.AppConfiguration>().GitHubUrl)));
    }
}
