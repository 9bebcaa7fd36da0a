// Stand-in, part of the replacement of the maker's framework (Mythetech.Framework): the
// desktop host's native open-file dialog becomes a dialog that asks for paths on this machine.
using MudBlazor;

namespace Mythetech.Framework.Infrastructure.Files;

public record FileFilter(string Name, string[] Patterns);

public interface IFileOpenService
{
    /// <summary>The chosen paths; an empty array when the user cancels.</summary>
    Task<string[]> OpenFileAsync(string title, string? initialDirectory, bool allowMultiple, params FileFilter[] filters);
}

public class DialogFileOpenService(IDialogService dialogService) : IFileOpenService
{
    public async Task<string[]> OpenFileAsync(string title, string? initialDirectory, bool allowMultiple, params FileFilter[] filters)
    {
        var parameters = new DialogParameters<FileOpenDialog>
        {
            { d => d.InitialDirectory, initialDirectory },
            { d => d.AllowMultiple, allowMultiple },
            { d => d.Filters, filters },
        };
        var dialog = await dialogService.ShowAsync<FileOpenDialog>(title, parameters, new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        return result is { Canceled: false, Data: string[] paths } ? paths : [];
    }
}
