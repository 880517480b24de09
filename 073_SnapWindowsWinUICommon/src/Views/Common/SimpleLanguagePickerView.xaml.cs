/*
 * Shows a list of languages and passes the row the user taps to the view model's SelectedItem,
 * then clears the list's own selection. The selection handler is attached in the constructor and
 * detached on dispose.
 */
using System.Runtime.CompilerServices;
using Snap.Windows.WinUI.Common.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Common;
namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class SimpleLanguagePickerView : EditorPage
    {
        /// <summary>
        /// The constructor of the SimpleLanguagePicker view.
        /// </summary>
        public SimpleLanguagePickerView()
        {
            this.InitializeComponent();
            this.ListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// The view model of this view.
        /// </summary>
        public SimpleLanguagePickerViewModel ViewModel
        {
            // The cast throws if DataContext holds another type. A null DataContext returns null.
            get => (SimpleLanguagePickerViewModel)DataContext;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pairs with the subscription in the constructor so the list no longer calls back
                // into this page.
                this.ListView.SelectionChanged -= ListViewSelectionChanged;
            }
            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (this.ListView.SelectedItem is LanguageInfoItem item)
            {
                this.ViewModel.SelectedItem = item;
            }
            // Clearing the selection lets the same row be picked again. The nested
            // SelectionChanged this causes finds no LanguageInfoItem, so it forwards nothing.
            this.ListView.SelectedIndex = -1;
        }
    }
}
