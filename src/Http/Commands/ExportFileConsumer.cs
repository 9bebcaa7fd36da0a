using System.Text.Json;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.Components.Infrastructure;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Http.Commands;

/// <summary>
/// Writes a command as indented JSON to a file the user names in an InputDialog; a bare name goes
/// to the app-data exports folder.
/// </summary>
public abstract class ExportFileConsumer<T> : ComponentConsumer<T>
{
    [Inject] protected IDialogService DialogService { get; set; } = default!;
    [Inject] protected ISnackbar Snackbar { get; set; } = default!;
    [Inject] protected AppDataFolder Folder { get; set; } = default!;

    protected abstract string Kind { get; }

    protected override async Task Consume(T message, CancellationToken cancellationToken)
    {
        var defaultName = $"{Kind}-{DateTime.Now:yyyyMMdd-HHmmss}.json";
        var parameters = new DialogParameters<InputDialog>
        {
            { d => d.Label, "File name or path" },
            { d => d.Placeholder, Path.Combine(Folder.Path, "exports", defaultName) },
        };
        var dialog = await DialogService.ShowAsync<InputDialog>($"Save {Kind}", parameters);
        if (await dialog.Result is not { Canceled: false, Data: string name })
            return;

        var path = Path.IsPathRooted(name) ? name : Folder.File("exports", name);
        if (!Path.HasExtension(path))
            path += ".json";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(message, JsonFile.Options), cancellationToken);
            Snackbar.Add($"Saved {Kind} to {path}", Severity.Success);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Snackbar.Add($"Could not save {Kind}: {e.Message}", Severity.Error);
        }
    }
}

public class SaveRequestConsumer : ExportFileConsumer<SaveRequest>
{
    protected override string Kind => "request";
}

public class SaveResponseConsumer : ExportFileConsumer<SaveResponse>
{
    protected override string Kind => "response";
}
