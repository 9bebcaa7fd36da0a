/*
 * Holds the request whose multipart form data this panel shows.
 */
using Microsoft.AspNetCore.Components;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.RequestContextPanel;

public partial class MultipartFormDataPanel
{
    [Parameter] public SolveliaNetworkRequest NetworkRequest { get; set; }
}
