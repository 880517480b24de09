/*
 * Turns this page's list into navigation for user preference sub-editors, with SubEditorViewModel
 * copied one way from the view model. The constructor hooks list selection, InitializeBindings
 * builds the binding context against the current DataContext, and Dispose unhooks and releases
 * both. A selected item's Tag picks the sub-editor, and the item is then deselected.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings {
    using System.Linq;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Snap.Core.Common;
    using Snap.Core.ViewModels.Editor.UserSettings;
    using Snap.Windows.WinUI.Common.Views.Common;

    /// <summary>
    /// Displays the <see cref="UserSettingsPreferencesView"/>.
    /// </summary>
    public sealed partial class UserSettingsPreferencesView : ParentEditorPage {
        /// <summary>
        /// The Binding Description.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<UserSettingsPreferencesView, UserSettingsPreferencesViewModel> BindingDescription =
            new SimpleOneWayBindingDescription<UserSettingsPreferencesView, UserSettingsPreferencesViewModel>
                ()
            .Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);

        /// <summary>
        /// The Binding Context.
        /// </summary>
        private SimpleOneWayBindingContext<UserSettingsPreferencesView, UserSettingsPreferencesViewModel>? _bindingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSettingsPreferencesView"/> class.
        /// </summary>
        public UserSettingsPreferencesView()
        {
            this.InitializeComponent();
            this.ListView.SelectionChanged += this.ListViewSelectionChanged;
        }

        /// <summary>
        /// Gets the ViewModel.
        /// </summary>
        public UserSettingsPreferencesViewModel ViewModel => (UserSettingsPreferencesViewModel)this.DataContext;

        /// <inheritdoc/>
        protected override void InitializeBindings()
        {
            // Releases any earlier context first, so repeated calls don't leave two contexts
            // pushing values into this view.
            this._bindingContext?.Dispose();
            this._bindingContext = null;

            this._bindingContext = new SimpleOneWayBindingContext<UserSettingsPreferencesView, UserSettingsPreferencesViewModel>(this, this.ViewModel, BindingDescription, true);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                this.ListView.SelectionChanged -= this.ListViewSelectionChanged;
                this._bindingContext?.Dispose();
                this._bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts; non-ListViewItem entries or events with no added
            // items give null and are ignored.
            var listViewItem = e.AddedItems?.FirstOrDefault() as ListViewItem;
            if (listViewItem == null) {
                return;
            }

            if (listViewItem.Tag != null) {
                // Tag must hold a boxed UserSettingsPreferencesSubEditorType for this unboxing
                // cast; an item without a Tag opens nothing but is still deselected.
                this.ViewModel.ShowSubEditor((UserSettingsPreferencesSubEditorType)listViewItem.Tag);
            }

            // Clearing selection lets the same item be tapped again; the SelectionChanged this
            // raises has no added items and returns early above.
            listViewItem.IsSelected = false;
        }
    }
}
