using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Mythetech.Framework.Infrastructure.Commands;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using Solvelia.Components.Shared.Notifications;

namespace Solvelia.Tests.Shared;

public class SharedComponentsTests
{
    [Fact]
    public async Task TokenizedInput_splits_variable_tokens_from_text()
    {
        await using var ctx = new SolveliaTestContext();
        var cut = ctx.Render<TokenizedInput>(p => p.Add(x => x.Value, "https://{{host}}/users/{{$guid}}"));

        Assert.Equal(new[] { "host", "$guid" }, cut.FindAll(".token-name").Select(e => e.TextContent));
        Assert.Equal(new[] { "https://", "/users/" }, cut.FindAll(".token-text").Select(e => e.TextContent));
    }

    [Fact]
    public async Task A_notification_published_on_the_bus_reaches_the_mounted_snackbar_provider()
    {
        await using var ctx = new SolveliaTestContext();
        var provider = ctx.Render<GlobalCommandSnackbarProvider>();
        var snackbar = ctx.Services.GetRequiredService<ISnackbar>();

        await ctx.Services.GetRequiredService<IMessageBus>().PublishAsync(new AddNotification("Saved", Severity.Success));
        Assert.Single(snackbar.ShownSnackbars);

        provider.Instance.Dispose();
        await ctx.Services.GetRequiredService<IMessageBus>().PublishAsync(new AddNotification("Again", Severity.Info));
        Assert.Single(snackbar.ShownSnackbars);
    }

    [Fact]
    public async Task DynamicTabs_raise_ItemAdded_and_ItemClosed()
    {
        await using var ctx = new SolveliaTestContext();
        ctx.RenderPopovers();
        var items = new List<SolveliaNetworkRequest> { new() { Name = "One" }, new() { Name = "Two" } };
        var added = 0;
        SolveliaNetworkRequest closed = null;
        var cut = ctx.Render<SolveliaDynamicTabs<SolveliaNetworkRequest>>(p => p
            .Add(x => x.Items, items)
            .Add(x => x.ItemAdded, () => added++)
            .Add(x => x.ItemClosed, r => { closed = r; items.Remove(r); }));

        await cut.FindAll(".mud-tab .mud-tabs-panel-header button")[^1].ClickAsync(new());
        Assert.Equal("Two", closed?.Name);

        await cut.Find("button.icon-btn-sm").ClickAsync(new());
        Assert.Equal(1, added);
    }
}
