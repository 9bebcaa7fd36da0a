using System.Net.Http;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Readers;
using Mythetech.Framework.Infrastructure;
using Solvelia.Components.Infrastructure;
using Solvelia.Components.Http.Models;

namespace Solvelia.Components.Collections;

public interface ICollectionsService
{
    /// <summary>Copies of the saved collections.</summary>
    List<Collection> GetCollections();

    void CreateCollection(string name, HttpRequest[]? requests = null);

    /// <summary>Replaces the saved collection with the same Id, or adds it.</summary>
    void UpdateCollection(Collection collection);

    void DeleteCollection(Guid collectionId);

    void AddRequestToCollection(Guid collectionId, HttpRequest request);

    void RemoveRequestFromCollection(Guid collectionId, Guid requestId);

    /// <summary>A new, unsaved collection with one request per path and operation of the document at the address.</summary>
    Task<Collection> ImportFromOpenApiSpec(string url);
}

/// <summary>The collections, kept in collections.json in the app-data folder.</summary>
public class CollectionsService(AppDataFolder folder) : ICollectionsService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly object _lock = new();

    private string Path => folder.File("collections.json");

    public List<Collection> GetCollections()
    {
        lock (_lock)
            return Read();
    }

    public void CreateCollection(string name, HttpRequest[]? requests = null) =>
        Change(collections => collections.Add(Collection.Create(name, requests?.Select(r => r.Copy()).ToArray())));

    public void UpdateCollection(Collection collection) => Change(collections =>
    {
        var index = collections.FindIndex(c => c.Id == collection.Id);
        var copy = new Collection { Id = collection.Id, Name = collection.Name, Requests = collection.Requests?.Select(r => r.Copy()).ToList() };
        if (index < 0)
            collections.Add(copy);
        else
            collections[index] = copy;
    });

    public void DeleteCollection(Guid collectionId) => Change(collections => collections.RemoveAll(c => c.Id == collectionId));

    public void AddRequestToCollection(Guid collectionId, HttpRequest request) => Change(collections =>
    {
        var collection = collections.FirstOrDefault(c => c.Id == collectionId) ?? throw new KeyNotFoundException($"No collection {collectionId}");
        (collection.Requests ??= []).Add((request ?? throw new ArgumentNullException(nameof(request))).Copy());
    });

    /// <summary>Removes the first request with the Id (a collection can hold the same request twice).</summary>
    public void RemoveRequestFromCollection(Guid collectionId, Guid requestId) => Change(collections =>
    {
        var requests = collections.FirstOrDefault(c => c.Id == collectionId)?.Requests;
        var index = requests?.FindIndex(r => r.Id == requestId) ?? -1;
        if (index >= 0)
            requests!.RemoveAt(index);
    });

    public async Task<Collection> ImportFromOpenApiSpec(string url)
    {
        var address = new Uri(url);
        await using var stream = await Http.GetStreamAsync(address);
        var document = new OpenApiStreamReader().Read(stream, out var diagnostic);
        if (document?.Paths == null || document.Paths.Count == 0)
            throw new InvalidOperationException("No OpenAPI paths found: " + string.Join("; ", diagnostic.Errors.Select(e => e.Message)));

        var server = document.Servers?.FirstOrDefault()?.Url;
        var baseUrl = string.IsNullOrEmpty(server) ? new Uri(address, "/") : new Uri(address, server);
        var requests = document.Paths
            .SelectMany(path => path.Value.Operations.Select(operation => new HttpRequest
            {
                Method = new HttpMethod(operation.Key.ToString().ToUpperInvariant()),
                RequestUri = baseUrl.ToString().TrimEnd('/') + path.Key,
                DisplayUri = operation.Value.Summary,
            }))
            .Where(r => r.Method!.Method is "GET" or "POST" or "PUT" or "DELETE" or "PATCH" or "OPTIONS" or "HEAD")
            .ToArray();
        return Collection.Create(document.Info?.Title ?? address.Host, requests);
    }

    private List<Collection> Read() => JsonFile.Read<List<Collection>>(Path) ?? [];

    private void Change(Action<List<Collection>> change)
    {
        lock (_lock)
        {
            var collections = Read();
            change(collections);
            JsonFile.Write(Path, collections);
        }
    }
}
