/*
 * Integration tests for the mock server feature, driven through MockServerState and the rendered
 * pages. One test starts a real listener on a free port and checks it over HTTP: method and route
 * matching, priority, disabled endpoints, delays, variable substitution and edits saved while it
 * runs. The others click through the index page, the edit page, the collection view and the side
 * panel, then read the outcome back from the state or from mock-servers.json in the test data
 * directory. Each test builds its own SolveliaTestContext, so no configuration or port is shared
 * between tests.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components;
using Solvelia.Components.Collections;
using Solvelia.Components.Shared;
using Solvelia.Components.MockServer;
using Solvelia.Components.MockServer.Models;
using Solvelia.Components.Variables;

namespace Solvelia.Tests.MockServer;

public class MockServerTests
{
    /// <summary>
    /// Builds an endpoint whose response is always status 201 with two fixed headers, so any hit
    /// can be told apart from the server's own 404. Content-Type ends up in the content headers on
    /// the client side, while X-Mock stays in the response headers.
    /// </summary>
    private static MockEndpoint Endpoint(string method, string route, string body, int priority = 0, bool enabled = true, int delay = 0) => new()
    {
        Method = method,
        RoutePattern = route,
        Priority = priority,
        IsEnabled = enabled,
        Response = new MockResponse { StatusCode = 201, Body = body, DelayMs = delay, Headers = new() { ["Content-Type"] = "application/json", ["X-Mock"] = "1" } },
    };

    /// <summary>The app as the router mounts it, at the address.</summary>
    private static IRenderedComponent<IComponent> OpenPage(SolveliaTestContext ctx, string uri)
    {
        // The Routes component is rendered before navigating, so the router is already mounted and
        // reacts to the NavigateTo call.
        IRenderedComponent<IComponent> app = ctx.Render<Solvelia.App.Components.Routes>();
        ctx.Get<NavigationManager>().NavigateTo(uri);
        return app;
    }

    [Fact]
    public async Task A_running_server_answers_by_method_pattern_and_priority()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.Get<VariableState>().CreateVariable(Variable.Create("user", "ada", false, "dev"));
        ctx.Get<SolveliaAppState>().ActiveEnvironment = "dev";
        var state = ctx.Get<MockServerState>();
        var config = state.CreateConfiguration("Test");
        config.Port = EchoServer.FreePort();
        // Two GET endpoints share one pattern, and the one with priority 1 must win over the
        // default 0. The body's {{user}} placeholder is resolved against the "dev" environment set
        // just above, so the expected body is {"name":"ada"}.
        config.Endpoints.Add(Endpoint("GET", "/users/{id}", """{"name":"{{user}}"}""", priority: 1));
        config.Endpoints.Add(Endpoint("GET", "/users/{id}", "low"));
        // This endpoint has the highest priority and an exact route, but it is disabled, so
        // /users/me must still be answered by the priority-1 pattern endpoint.
        config.Endpoints.Add(Endpoint("GET", "/users/me", "disabled", priority: 5, enabled: false));
        config.Endpoints.Add(Endpoint("POST", "/slow", "late", delay: 400));
        state.SaveConfiguration(config);

        await state.StartServerAsync(config.Id);
        Assert.True(state.IsRunning);
        Assert.Equal(MockServerStatus.Running, state.Status);
        using var client = new HttpClient { BaseAddress = new Uri(state.BaseUrl!) };

        var user = await client.GetAsync("/users/me");
        Assert.Equal(HttpStatusCode.Created, user.StatusCode);
        Assert.Equal("""{"name":"ada"}""", await user.Content.ReadAsStringAsync());
        Assert.Equal("1", user.Headers.GetValues("X-Mock").Single());
        Assert.Equal("application/json", user.Content.Headers.ContentType!.MediaType);

        // A POST to a route that only has GET endpoints gets 404, so the method must match as well
        // as the path.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/users/me", null)).StatusCode);
        // An extra path segment gets 404 too, so "/users/{id}" matches exactly one segment and not
        // a prefix.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/users/me/extra")).StatusCode);

        var watch = Stopwatch.StartNew();
        Assert.Equal("late", await (await client.PostAsync("/slow", null)).Content.ReadAsStringAsync());
        // The endpoint delays by 400 ms, and the check allows 20 ms below that for timer
        // resolution.
        Assert.True(watch.ElapsedMilliseconds >= 380);

        // The server is still running here. Saving the edited configuration must update the live
        // routes without a restart, and "/users/7" shows the pattern's {id} accepts any value.
        config.Endpoints[0].Response.Body = "edited";
        state.SaveConfiguration(config);
        Assert.Equal("edited", await client.GetStringAsync("/users/7"));

        await state.StopServerAsync();
        Assert.False(state.IsRunning);
        // Binding a fresh listener to the same port throws if the stopped server still holds it,
        // so this checks the port was really released.
        using var probe = new TcpListener(IPAddress.Loopback, config.Port);
        probe.Start();
    }

    [Fact]
    public async Task A_busy_port_gives_status_error_and_a_notification()
    {
        await using var ctx = new SolveliaTestContext();
        // Port 0 makes the OS choose a free port. This listener keeps it bound for the whole test,
        // so the mock server cannot start on it.
        using var busy = new TcpListener(IPAddress.Loopback, 0);
        busy.Start();
        var state = ctx.Get<MockServerState>();
        var config = state.CreateConfiguration("Busy");
        config.Port = ((IPEndPoint)busy.LocalEndpoint).Port;
        state.SaveConfiguration(config);
        var snackbars = ctx.OpenSideItem("Mock Server");

        // The Start click is inside WaitForAssertion because the drawer may not have rendered yet,
        // and the lookup is retried until exactly one Start button exists.
        snackbars.WaitForAssertion(() => snackbars.FindAll(".mud-drawer button").Single(b => b.TextContent.Contains("Start")).Click());

        await SolveliaTestContext.WaitUntil(() => state.Status == MockServerStatus.Error);
        Assert.False(state.IsRunning);
        // The failure notice is checked through the rendered markup and must name the port that
        // was in use.
        snackbars.WaitForAssertion(() => Assert.Contains($"port {config.Port}", snackbars.Markup));
    }

    [Fact]
    public async Task The_index_page_creates_duplicates_and_deletes_configurations()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<MockServerState>();
        var original = state.CreateConfiguration("Original");
        original.Endpoints.Add(Endpoint("GET", "/a", "a"));
        state.SaveConfiguration(original);
        var page = OpenPage(ctx, "/mock-server");
        // Dialogs render inside the same routed app tree, so the page render is reused to look for
        // them.
        var dialogs = page;

        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Contains("New Configuration")).Click());
        page.WaitForAssertion(() => Assert.Equal(2, state.Configurations.Count));
        // If NavigationManager cannot be resolved, the empty string makes the assertion fail
        // rather than throw. The new configuration's page must be the current address.
        Assert.EndsWith($"/mock-server/{state.Configurations[1].Id}", ctx.Services.GetService(typeof(NavigationManager)) is NavigationManager nav ? nav.Uri : "");

        ctx.Get<NavigationManager>().NavigateTo("/mock-server");
        page.WaitForAssertion(() => page.FindComponent<MockServerIndex>().FindAll(".mud-menu button")[0].Click());
        // The first menu button belongs to the first listed configuration, "Original". Its popover
        // must be open before the Duplicate item can be found.
        page.WaitForAssertion(() => page.FindAll(".mud-popover-open .mud-menu-item").First(i => i.TextContent.Contains("Duplicate")).Click());
        await SolveliaTestContext.WaitUntil(() => state.Configurations.Any(c => c.Name == "Original (Copy)" && c.Endpoints.Count == 1));
        var copy = state.Configurations.Single(c => c.Name == "Original (Copy)");
        Assert.Equal("/a", Assert.Single(copy.Endpoints).RoutePattern);
        // The copy's endpoint gets a new Id, so the two configurations do not share endpoint
        // identities.
        Assert.NotEqual(original.Endpoints[0].Id, copy.Endpoints[0].Id);

        page.WaitForAssertion(() => page.FindComponent<MockServerIndex>().FindAll(".mud-menu button")[0].Click());
        page.WaitForAssertion(() => page.FindAll(".mud-popover-open .mud-menu-item").First(i => i.TextContent.Contains("Delete")).Click());
        // Deleting needs a second confirmation in a dialog. The configuration is gone only after
        // that dialog's Delete button is clicked.
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("Delete")).Click());
        await SolveliaTestContext.WaitUntil(() => state.Configurations.All(c => c.Name != "Original"));
    }

    [Fact]
    public async Task The_edit_page_adds_deletes_and_saves_endpoints_and_follows_the_route()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<MockServerState>();
        var first = state.CreateConfiguration("First");
        var second = state.CreateConfiguration("Second");
        var page = OpenPage(ctx, $"/mock-server/{first.Id}");

        // An empty configuration shows an "Add First Endpoint" button. After that the panel
        // header's button adds more, which gives two items.
        page.WaitForAssertion(() => page.FindAll("button").Single(b => b.TextContent.Contains("Add First Endpoint")).Click());
        page.WaitForAssertion(() => page.FindAll(".mock-panel-header button").Single().Click());
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".endpoint-item").Count));
        // The first button inside an endpoint item deletes it, leaving one item, and that item
        // must still be the selected one.
        page.WaitForAssertion(() => page.FindAll(".endpoint-item button")[0].Click());
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".endpoint-item")));
        Assert.Single(page.FindAll(".endpoint-item-selected"));
        // Adding and deleting endpoints only changes the page until it is saved, so the new route
        // is not yet on disk.
        Assert.DoesNotContain("/api/new-endpoint", File.ReadAllText(Path.Combine(ctx.DataDirectory, "mock-servers.json")));

        // The last toolbar button saves. Only then does the state hold the one remaining endpoint
        // with its default route.
        page.WaitForAssertion(() => page.FindAll(".mock-server-toolbar button").Last().Click());
        page.WaitForAssertion(() => Assert.Equal("/api/new-endpoint", Assert.Single(state.GetConfiguration(first.Id)!.Endpoints).RoutePattern));

        ctx.Get<NavigationManager>().NavigateTo($"/mock-server/{second.Id}");
        // Navigating to the other configuration's address without re-rendering must load it into
        // the same page instance, which the name input's value shows.
        page.WaitForAssertion(() => Assert.Equal("Second", page.Find(".mock-server-toolbar input").GetAttribute("value")));
    }

    [Fact]
    public async Task The_open_page_follows_endpoints_made_from_a_collection_and_its_save_keeps_them_all()
    {
        await using var ctx = new SolveliaTestContext();
        // The three requests differ only by path, which gives the collection view three rows, each
        // with its own "Create mock endpoint" button.
        ctx.Get<ICollectionsService>().CreateCollection("Api", new[] { "/a", "/b", "/c" }.Select(p => new Solvelia.Components.Http.Models.HttpRequest { RequestUri = "http://h" + p }).ToArray());
        IRenderedComponent<IComponent> app = ctx.Render<Solvelia.App.Components.Routes>();
        app.WaitForAssertion(() => app.Find(".app-context-panel button[aria-label=Collections]").Click());
        app.WaitForAssertion(() => app.Find(".collection-card-clickable").Click());
        // The buttons are found again inside WaitForAssertion on every call, because each click
        // re-renders the app and an element found earlier could be out of date.
        void CreateMockEndpoint(int row) => app.WaitForAssertion(() => app.FindComponents<SolveliaIconButton>()
            .Where(b => b.Instance.Tooltip == "Create mock endpoint").ElementAt(row).Find("button").Click());

        CreateMockEndpoint(0);
        // The first click must open the mock server page with the new endpoint. Later clicks add
        // to the endpoint list of that same open page.
        app.WaitForAssertion(() => Assert.Single(app.FindAll(".endpoint-item")));
        CreateMockEndpoint(1);
        CreateMockEndpoint(2);
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll(".endpoint-item").Count));

        app.WaitForAssertion(() => app.FindAll(".mock-server-toolbar button").Last().Click());
        // The first saved configuration in mock-servers.json must hold all three endpoints, so
        // saving keeps the endpoints added while the page was open.
        app.WaitForAssertion(() => Assert.Equal(3, System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(ctx.DataDirectory, "mock-servers.json")))
            .RootElement[0].GetProperty("Endpoints").GetArrayLength()));
    }

    [Fact]
    public async Task The_side_panel_starts_and_stops_the_chosen_configuration()
    {
        await using var ctx = new SolveliaTestContext();
        var state = ctx.Get<MockServerState>();
        var config = state.CreateConfiguration("Panel");
        config.Port = EchoServer.FreePort();
        state.SaveConfiguration(config);
        var panel = ctx.OpenSideItem("Mock Server");

        panel.WaitForAssertion(() => panel.FindAll(".mud-drawer button").Single(b => b.TextContent.Contains("Start")).Click());
        await SolveliaTestContext.WaitUntil(() => state.IsRunning);
        // Starting from the side panel records which configuration is running. Its base URL must
        // then appear in the panel's markup.
        Assert.Equal(config.Id, state.ActiveConfigurationId);
        panel.WaitForAssertion(() => Assert.Contains(state.BaseUrl!, panel.Markup));

        panel.WaitForAssertion(() => panel.FindAll(".mud-drawer button").Single(b => b.TextContent.Contains("Stop")).Click());
        await SolveliaTestContext.WaitUntil(() => !state.IsRunning);
    }
}
