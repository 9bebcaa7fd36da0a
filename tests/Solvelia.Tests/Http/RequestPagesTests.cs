/*
 * UI tests of the request page and its side panels, rendered through SolveliaTestContext with
 * bUnit. Most tests seed SolveliaAppState with a tab or settings before RenderLayout, then drive
 * clicks, inputs and view switches and read the results back from the shared state objects. Monaco
 * editor calls are JS interop invocations, so editor behaviour is checked by counting or matching
 * recorded calls. WaitForAssertion and WaitUntil are used throughout because rendering and sending
 * finish asynchronously.
 */
using Bunit;
using MudBlazor;
using Mythetech.Framework.Infrastructure.Settings;
using Solvelia.Components;
using Solvelia.Components.History;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.SessionStats;
using Solvelia.Components.Settings;
using Solvelia.Components.Shared;

namespace Solvelia.Tests.Http;

public class RequestPagesTests
{
    [Fact]
    public async Task A_request_typed_on_the_home_page_is_sent_and_its_response_shown()
    {
        await using var ctx = new SolveliaTestContext();
        await using var server = await EchoServer.StartAsync();
        // A tab is added before rendering so the page has an active request to type into.
        ctx.Get<SolveliaAppState>().AddNetworkRequest(new SolveliaNetworkRequest());
        var page = ctx.RenderLayout(typeof(RequestsPage));

        page.WaitForAssertion(() => page.Find("input.tokenized-input").Input(server.BaseUrl + "/hello?status=202"));
        page.WaitForAssertion(() => page.FindAll("button.send-request-button").Single().Click());

        // The send goes over real HTTP to the echo server, so the status chip gets a longer wait
        // of 10 seconds.
        page.WaitForAssertion(() => Assert.Contains("202", page.Find(".solvelia-metric-chip").TextContent), TimeSpan.FromSeconds(10));
        var active = ctx.Get<SolveliaAppState>().Active!;
        Assert.Contains("/hello", active.DisplayText);
        // The button text returns to Send once the request completes.
        page.WaitForAssertion(() => Assert.Equal("Send", page.Find("button.send-request-button").TextContent.Trim()));
    }

    [Fact]
    public async Task New_tabs_take_the_default_method_and_can_be_duplicated_and_closed()
    {
        await using var ctx = new SolveliaTestContext();
        // The default method is set before the page renders, so every tab created afterwards
        // should start as POST.
        ctx.Get<ISettingsProvider>().GetSettings<RequestSettings>()!.DefaultHttpMethod = RequestMethod.POST;
        var state = ctx.Get<SolveliaAppState>();
        var tabs = ctx.RenderLayout(typeof(RequestsPage));
        // With no tabs seeded, the page creates one on render.
        await SolveliaTestContext.WaitUntil(() => state.NetworkRequests.Count == 1);

        // The small icon button adds a second tab, which becomes active.
        tabs.WaitForAssertion(() => tabs.Find("button.icon-btn-sm").Click());
        tabs.WaitForAssertion(() => Assert.Equal(2, state.NetworkRequests.Count));
        Assert.Equal("POST", state.Active!.Request.Method!.Method);

        var second = state.Active;
        // A right click (Button = 2) on the second tab's menu opens its context menu, which offers
        // Duplicate.
        tabs.WaitForAssertion(() => tabs.FindAll(".mud-tab .mud-menu")[1].ContextMenu(new Microsoft.AspNetCore.Components.Web.MouseEventArgs { Button = 2 }));
        tabs.WaitForAssertion(() => tabs.FindAll(".mud-popover-open .mud-menu-item").Single(i => i.TextContent.Contains("Duplicate")).Click());
        // The duplicate becomes a third tab and takes focus, so the active id must differ from the
        // second tab's.
        await SolveliaTestContext.WaitUntil(() => state.NetworkRequests.Count == 3 && state.Active!.Id != second!.Id);
        Assert.Equal("POST", state.Active.Request.Method!.Method);

        // Closing a background tab keeps the active one.
        var activePanel = () => tabs.FindComponent<MudDynamicTabs>().Instance.ActivePanel!.ID;
        tabs.WaitForAssertion(() => Assert.Equal(state.Active.Id, activePanel()));
        tabs.WaitForAssertion(() => tabs.FindAll(".mud-tab")[1].Click());
        tabs.WaitForAssertion(() => Assert.Equal(second!.Id, activePanel()));
        Assert.Same(second, state.Active);
        // The first close button belongs to the background first tab, so closing it must leave the
        // second tab active.
        tabs.WaitForAssertion(() => tabs.FindAll(".mud-tab .mud-tabs-panel-header button")[0].Click());
        await SolveliaTestContext.WaitUntil(() => state.NetworkRequests.Count == 2);
        tabs.WaitForAssertion(() => Assert.Equal(second!.Id, activePanel()));
        Assert.Same(second, state.Active);

        var remaining = state.NetworkRequests.ToList();
        // One click on the first close button for each remaining tab closes them all. The page
        // then keeps exactly one tab, and it must be a new one that is not among the closed ones.
        foreach (var _ in remaining)
            tabs.WaitForAssertion(() => tabs.FindAll(".mud-tab .mud-tabs-panel-header button")[0].Click());
        await SolveliaTestContext.WaitUntil(() => state.NetworkRequests.Count == 1 && !remaining.Contains(state.Active!));
    }

    [Fact]
    public async Task A_typed_body_is_shown_again_once_the_editor_is_recreated_by_a_view_switch()
    {
        await using var ctx = new SolveliaTestContext();
        const string typed = "{\"name\":\"bob\"}";
        // Editor creation is set up with no result yet, so it stays pending until SetVoidResult
        // below and the recreated editor is not ready at first.
        var create = ctx.JSInterop.SetupVoid("blazorMonaco.editor.create", _ => true);
        // getValue always returns the typed text, which stands in for what the user entered in the
        // editor.
        ctx.JSInterop.Setup<string>("blazorMonaco.editor.getValue", _ => true).SetResult(typed);
        var page = ctx.RenderLayout(typeof(RequestsPage));
        page.WaitForAssertion(() => page.FindComponent<RequestPanel>());
        var views = page.FindComponent<PanelViewDropdown<RequestPanelViewType>>();
        // Counts the setValue calls that pushed the typed text into an editor.
        int Shown() => ctx.JSInterop.Invocations.Count(i => i.Identifier == "blazorMonaco.editor.setValue" && i.Arguments.Contains(typed));

        await views.InvokeAsync(() => views.Instance.ValueChanged.InvokeAsync(RequestPanelViewType.Headers));
        // Switching to Headers and back to Body disposes the body editor and creates a new one.
        await views.InvokeAsync(() => views.Instance.ValueChanged.InvokeAsync(RequestPanelViewType.Body));
        var before = Shown();
        // Completing creation must lead to one more setValue with the typed text, so the new
        // editor shows it again.
        create.SetVoidResult();

        page.WaitForAssertion(() => Assert.True(Shown() > before));
        Assert.Equal(typed, ctx.Get<SolveliaAppState>().Active!.Request.RawBody);
    }

    [Fact]
    public async Task The_history_lists_newest_first_and_loads_a_record_into_the_active_tab()
    {
        await using var ctx = new SolveliaTestContext();
        var history = ctx.Get<IHistoryService>();
        // The old record is dated an hour back so that the other one sorts first in a newest-first
        // list.
        history.AddRecord(new HistoryRecord { RequestUri = "http://old.example/", Timestamp = DateTimeOffset.UtcNow.AddHours(-1) });
        history.AddRecord(new HistoryRecord { RequestUri = "http://new.example/", HttpMethod = System.Net.Http.HttpMethod.Delete });
        var state = ctx.Get<SolveliaAppState>();
        var tab = new SolveliaNetworkRequest();
        state.AddNetworkRequest(tab);
        state.SetActive(tab.Id);
        var panel = ctx.OpenSideItem("History");

        // Two list items are expected in the drawer, the newest one first.
        panel.WaitForAssertion(() => Assert.Equal(2, panel.FindAll(".mud-drawer .mud-list-item").Count));
        var rows = panel.FindAll(".mud-drawer .mud-list-item");
        Assert.Contains("new.example", rows[0].TextContent);
        Assert.Contains("old.example", rows[1].TextContent);
        // Clicking a row loads that record into the active tab, including its DELETE method.
        panel.WaitForAssertion(() => panel.FindAll(".mud-drawer .mud-list-item")[0].Click());
        panel.WaitForAssertion(() => Assert.Equal("http://new.example/", state.Active!.Request.RequestUri));
        Assert.Equal("DELETE", state.Active.Request.Method!.Method);
    }

    [Fact]
    public async Task The_session_stats_panel_shows_recorded_requests_and_resets()
    {
        await using var ctx = new SolveliaTestContext();
        var stats = ctx.Get<SessionStatsState>();
        var panel = ctx.OpenSideItem("Session Stats");
        // The recording runs on the renderer's dispatcher so the panel re-renders with the new
        // data.
        await panel.InvokeAsync(() =>
        {
            stats.RecordRequest("http://a.example/1", 200, 120);
            stats.RecordRequest("http://a.example/2", 201, 80);
            stats.RecordRequest("http://b.example/", 500, 50);
        });

        Assert.Contains("a.example", panel.Markup);
        Assert.Contains("50ms", panel.Markup);
        // The last recorded request returned 500, which resets the success streak to 0.
        Assert.Equal(0, stats.SuccessStreak);
        await panel.InvokeAsync(stats.Reset);
        Assert.DoesNotContain("a.example", panel.Markup);
    }

    [Fact]
    public async Task Edit_format_request_formats_the_request_editor()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<SolveliaAppState>().AddNetworkRequest(new SolveliaNetworkRequest());
        var page = ctx.RenderLayout(typeof(RequestsPage));

        SolveliaTestContext.ClickMenu(page, "Edit", "Format Request");
        // Format Request must send the format action to the editor with the id messaging-editor.
        page.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations, i => i.Arguments.Contains("messaging-editor") && i.Arguments.Contains("editor.action.formatDocument")));
    }

    [Fact]
    public async Task Headers_and_query_parameters_edited_on_the_page_reach_the_request()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<SolveliaAppState>().AddNetworkRequest(new SolveliaNetworkRequest());
        var page = ctx.RenderLayout(typeof(RequestsPage));
        var dialogs = page;
        var request = ctx.Get<SolveliaAppState>().Active!.Request;
        var views = page.FindComponent<PanelViewDropdown<RequestPanelViewType>>();

        await views.InvokeAsync(() => views.Instance.ValueChanged.InvokeAsync(RequestPanelViewType.Headers));
        // Adding a header creates an empty row whose Key and Value inputs then fill the request's
        // Headers list.
        page.WaitForAssertion(() => page.FindComponents<SolveliaIconButton>().Single(b => b.Instance.Tooltip == "Add Header").Find("button").Click());
        page.WaitForAssertion(() => page.Find("input[placeholder=Key]").Change("X-Trace"));
        page.WaitForAssertion(() => page.Find("input[placeholder=Value]").Change("on"));
        page.WaitForAssertion(() => Assert.Equal([new("X-Trace", "on")], request.Headers));

        // The URI is set directly, and switching to the QueryParams view makes the table read it
        // again.
        request.RequestUri = "http://h/items?a=1";
        await views.InvokeAsync(() => views.Instance.ValueChanged.InvokeAsync(RequestPanelViewType.QueryParams));
        page.WaitForAssertion(() => page.FindAll("tbody tr").First().Click());
        // Clicking the a=1 row opens an edit dialog; changing 1 to 2 and saving must rewrite the
        // URI to a=2.
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog input").Single(i => i.GetAttribute("value") == "1").Change("2"));
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Save").Click());
        page.WaitForAssertion(() => Assert.Equal("http://h/items?a=2", request.RequestUri));

        // The question mark comes after a # here, so y=1 belongs to the fragment and must not
        // appear as a query parameter.
        request.RequestUri = "http://h/p#x?y=1";
        await views.InvokeAsync(() => views.Instance.ValueChanged.InvokeAsync(RequestPanelViewType.QueryParams));
        Assert.DoesNotContain(page.FindAll("tbody input"), i => i.GetAttribute("value") is "y" or "2");
    }

    [Fact]
    public async Task The_preview_shows_the_resolved_request_with_secrets_masked()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<Solvelia.Components.Variables.VariableState>().CreateVariable(Solvelia.Components.Variables.Variable.Create("host", "api.example", false, "Global"));
        // token is created as a secret variable (true flag), so the preview masks its value.
        ctx.Get<Solvelia.Components.Variables.VariableState>().CreateVariable(Solvelia.Components.Variables.Variable.Create("token", "t0p", true, "Global"));
        ctx.Get<SolveliaAppState>().AddNetworkRequest(new SolveliaNetworkRequest());
        var page = ctx.RenderLayout(typeof(RequestsPage));
        var dialogs = page;
        var request = ctx.Get<SolveliaAppState>().Active!.Request;
        request.RequestUri = "https://{{host}}/v1";
        request.Headers = [new("X-Token", "{{token}}")];

        page.WaitForAssertion(() => page.FindComponents<SolveliaIconButton>().Single(b => b.Instance.Tooltip == "Preview resolved request").Find("button").Click());

        // The preview resolves {{host}} in the URI but keeps the secret token hidden.
        dialogs.WaitForAssertion(() => Assert.Contains("https://api.example/v1", dialogs.Markup));
        Assert.DoesNotContain("t0p", dialogs.Markup);
        // Ticking the checkbox reveals the secret values in the preview.
        dialogs.WaitForAssertion(() => dialogs.Find(".mud-dialog input[type=checkbox]").Change(true));
        dialogs.WaitForAssertion(() => Assert.Contains("t0p", dialogs.Markup));
    }
}
