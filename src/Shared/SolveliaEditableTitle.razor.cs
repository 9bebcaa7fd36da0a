/*
 * Shows a title in a text field that switches between display and edit mode through an adornment
 * button. Entering edit mode snapshots Value into _clone, and cancelling restores it. Blur or
 * Enter commits the edit. HandleBlur waits 100 ms and checks handlingClick so that a blur caused
 * by clicking the adornment does not commit. The new value is sent through ValueChanged, with a
 * snackbar confirmation, only when it differs from a non-blank snapshot.
 */
using BlazorMonaco;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Solvelia.Components.Theme;
using EventCallback = Microsoft.AspNetCore.Components.EventCallback;

namespace Solvelia.Components.Shared
{
    public partial class SolveliaEditableTitle : SolveliaBaseComponent
    {
        #region Properties

        [Parameter]
        public string EditIcon { get; set; } = SolveliaIcons.Edit;

        [Parameter]
        public string CancelIcon { get; set; } = SolveliaIcons.CancelEdit;

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Inject]
        public ISnackbar Snackbar { get; set; }

        [Parameter]
        public Typo Typo { get; set; } = Typo.h5;

        [Parameter]
        public bool SmallIcon { get; set; }

        /// <summary>
        /// True means display mode; GetIcon and GetLabel follow it.
        /// </summary>
        private bool ReadOnly = true;

        public MudTextField<string> Component => _component;

        #endregion Properties

        public string GetIcon()
        {
            // In display mode with SmallIcon set, this yields EditIcon followed by " small-icon".
            return (ReadOnly ? EditIcon : CancelIcon) + (SmallIcon ? " small-icon" : "");
        }

        public string GetLabel()
        {
            if (!ReadOnly)
            {
                return "Cancel";
            }

            return "Edit";

        }

        private MudBlazor.MudTextField<string> _component;
        string _clone;
        bool handlingClick;
        async Task HandleAdornmentClick()
        {
            // Blocks re-entry while FocusAsync is pending and signals HandleBlur to stand down.
            if (handlingClick) return;
            handlingClick = true;
            if (ReadOnly)
            {
                _clone = Value;
                ReadOnly = false;
                StateHasChanged();
                // The render comes first so the field is editable when it receives focus.
                await _component.FocusAsync();
            }
            else
            {
                ReadOnly = true;
                Value = _clone;
                StateHasChanged();
                // Clearing the snapshot makes a following HandleBlur see a blank _clone and skip
                // the commit.
                _clone = "";
            }
            handlingClick = false;
        }

        async Task HandleBlur()
        {
            // Gives a pending adornment click time to set handlingClick first.
            await Task.Delay(100);
            if (handlingClick) { await Task.CompletedTask; return; }
            ReadOnly = true;

            StateHasChanged();

            // A snapshot of "Old" with a Value of "New" commits, while a blank snapshot never
            // commits.
            if (!string.IsNullOrWhiteSpace(_clone) &&  _clone != Value)
            {
                // Updating the snapshot keeps a second blur or Enter from committing the same
                // value again.
                _clone = Value;
                await this.ValueChanged.InvokeAsync(Value);

                ReadOnly = true;
                Snackbar.Add("Succesfully updated collection", Severity.Success);
                StateHasChanged();
            }

           
        }

        protected async Task HandleKeyDown(KeyboardEventArgs args)
        {
            
                // Accepts both the main Enter key and the keypad Enter key.
                if (args.Code == KeyCode.Enter.ToString() || args.Code == "NumpadEnter")
                {
                    await this.HandleBlur();
                }
            

        }
    }
}
