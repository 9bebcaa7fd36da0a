using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure.MessageBus;

namespace Solvelia.Components.Infrastructure;

/// <summary>Asks the page to put the text on the clipboard.</summary>
public record CopyToClipboard(string Text);

/// <summary>Carries out CopyToClipboard messages through MudBlazor's IJsApiService.</summary>
public class JsApiCommandProvider : ComponentConsumer<CopyToClipboard>
{
    [Inject]
    private IJsApiService JsApiService { get; set; } = default!;

    protected override async Task Consume(CopyToClipboard message, CancellationToken cancellationToken) =>
        await JsApiService.CopyToClipboardAsync(message.Text);
}
