/*
 * Wraps a SettingsPanel in a MudBlazor dialog. Cancel reverts the panel's pending edits and closes
 * with a cancel result. Save commits the edits, notifies SettingsState, then closes with Ok(true).
 * Section navigation records the active section and asks the panel to scroll there.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mythetech.Framework.Components.Settings;
using MudBlazor;
using Solvelia.Components.Infrastructure.Keyboard;
using Solvelia.Components.Services;
using Solvelia.Components.Shared;
using Solvelia.Components.Theme;
using Solvelia.Components.Variables;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Solvelia.Components.Settings;

public partial class SettingsDialog : ComponentBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Inject]
    private SettingsState Settings { get; set; } = null!;

    [Inject]
    private KeyboardShortcutsService KeyboardShortcutsService { get; set; } = null!;
    
    private string _activeSection = "";
    /// <summary>
    /// It is not assigned in this class, yet every method dereferences it, so it must be set before
    /// any of them runs.
    /// </summary>
    private SettingsPanel _settingsPanel = null!;

    private void Cancel()
    {
        _settingsPanel.RevertChanges();
        MudDialog.Close(DialogResult.Cancel());
    }

    private async Task Save()
    {
        // Commit runs before the notification, so listeners notified by SettingsState read the
        // committed values rather than the pending ones.
        await _settingsPanel.CommitChangesAsync();
        await Settings.NotifyChangedAsync();
        MudDialog.Close(DialogResult.Ok(true));
    }

    private async Task ScrollToSection(string sectionId)
    {
        // The active section is recorded before the scroll is awaited.
        _activeSection = sectionId;
        await _settingsPanel.ScrollToSection(sectionId);
    }
}
