/*
 * Wraps a BlazorMonaco standalone editor set to JSON and exposes the instance through Editor. Text
 * is copied into _text on initialization and on every parameter update. Read-only mode comes from
 * ReadOnly when the editor is built, and ToggleReadonly flips it later on the live editor.
 */
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Editor = BlazorMonaco.Editor.Editor;

namespace Solvelia.Components.Shared
{
    public partial class SolveliaEditor
    {
        #region Properties

        [Parameter]
        public string EditorId { get; set; } = "solvelia-editor";
        [Parameter]
        public string Text { get; set; } = "{ \n\n }";

        [Parameter]
        public bool ReadOnly { get; set; } = true;

        [Parameter]
        public EventCallback OnDidInit { get; set; }

        public StandaloneCodeEditor Editor => _editor;
        #endregion

        #region Fields

        private StandaloneCodeEditor _editor;

        #endregion

        public async Task ToggleReadonly()
        {
           // Reads the editor's current readOnly option and writes back its negation; _editor must
           // already be bound.
           await _editor.UpdateOptions(new EditorUpdateOptions { ReadOnly = !(await _editor.GetOptions()).Get<bool>(EditorOption.readOnly) });

        }

        /// <summary>
        /// ReadOnly is read only at construction, and the initial content is this fixed value
        /// rather than Text.
        /// </summary>
        StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
        {
            return new StandaloneEditorConstructionOptions
            {
                ReadOnly = ReadOnly,
                AutomaticLayout = true,
                Language = "json",
                Value = "{\n \n}"
            };
        }

        private string _text { get; set; } = "";

        /// <summary>
        /// Refreshes _text on every parameter update, so later changes to Text are picked up.
        /// </summary>
        protected override void OnParametersSet()
        {
            _text = this.Text;
            base.OnParametersSet();
        }

        protected override void OnInitialized()
        {
            _text = this.Text;
            base.OnInitialized();
        }
        protected override async Task OnInitializedAsync()
        {
          

        }

       

    }
}
