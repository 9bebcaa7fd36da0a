using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Mythetech.Framework.Infrastructure.Files;
using Mythetech.Framework.Infrastructure.MessageBus;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Infrastructure;

namespace Solvelia.Components.Http.Commands;

/// <summary>Opens a request file written by Save Request in a new active tab.</summary>
public class ImportRequestConsumer : ComponentConsumer<ImportRequest>
{
    [Inject] private IFileOpenService FileOpenService { get; set; } = default!;
    [Inject] private SolveliaAppState AppState { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    protected override async Task Consume(ImportRequest message, CancellationToken cancellationToken)
    {
        var paths = await FileOpenService.OpenFileAsync("Import Request", null, false, new FileFilter("Request files", ["*.json"]));
        if (paths.Length == 0)
            return;
        try
        {
            var saved = JsonSerializer.Deserialize<SaveRequest>(await File.ReadAllTextAsync(paths[0], cancellationToken), JsonFile.Options)
                        ?? throw new JsonException("The file holds no request");
            var request = new Models.HttpRequest
            {
                Method = new HttpMethod(saved.Method),
                RequestUri = saved.RequestUri ?? "",
                DisplayUri = saved.DisplayUri,
                QueryParameters = saved.QueryParameters ?? new(),
                Headers = saved.Headers ?? [],
                FormData = saved.FormData ?? new(),
                ContentType = saved.ContentType,
                RawBody = saved.RawBody ?? "",
                BodyType = saved.BodyType switch
                {
                    "none" => RequestBodyType.None,
                    "form-data" => RequestBodyType.FormData,
                    "multipart-form-data" => RequestBodyType.MultipartFormData,
                    "binary" => RequestBodyType.Binary,
                    _ => RequestBodyType.Raw,
                },
                Timeout = saved.Timeout,
                RetryAttempts = saved.RetryAttempts,
            };
            var tab = new SolveliaNetworkRequest { Name = Path.GetFileNameWithoutExtension(paths[0]), Request = request };
            AppState.AddNetworkRequest(tab);
            AppState.SetActive(tab.Id);
            Snackbar.Add($"Imported {Path.GetFileName(paths[0])}", Severity.Success);
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException or FormatException or ArgumentException)
        {
            Snackbar.Add($"Could not import the request: {e.Message}", Severity.Error);
        }
    }
}
