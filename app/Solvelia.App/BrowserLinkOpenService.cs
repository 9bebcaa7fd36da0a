using Microsoft.JSInterop;
using Mythetech.Framework.Infrastructure;

namespace Solvelia.App;

/// <summary>Stand-in for the desktop host's system browser: opens the address in a new browser tab.</summary>
public class BrowserLinkOpenService(IJSRuntime js) : ILinkOpenService
{
    public async Task OpenLinkAsync(string url) => await js.InvokeVoidAsync("open", url, "_blank");
}
