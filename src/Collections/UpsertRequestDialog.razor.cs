/*
 * The request URI is bound straight to a text field that writes into the working copy, while the
 * method is held by a SimpleHttpRequestMethodSelector reached through a captured component
 * reference. After the first render the copy's existing method is pushed into that selector. On
 * Save the selector is validated, its selection is written back into the copy, and the copy is
 * returned as the dialog result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Http;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Shared;
using System.Net.Http;

namespace Solvelia.Components.Collections;

/// <summary>
/// Dialog for creating or editing a request's method and URI; it closes with the edited copy on
/// Save.
/// </summary>
public class UpsertRequestDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public HttpRequest InitialRequest { get; set; } = null!;

    /// <summary>
    /// Replaced in OnInitializedAsync before the first render; when InitialRequest is null, it and
    /// the parameter end up as the same new object.
    /// </summary>
    HttpRequest _newRequest = new HttpRequest();

    /// <summary>
    /// Set by reference capture during rendering, so it is null until the first render completes
    /// and must not be used earlier.
    /// </summary>
    private SimpleHttpRequestMethodSelector _httpSelector { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "min-width:40dvh;min-height:30dvh");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(12, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(3);
        builder.AddComponentParameter(4, "Class", "w-100");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<SimpleHttpRequestMethodSelector>(6);
            form.AddComponentReferenceCapture(7, selector => _httpSelector = (SimpleHttpRequestMethodSelector)selector);
            form.CloseComponent();

            form.OpenComponent<MudTextField<string>>(9);
            form.AddComponentParameter(10, "Value", _newRequest.RequestUri);
            // Writes into the copy only, so Cancel discards URI edits.
            form.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newRequest.RequestUri = value));
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SolveliaButton>(13);
        builder.AddComponentParameter(14, "Variant", Variant.Outlined);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<SolveliaButton>(19);
        builder.AddComponentParameter(20, "Color", Color.Primary);
        builder.AddComponentParameter(21, "Variant", Variant.Filled);
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, SaveClicked));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddContent(24, "Save")));
        builder.CloseComponent();
    }

    void Save()
    {
        MudDialog.Close(DialogResult.Ok(_newRequest));
    }

    void Cancel() => MudDialog.Cancel();

    protected override async Task OnInitializedAsync()
    {
        // Edits a copy of the passed request, so a cancelled edit leaves the caller's object as it
        // was; a missing request is replaced by a new one.
        _newRequest = InitialRequest?.Copy() ?? (InitialRequest = new HttpRequest());
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only on the first render, because the selector reference exists only from then and
        // repeating SetMethod would overwrite the user's later choice.
        if (firstRender)
        {
            if (!string.IsNullOrWhiteSpace(_newRequest?.Method?.Method))
            {
                await _httpSelector.SetMethod(_newRequest.Method!.Method);
                // Re-renders so the selector's newly set method is shown.
                StateHasChanged();
            }
        }
    }

    protected async void SaveClicked()
    {
        // Validation errors return early and keep the dialog open for correction.
        await _httpSelector.HttpSelector.Validate();

        if (_httpSelector.HttpSelector.HasErrors)
        {
            return;
        }

        // A blank selection clears the method to null rather than keeping the old one.
        if (!string.IsNullOrWhiteSpace(_httpSelector.SelectedMethod))
        {
            _newRequest.Method = new HttpMethod(_httpSelector.SelectedMethod);
        }
        else
        {
            _newRequest.Method = null;
        }


        Save();
    }
}
