using Microsoft.FluentUI.AspNetCore.Components;

namespace Solvelia.Components.Infrastructure.Keyboard;

/// <summary>One key combination and what it does; Alt+Shift+letter, which browsers leave to the page.</summary>
public record KeyboardShortcut(string Id, string Description, char Key, bool Alt = true, bool Shift = true, bool Ctrl = false)
{
    public string GetDisplayString() =>
        string.Join(" + ", new[] { Ctrl ? "Ctrl" : null, Alt ? "Alt" : null, Shift ? "Shift" : null, Key.ToString() }.Where(p => p != null));

    public bool Matches(FluentKeyCodeEventArgs args) =>
        args.AltKey == Alt && args.ShiftKey == Shift && args.CtrlKey == Ctrl && !args.MetaKey && args.KeyCode == Key;
}

/// <summary>The app's keyboard shortcuts: the one table that KeyboardShortcuts listens for and Settings lists.</summary>
public class KeyboardShortcutsService
{
    public const string OpenSettings = "open-settings";
    public const string OpenHistory = "open-history";
    public const string OpenCollections = "open-collections";
    public const string OpenVariables = "open-variables";
    public const string GoToRequests = "go-to-requests";
    public const string GoToMockServer = "go-to-mock-server";

    private static readonly KeyboardShortcut[] Shortcuts =
    [
        new(OpenSettings, "Open Settings", 'S'),
        new(OpenHistory, "Open History", 'H'),
        new(OpenCollections, "Open Collections", 'C'),
        new(OpenVariables, "Open Variables", 'V'),
        new(GoToRequests, "Go to Requests", 'R'),
        new(GoToMockServer, "Go to Mock Server", 'M'),
    ];

    public IEnumerable<KeyboardShortcut> GetAllShortcuts() => Shortcuts;
}
