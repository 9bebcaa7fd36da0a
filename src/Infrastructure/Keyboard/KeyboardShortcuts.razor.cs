using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace Solvelia.Components.Infrastructure.Keyboard;

public partial class KeyboardShortcuts : IKeyCodeListener
{
    [Inject] private IKeyCodeService KeyCodeService { get; set; } = null!;

    [Inject] private KeyboardShortcutsService ShortcutsService { get; set; } = null!;

    [Parameter] public EventCallback OnOpenSettings { get; set; }
    [Parameter] public EventCallback OnOpenHistory { get; set; }
    [Parameter] public EventCallback OnOpenCollections { get; set; }
    [Parameter] public EventCallback OnOpenVariables { get; set; }
    [Parameter] public EventCallback OnGoToRequests { get; set; }
    [Parameter] public EventCallback OnGoToMockServer { get; set; }

    protected override void OnInitialized() => KeyCodeService.RegisterListener(this);

    public Task OnKeyDownAsync(FluentKeyCodeEventArgs args)
    {
        var shortcut = ShortcutsService.GetAllShortcuts().FirstOrDefault(s => s.Matches(args));
        var callback = shortcut?.Id switch
        {
            KeyboardShortcutsService.OpenSettings => OnOpenSettings,
            KeyboardShortcutsService.OpenHistory => OnOpenHistory,
            KeyboardShortcutsService.OpenCollections => OnOpenCollections,
            KeyboardShortcutsService.OpenVariables => OnOpenVariables,
            KeyboardShortcutsService.GoToRequests => OnGoToRequests,
            KeyboardShortcutsService.GoToMockServer => OnGoToMockServer,
            _ => default,
        };
        return InvokeAsync(() => callback.InvokeAsync());
    }

    public Task OnKeyUpAsync(FluentKeyCodeEventArgs args) => Task.CompletedTask;

    public void Dispose() => KeyCodeService.UnregisterListener(this);
}
