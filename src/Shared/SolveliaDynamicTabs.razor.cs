/*
 * Runs a tab strip over a MudDynamicTabs in one of two modes. When Items is set, the parent owns
 * the list and this component raises ItemAdded, ItemClosed, TabChanged and TabDuplicated for it to
 * act on. When Items is null, the component keeps its own UserTabs list keyed by Guid. Changes set
 * _stateHasChanged, which OnAfterRender consumes to trigger one extra render so they appear
 * afterwards. The callbacks await Task.Yield after notifying the parent so its re-render can
 * update DynamicTabs.Panels before a panel is activated, and DynamicTabs must already hold the
 * rendered tabs before any activation call.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Solvelia.Components.Http.Models;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Shared
{
    public partial class SolveliaDynamicTabs<T> : SolveliaBaseComponent
    {
        #region Parameters

        /// <summary>
        /// When set, tabs come from these items and each item is cast to SolveliaNetworkRequest, so T
        /// must be that type; when null, the component keeps its own UserTabs list instead.
        /// </summary>
        [Parameter] public List<T> Items { get; set; }

        [Parameter] public Func<T, string> ItemLabelDisplayFunc { get; set; }

        [Parameter] public RenderFragment ItemContentDisplay { get; set; }

        [Parameter] public EventCallback<T> ItemClosed { get; set; }
        [Parameter] public EventCallback ItemAdded { get; set; }

        [Parameter] public EventCallback<T> TabChanged { get; set; }

        [Parameter] public EventCallback<T> TabDuplicated { get; set; }

        [Parameter] public Color Color { get; set; } = Color.Primary;
        [Parameter] public bool Rounded { get; set; } = false;
        [Parameter] public int Elevation { get; set; } = 4;

        #endregion Parameters

        #region Properties
        /// <summary>
        /// Used only when Items is null; AddTab and RemoveTab read and write it.
        /// </summary>
        public List<TabView> UserTabs { get; set; } = new();

        public MudDynamicTabs DynamicTabs;

        public class TabView<T>
        {
            public string Label { get; set; }
            public T ChildContent { get; set; }
            public Guid Id { get; set; }
            public bool ShowCloseIcon { get; set; } = true;
        }

        public class TabView
        {
            public string Label { get; set; }
            public string Content { get; set; }
            public Guid Id { get; set; }
            public bool ShowCloseIcon { get; set; } = true;
        }

        /// <summary>
        /// Points at the newest tab: after AddTab with three user tabs it is 2, while in Items mode
        /// AddTabCallback sets it to Items.Count.
        /// </summary>
        public int UserIndex;

        #endregion Properties

        #region Fields
        /// <summary>
        /// Set by every mutation and cleared in OnAfterRender, so several changes in one pass cost
        /// a single extra render.
        /// </summary>
        bool      _stateHasChanged;
        bool      _showCloseIcon = false;

        #endregion Fields

        #region Methods

        /// <summary>
        /// The index must be within DynamicTabs.Panels; the default of 0 selects the first tab.
        /// </summary>
        public void ActivateTab(int index = 0)
        {

            DynamicTabs.ActivatePanel(DynamicTabs.Panels[index]);
            StateHasChanged();
        }

        public void ActivateLastTab()
        {
            // With five panels this activates index 4.
            ActivateTab(DynamicTabs.Panels.Count -1);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);

            // The flag is cleared before StateHasChanged so the render it causes does not trigger
            // another one.
            if(_stateHasChanged )
            {
                _stateHasChanged = false;
                StateHasChanged();
            }
        }

        public void AddTab(Guid id, string label = "untitled")
        {
            this.UserTabs.Add(new SolveliaDynamicTabs<T>.TabView() { Id = id, Label = label, Content = "" });
            // Three tabs after the add give UserIndex 2.
            this.UserIndex = this.UserTabs.Count -1;
            _stateHasChanged = true;
        }

        public void RemoveTab(Guid id)
        {
            // An unknown id is ignored, and SingleOrDefault expects at most one tab per Id.
            var item = this.UserTabs.SingleOrDefault(t => (t.Id == id));
            if (item != null)
            {
                this.UserTabs.Remove(item);
                _stateHasChanged = true;
            }

        }

        public void ItemStateChanged()
        {
            _stateHasChanged = true;
        }

        async Task AddTabCallback()
        {
            
            // In local mode no parent callback runs and the new tab is named "untitled".
            if (Items == null)
            {
                AddTab(Guid.NewGuid(), "untitled");
                return;
            }

            await ItemAdded.InvokeAsync();
            await Task.Yield();

            StateHasChanged();

            // With three items after the parent's add, UserIndex becomes 3.
            UserIndex = this.Items.Count;

            // Relies on the parent's new item rendering as the last panel.
            DynamicTabs.ActivatePanel(DynamicTabs.Panels.Last());

           
            _stateHasChanged = true;
        }

        async Task CloseTabCallback(MudBlazor.MudTabPanel panel)
        {

            
                if (Items == null)
                {
                    RemoveTab((Guid)panel.ID);
                }
                else
                {


                    // If no item matches the panel's ID, item is default and is still passed to
                    // ItemClosed.
                    var item = Items.FirstOrDefault(x => ((SolveliaNetworkRequest)(object)x).Id.Equals((Guid)panel.ID));
                    // Captured before the parent removes the item, so the previously active tab
                    // can be found again afterwards.
                    var activeId = DynamicTabs.ActivePanel?.ID;

                    await ItemClosed.InvokeAsync(item);

                    // Yielding lets the parent's removal render. A background tab's close keeps the
                    // active tab; closing the active one takes the tab now at its index.
                    await Task.Yield();

                    var replacement = DynamicTabs.Panels.FirstOrDefault(p => Equals(p.ID, activeId)) ?? DynamicTabs.ActivePanel;
                    if (replacement != null)
                        DynamicTabs.ActivatePanel(replacement);

                    // If no panel remains, replacement is null and no item becomes active before
                    // the empty case below.
                    var newActive = replacement == null ? default : Items.FirstOrDefault(x => ((SolveliaNetworkRequest)(object)x).Id.Equals((Guid)replacement.ID));

                    // Receives default when no panel remains.
                    await TabChanged.InvokeAsync(newActive);

                    // Closing the last item immediately requests a new one through AddTabCallback,
                    // so the strip is refilled.
                    if(Items.Count == 0)
                    {
                        await AddTabCallback();
                    }

                 }
            
        }
        #endregion Methods

        /// <summary>
        /// Only forwards the item; the parent performs the copy.
        /// </summary>
        async Task HandleDuplicate(T item)
        {
            await TabDuplicated.InvokeAsync(item);
        }
    }
}
