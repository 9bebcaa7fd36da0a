/*
 * Backs a Razor panel that lists request collections, filters them by a search string, and lets
 * the user add, edit, delete and restore collections and their requests. Each change goes to the
 * collections service first; the component then either edits its in-memory list to match or
 * reloads the whole list, and calls StateHasChanged so the view redraws. The selected collection
 * and the details-open flag are shared state: opening a card sets both, clearing resets both, and
 * a reload repoints the selection at the fresh object with the same Id. Dialog results are applied
 * only when the dialog was not canceled, and deletions offer an undo through the snackbar that
 * re-adds the item via the service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared.Notifications;
using Solvelia.Components.Theme;
using System.Net.Http.Headers;
using RequestModel = Solvelia.Components.Http.Models.HttpRequest;

namespace Solvelia.Components.Collections;

public partial class CollectionsPanel
{
    [Inject]
    private ICollectionsService CollectionsService { get; set; }

    [Inject]
    private ISnackbar Snackbar { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private SolveliaAppState AppState { get; set; }

    [Inject]
    private ILogger<CollectionsPanel> Logger { get; set; }

    /// <summary>
    /// A blank search returns the list unchanged. Otherwise a collection is kept if its name, any
    /// request's HTTP method, or any request's URI contains the search text, ignoring case; for
    /// example, "get" keeps a collection named "Users" that holds a GET request.
    /// </summary>
    protected List<Collection> FilterCollections(List<Collection> collections)
    {
        if (string.IsNullOrWhiteSpace(_searchString))
            return collections;

        return collections
            .Where(x => 
                x.Name.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ||
                x?.Requests?.Any(y => y.Method.Method.Contains(_searchString, StringComparison.OrdinalIgnoreCase)) == true ||
                x?.Requests?.Any(z => z.RequestUri.Contains(_searchString, StringComparison.OrdinalIgnoreCase)) == true )
            .ToList();
    }

    protected override async Task OnInitializedAsync()
    {
        _loading = true;
        try
        {
            // Task.Run moves the synchronous service call off the calling thread, and the finally
            // clears the loading flag even when loading throws.
            _collections = await Task.Run(() => CollectionsService.GetCollections());
        }
        finally
        {
            _loading = false;
        }
    }

    protected void ClearSelected()
    {
        _detailsOpen = false;
        _selectedCollection = null;
        
        StateHasChanged();
    }

    protected void OpenCollectionCardDetails(Collection c)
    {
        _selectedCollection = c;
        _detailsOpen = true;

        StateHasChanged();
    }

    /// <summary>
    /// Blank names and having no selection are ignored. The name is written both to the selected
    /// object and to the list entry with the same Id, because these can be separate objects; only
    /// the list entry is saved through the service.
    /// </summary>
    protected void UpdateSelectedCollectionName(string name)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(name) || _selectedCollection == null)
            {
                return;
            }

            _selectedCollection.Name = name;
            var collection = _collections.FirstOrDefault(x => x.Id.Equals(_selectedCollection.Id));
            if (collection == null)
            {
                return;
            }

            collection.Name = name;
            CollectionsService.UpdateCollection(collection);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error updating collection {CollectionId}", _selectedCollection?.Id);
            Snackbar.AddSolveliaError("Error updating collection", opts => opts.ErrorIcon = SolveliaIcons.Collection);
        }

        StateHasChanged();
    }

    protected async Task AddNewRequestToCollection(Collection collection)
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var dialog = await DialogService.ShowAsync<UpsertRequestDialog>("Add Request", options);
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            try
            {
                // The dialog's data is read as a request with `as`, so data of any other type is
                // passed on as null.
                CollectionsService.AddRequestToCollection(collection.Id, result.Data as RequestModel);
                Snackbar.AddSolveliaSuccess("Request added", opts => opts.SuccessIcon = SolveliaIcons.CollectionItemAdded);
                // Reloading replaces the list and repoints the selection, so the open details view
                // shows the added request.
                ReloadCollections();
            }
            catch (Exception)
            {
                Snackbar.AddSolveliaError("Error adding request");
            }
        }
    }

    protected async Task DeleteRequest(CollectionsDetailPanel.CollectionDetailPanelEventArgs args)
    {
        var collectionId = args.CollectionId;
        var request = args.Request;

        try
        {
            // The service is updated before the local list, so the view matches without a reload;
            // any exception in these steps shows an error instead.
            var collection = _collections.FirstOrDefault(x => x.Id == collectionId);
            CollectionsService.RemoveRequestFromCollection(collectionId, request.Id);            
            collection.Requests.Remove(request);

            // The undo closure keeps the removed request object and its collection, so undo can
            // re-add exactly what was removed.
            Snackbar.AddSuccessWithUndo("Successfully removed request", () => RestoreRequest(collection, request));
        }
        catch (Exception)
        {
            Snackbar.Add("Error deleting request", Severity.Error);
        }

        StateHasChanged();

    }

    private void RestoreRequest(Collection collection, RequestModel request)
    {
        CollectionsService.AddRequestToCollection(collection.Id, request);
        ReloadCollections();
    }

    /// <summary>Reloads the list from the service and points the open collection at its new copy.</summary>
    private void ReloadCollections()
    {
        _collections = CollectionsService.GetCollections();
        // With no selection, the lookup matches no Id and the selection stays null; if the
        // selected collection no longer exists after the reload, the selection becomes null.
        _selectedCollection = _collections.FirstOrDefault(x => x.Id == _selectedCollection?.Id);
        StateHasChanged();
    }

    protected async Task EditCollectionRequest(CollectionsDetailPanel.CollectionDetailPanelEventArgs args)
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog",
            MaxWidth = MaxWidth.Medium
        };

        var dialogx = new DialogParameters();
        // Passing InitialRequest pre-fills the dialog with the request being edited.
        dialogx.Add("InitialRequest", args.Request);
        var dialog = await DialogService.ShowAsync<UpsertRequestDialog>("Edit Request", dialogx, options);
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            try
            {
                var collection = _collections.FirstOrDefault(x => x.Id.Equals(args.CollectionId))
                    ?? throw new InvalidOperationException("Cannot update a collection that doesn't exist");

                var request = collection?.Requests.FirstOrDefault(x => x.Id == args.Request.Id)
                    ?? throw new InvalidOperationException("Cannot update request that doesn't exist");
                // The request is replaced at its own index so the order of requests is kept; the
                // whole collection is then saved.
                collection.Requests[collection.Requests.IndexOf(request)] = (RequestModel)result.Data!;

                CollectionsService.UpdateCollection(collection);
                ReloadCollections();
                Snackbar.Add("Updated request successfully", Severity.Success);
            }
            catch (Exception)
            {
                Snackbar.Add("Error updating request", Severity.Error);
            }
        }
    }

    protected async Task AddActiveRequestToCollection(Guid collectionId)
    {
        var activeRequest = AppState?.Active;

        var collection = _collections.FirstOrDefault(x => x.Id == collectionId);

        // Nothing happens unless the collection is in the list and there is an active request.
        if (collection == null || activeRequest == null || activeRequest?.Request == null)
        {
            await Task.CompletedTask;
            return;
        }

        // The service is updated first, then the local list; Requests is created if it is null so
        // the add cannot fail on it.
        CollectionsService.AddRequestToCollection(collectionId, activeRequest.Request);
        if(collection.Requests == null)
            collection.Requests ??= [];

        collection.Requests.Add(activeRequest.Request);
        
        StateHasChanged();
        Snackbar.Add($"Added `{activeRequest?.Request?.RequestUri ?? "request"}`", Severity.Success, opts => opts.SuccessIcon = SolveliaIcons.CollectionItemAdded);
    }

    protected async Task DeleteCollection(Collection c)
    {
        try
        {
            CollectionsService.DeleteCollection(c.Id);

            // Undo calls RestoreCollection with the deleted object.
            Snackbar.AddSuccessWithUndo("Successfully deleted collection", () => RestoreCollection(c));
        }
        catch (Exception)
        {
            Snackbar.Add("Error deleting collection", Severity.Error);
        }

        // The list is reloaded from the service whether or not the delete threw.
        _collections = CollectionsService.GetCollections();
        StateHasChanged();
    }

    private void RestoreCollection(Collection collection)
    {
        // The collection is restored by creating a new one from its captured name and requests
        // rather than by re-inserting the object.
        CollectionsService.CreateCollection(collection.Name, collection?.Requests?.ToArray());
        _collections = CollectionsService.GetCollections();

        StateHasChanged();
    }

    protected async Task OpenApiImportPrompt()
    {
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true,
            BackgroundClass = "solvelia-dialog"
        };

        var dialog = await DialogService.ShowAsync<ImportDialog>("Open API Import", options);
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            try
            {
                // The import dialog's data is read as a collection, and its name and requests are
                // used to create a new collection in the service.
                CollectionsService.CreateCollection((result.Data as Collection).Name, (result.Data as Collection).Requests?.ToArray());
                _collections = CollectionsService.GetCollections();

                StateHasChanged();
                Snackbar.Add($"Added `{(result.Data as Collection)?.Name ?? "new collection"}`", Severity.Success, opts => opts.SuccessIcon = SolveliaIcons.Collection);
            }
            catch (Exception)
            {
                Snackbar.Add("Error updating request", Severity.Error);
            }
        }
    }
}
