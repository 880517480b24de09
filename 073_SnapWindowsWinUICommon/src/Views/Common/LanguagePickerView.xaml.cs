/*
 * Passes the language the user picks from the list to the view model's SelectedLanguage, then
 * clears the list's selection so it keeps no highlighted item. The selection handler is attached
 * once the XAML has loaded and detached on disposal.
 */
namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class LanguagePickerView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
        /// <summary>
        /// LanguagePickerView
        /// </summary>
        public LanguagePickerView()
        {
            InitializeComponent();

            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// View model for the control
        /// </summary>
        public Snap.Core.ViewModels.Common.LanguagePickerViewModel ViewModel => (Snap.Core.ViewModels.Common.LanguagePickerViewModel)this.DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;
            }

            base.Dispose(disposing);
        }


        private void ListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (ListView.SelectedItem is Snap.Core.ViewModels.Common.LanguageInfoItem languageInfoItem)
            {
                ViewModel.SelectedLanguage = languageInfoItem;
            }

            // The reset lets the same language be picked again, and the SelectionChanged it raises
            // finds no LanguageInfoItem, so the view model is left alone.
            ListView.SelectedIndex = -1;
        }
    }
}
