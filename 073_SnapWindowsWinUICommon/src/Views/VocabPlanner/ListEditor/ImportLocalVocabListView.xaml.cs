/*
 * Lets the user pick a local vocab list file and passes it to the view model. The constructor
 * wires the browse button and stores the view model as DataContextHandler's data context, which
 * ViewModel casts back; Dispose unhooks the button. Browsing opens a picker filtered to the list
 * file extension and records any chosen file.
 */
#pragma warning disable CS8305, CS1591, CS0612, CA1416
using System;
using System.IO;
using global::Windows.Storage;
using global::Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.VocabPlanner.ListEditor;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor
{
    /// <summary>
    /// Control for importing local vocab lists.
    /// </summary>
    public sealed partial class ImportLocalVocabListView : SnapDialog
    {
        /// <summary>
        /// Creates a new ImportLocalVocabListView. 
        /// </summary>
        /// <param name="viewModel">Viewmodel the list is imported through</param>
        public ImportLocalVocabListView(ImportLocalVocabListViewModel viewModel) : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            BrowseButton.Click += OnBrowseButtonClick;
            // ViewModel casts this value back, so it must be set here before ViewModel is read.
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// Returns the ImportLocalVocabListViewModel for this view.
        /// </summary>
        public ImportLocalVocabListViewModel ViewModel =>
            (ImportLocalVocabListViewModel)DataContextHandler.DataContext;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler added in the constructor so the button no longer references
                // this dialog.
                BrowseButton.Click -= OnBrowseButtonClick;
            }

            base.Dispose(disposing);
        }

        private async void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var pickAFile = new FileOpenPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                FileTypeFilter = { ImportLocalVocabListViewModel.VocabListFileExtension }
            };

            // In a desktop app the picker must be bound to a window before it is shown.
            pickAFile.InitializeForWindow(this.GetParentWindow());

            var file = await pickAFile.PickSingleFileAsync();
            // A null file means the picker was cancelled, so the view model stays unchanged.
            if (file != null)
            {
                // The stream is opened only when the descriptor calls this delegate, which blocks
                // on the async open.
                ViewModel.SelectedVocabList =
                    new VocabListFileDescriptor(
                        ViewModel.PageSet,
                        file.Path,
                        () => file.OpenReadAsync().AsTask().GetAwaiter().GetResult().AsStreamForRead());

                ViewModel.LocalFilePath = file.Path;
            }
        }
    }
}
