/*
 * Shows the stored app data size and lets the user purge it. The size is read once at
 * initialization. After a confirmation dialog returns a result that is not canceled, the data is
 * purged, a success snackbar appears, and the size is read again and re-rendered.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Services;

namespace Solvelia.Components.Settings;

public partial class StorageEndingContent
{
    [Inject]
    private ISnackbar Snackbar { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }
    [Inject]
    private IAppDataService AppDataService { get; set; }

    long _appdataSize;
    
    protected override void OnInitialized()
    {
        _appdataSize = AppDataService.GetAppDataSize();
        base.OnInitialized();
    }

    private async System.Threading.Tasks.Task DeleteAppData()
    {
        var options = new DialogOptions { CloseOnEscapeKey = true , BackgroundClass = "solvelia-dialog"};
        
        var dialog = await DialogService.ShowAsync<DeleteAppDataDialog>("Delete App Data", options);
        var result = await dialog.Result;

        // A null or canceled result leaves the data untouched.
        if (result != null && !result.Canceled)
        {
            AppDataService.PurgeSavedData();
            Snackbar.Add("Purged app data", Severity.Success);
            // The size is read again after the purge, so the display shows what remains.
            _appdataSize = AppDataService.GetAppDataSize();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Values above 0.1 MB (about 104858 bytes) show as MB, for example 1048576 gives "1.00 MB".
    /// Smaller values show as KB, for example 51200 gives "50.00 KB".
    /// </summary>
    private static string DisplayFileSize(long size)
    {
        // Size of bytes
        var kb = (size / 1024d);
        var mb = kb / 1024;
        
        if (mb > 0.1)
            return $"{mb:F2} MB";

        return $"{kb:F2} KB";
    }
}
