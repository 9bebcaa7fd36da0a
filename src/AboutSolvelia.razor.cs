using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure;
using Solvelia.Components.Configuration;

namespace Solvelia.Components;

public partial class AboutSolvelia
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private AppConfiguration AppConfig { get; set; } = null!;

    [Inject] private ILinkOpenService LinkOpenService { get; set; } = null!;
}
