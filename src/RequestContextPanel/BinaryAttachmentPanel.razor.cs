/*
 * Lets the user choose a file for the request's binary body: Browse takes the first path the file
 * dialog returns, SetPath stores it on the request, and FileInfo is rebuilt from that path on
 * every read.
 */
using Microsoft.AspNetCore.Components;
using Mythetech.Framework.Infrastructure.Files;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.RequestContextPanel;

public partial class BinaryAttachmentPanel
{
    [Inject] private IFileOpenService FileOpenService { get; set; } = null!;

    [Parameter] public SolveliaNetworkRequest NetworkRequest { get; set; }

    private FileInfo? FileInfo => string.IsNullOrWhiteSpace(NetworkRequest?.Request?.BinaryFilePath) ? null : new FileInfo(NetworkRequest.Request.BinaryFilePath);

    private void SetPath(string path)
    {
        if (NetworkRequest?.Request != null)
            NetworkRequest.Request.BinaryFilePath = path;
    }

    private async Task Browse()
    {
        var paths = await FileOpenService.OpenFileAsync("Choose File", null, false);
        // An empty result leaves the stored path unchanged.
        if (paths.Length > 0)
            SetPath(paths[0]);
    }
}
