/*
 * bUnit tests that drive the Collections side panel only through its rendered UI, then check
 * ICollectionsService, app state or navigation. Each test builds its own SolveliaTestContext and
 * opens the panel with OpenSideItem. Every lookup or click is wrapped in WaitForAssertion, which
 * retries until the markup is there, because renders and dialogs appear asynchronously. Undo is
 * exercised by clicking the last snackbar action button.
 */
using System.Net.Http;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components;
using Solvelia.Components.Collections;
using Solvelia.Components.Http.Models;
using Solvelia.Components.MockServer;
using Solvelia.Components.Shared;
using HttpRequest = Solvelia.Components.Http.Models.HttpRequest;

namespace Solvelia.Tests.Collections;

public class CollectionsTests
{
    /// <summary>
    /// Clicks the index-th icon button whose tooltip matches. ElementAt throws while too few
    /// buttons exist, and WaitForAssertion retries until they do.
    /// </summary>
    private static void ClickIcon(IRenderedComponent<IComponent> component, string tooltip, int index = 0) =>
        component.WaitForAssertion(() => component.FindComponents<SolveliaIconButton>().Where(b => b.Instance.Tooltip == tooltip).ElementAt(index).Find("button").Click());

    [Fact]
    public async Task The_side_panel_creates_opens_renames_and_deletes_a_collection_with_undo()
    {
        // await using disposes the context and its services at the end of the test.
        await using var ctx = new SolveliaTestContext();
        var service = ctx.Get<ICollectionsService>();
        IRenderedComponent<IComponent> panel = ctx.OpenSideItem("Collections");

        panel.WaitForAssertion(() => panel.FindAll("button").Single(b => b.TextContent.Contains("Add Collection")).Click());
        ClickIcon(panel, "Create Collection");
        // The service is checked directly, so the created collection must really be stored and not
        // only shown.
        panel.WaitForAssertion(() => Assert.Equal(2, service.GetCollections().Count));

        panel.WaitForAssertion(() => panel.FindAll(".collection-card-clickable")[0].Click());
        // The title enters edit mode through the button in its input adornment. Change then Enter
        // commits the new name.
        panel.WaitForAssertion(() => panel.FindComponent<SolveliaEditableTitle>().Find(".mud-input-adornment button").Click());
        panel.WaitForAssertion(() => panel.Find(".mud-input-slot").Change("Renamed"));
        panel.WaitForAssertion(() => panel.Find(".mud-input-slot").KeyDown("Enter"));
        panel.WaitForAssertion(() => Assert.Contains(service.GetCollections(), c => c.Name == "Renamed"));

        ClickIcon(panel, "Back");
        // The id is captured before deleting so that the deletion is checked by id, while the undo
        // is checked by name.
        var renamed = service.GetCollections().Single(c => c.Name == "Renamed");
        panel.WaitForAssertion(() => panel.FindComponents<CollectionCard>().Single(c => c.Instance.Collection.Name == "Renamed")
            .FindComponents<SolveliaIconButton>().First().Find("button").Click());
        panel.WaitForAssertion(() => Assert.DoesNotContain(service.GetCollections(), c => c.Id == renamed.Id));
        // The last action button belongs to the newest snackbar, since earlier ones may still be
        // on screen.
        panel.WaitForAssertion(() => panel.FindAll(".mud-snackbar-action-button").Last().Click());
        panel.WaitForAssertion(() => Assert.Contains(service.GetCollections(), c => c.Name == "Renamed"));
    }

    [Fact]
    public async Task The_request_list_shows_what_is_saved_after_add_edit_delete_and_undo()
    {
        await using var ctx = new SolveliaTestContext();
        var service = ctx.Get<ICollectionsService>();
        service.CreateCollection("Api");
        IRenderedComponent<IComponent> panel = ctx.OpenSideItem("Collections");
        // The last input in the dialog is taken as the URI field, and Save closes the dialog.
        void SaveRequestDialog(string uri)
        {
            panel.WaitForAssertion(() => panel.FindAll(".mud-dialog input").Last().Change(uri));
            panel.WaitForAssertion(() => panel.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Save").Click());
        }
        string[] Listed() => panel.FindAll(".collection-detail-item").Select(r => r.TextContent).ToArray();

        ClickIcon(panel, "Add Request");
        SaveRequestDialog("http://h/new");
        // The card is opened after saving so that the detail list shows the new request.
        panel.WaitForAssertion(() => panel.Find(".collection-card-clickable").Click());
        panel.WaitForAssertion(() => Assert.Contains("http://h/new", Assert.Single(Listed())));

        ClickIcon(panel, "Delete");
        panel.WaitForAssertion(() => Assert.Empty(Listed()));
        // Undo must put the deleted request back into the list.
        panel.WaitForAssertion(() => panel.FindAll(".mud-snackbar-action-button").Last().Click());
        panel.WaitForAssertion(() => Assert.Contains("http://h/new", Assert.Single(Listed())));

        ClickIcon(panel, "Edit");
        SaveRequestDialog("http://h/edited");
        panel.WaitForAssertion(() => Assert.Contains("http://h/edited", Assert.Single(Listed())));
        ClickIcon(panel, "Edit");
        panel.WaitForAssertion(() => panel.FindAll(".mud-dialog input").Last().Change("http://h/cancelled"));
        // Cancel must discard the typed URI. The check below runs without waiting because the
        // dialog is already gone.
        panel.WaitForAssertion(() => panel.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Cancel").Click());
        panel.WaitForAssertion(() => Assert.Empty(panel.FindAll(".mud-dialog")));
        Assert.Contains("http://h/edited", Assert.Single(Listed()));
        ClickIcon(panel, "Delete");
        panel.WaitForAssertion(() => Assert.Empty(Listed()));
        // The final delete must reach the stored collection, not only the list.
        Assert.Empty(service.GetCollections().Single().Requests);
    }

    [Fact]
    public async Task The_detail_view_filters_loads_a_request_and_makes_a_mock_endpoint()
    {
        await using var ctx = new SolveliaTestContext();
        var service = ctx.Get<ICollectionsService>();
        service.CreateCollection("Api", [
            new HttpRequest { Method = HttpMethod.Get, RequestUri = "http://api.example/users" },
            new HttpRequest { Method = HttpMethod.Post, RequestUri = "http://api.example/orders" },
        ]);
        var state = ctx.Get<SolveliaAppState>();
        // An active tab is needed so that "Load request" has a request to fill.
        var tab = new SolveliaNetworkRequest();
        state.AddNetworkRequest(tab);
        state.SetActive(tab.Id);
        IRenderedComponent<IComponent> panel = ctx.OpenSideItem("Collections");
        panel.WaitForAssertion(() => panel.Find(".collection-card-clickable").Click());

        panel.WaitForAssertion(() => panel.Find("input[placeholder=Filter]").Change("orders"));
        // Filtering on "orders" must hide the other request.
        panel.WaitForAssertion(() => Assert.DoesNotContain("/users", panel.Markup));

        ClickIcon(panel, "Load request");
        // Loading copies both the URI and the method into the active tab's request.
        Assert.Equal("http://api.example/orders", state.Active!.Request.RequestUri);
        Assert.Equal("POST", state.Active.Request.Method!.Method);

        ClickIcon(panel, "Create mock endpoint");
        var config = Assert.Single(ctx.Get<MockServerState>().Configurations);
        var endpoint = Assert.Single(config.Endpoints);
        // The mock endpoint takes the request's method and the URL's path, and the app then
        // navigates to that configuration's page.
        Assert.Equal(("POST", "/orders"), (endpoint.Method, endpoint.RoutePattern));
        Assert.EndsWith($"/mock-server/{config.Id}", ctx.Get<NavigationManager>().Uri);
    }
}
