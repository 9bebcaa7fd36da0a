using Microsoft.AspNetCore.Components;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Http.Headers;

public partial class HeadersEditor
{
    [Parameter] public List<HeaderModel> Headers { get; set; } = [];

    [Parameter] public EventCallback<List<HeaderModel>> HeadersChanged { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    [Parameter] public bool AllowEnable { get; set; }

    [Parameter] public bool ShowSystemHeaders { get; set; }

    [Parameter] public bool ShowAddButton { get; set; }

    private IEnumerable<HeaderModel> VisibleHeaders => (Headers ?? []).Where(h => ShowSystemHeaders || !h.IsSystemHeader).ToList();

    private void AddHeader()
    {
        Headers.Add(new HeaderModel());
        Changed();
    }

    private void Changed() => HeadersChanged.InvokeAsync(Headers);
}
