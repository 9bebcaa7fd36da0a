/*
 * Unit-level checks for two shared components: how TokenizedInput splits a template into {{token}}
 * names and plain text, and how the snackbar provider shows AddNotification messages published on
 * the message bus only while it is mounted.
 */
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
        var cut = ctx.Render<TokenizedInput>(p => p.Add(x => x.Value, "https://{{host}}/users/{{$guid}}?k={{env:key}}{{b}}"));

        Assert.Equal(new[] { "host", "$guid", "env:key", "b" }, cut.FindAll(".token-name").Select(e => e.TextContent));
        // {{b}} directly follows {{env:key}}, so there is no text part between them, which gives
        // four names but only three text parts. The $ and : prefixes stay in the names.
        Assert.Equal(new[] { "https://", "/users/", "?k=" }, cut.FindAll(".token-text").Select(e => e.TextContent));
    }

    [Fact]
    public async Task A_notification_published_on_the_bus_reaches_the_mounted_snackbar_provider()
    {
        await using var ctx = new SolveliaTestContext();
        var provider = ctx.Render<GlobalCommandSnackbarProvider>();
        var snackbar = ctx.Services.GetRequiredService<ISnackbar>();

        await ctx.Services.GetRequiredService<IMessageBus>().PublishAsync(new AddNotification("Saved", Severity.Success));
        Assert.Single(snackbar.ShownSnackbars);

        // After Dispose the provider no longer reacts to the bus, so the second message adds no
        // snackbar.
        provider.Instance.Dispose();
        await ctx.Services.GetRequiredService<IMessageBus>().PublishAsync(new AddNotification("Again", Severity.Info));
        Assert.Single(snackbar.ShownSnackbars);
    }
}
