namespace Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor;

using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.VocabPlanner.ListEditor;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using System.Linq;
using System.IO;
using global::Windows.Storage;

/// <summary>
/// Dialog for managing vocabulary lists
/// </summary>
public sealed partial class VocabListManagementDialogView : SnapDialog
{
    #region Constructors

    /// <summary>
    /// Creates the dialog for the given view model
    /// </summary>
    /// <param name="viewModel">The view model of the dialog</param>
    public VocabListManagementDialogView(VocabListManagementDialogViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        this.InitializeComponent();
        this.VocabListsListView.SelectionChanged += this.OnVocabListsListViewSelectionChanged;
        this.VocabListsListView.ContainerContentChanging += this.OnVocabListsListViewContainerContentChanging;
        // The export command lives in the view because the save picker needs the parent window.
        this.ExportVocabListToFileCommand = new MvxAsyncCommand<VocabListViewModel>(this.ExportVocablListToFile);
        this.DataContextHandler.DataContext = viewModel;
    }

    #endregion

    #region Protected Methods

    /// <inheritdoc/>
    protected override void InitializeBindings()
    {
        base.InitializeBindings();
        _viewModelBindingContext = new SimpleOneWayBindingContext<VocabListManagementDialogView, VocabListManagementDialogViewModel>(this, this.ViewModel, ViewModelBindingDescription, true);
    }

    /// <inheritdoc/>
    protected override void OnLoaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs routedEventArgs)
    {
        base.OnLoaded(sender, routedEventArgs);
        // Applies the check icon to the containers that exist once the dialog has loaded.
        this.UpdateSelection();
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.VocabListsListView.SelectionChanged -= this.OnVocabListsListViewSelectionChanged;
            this.VocabListsListView.ContainerContentChanging -= this.OnVocabListsListViewContainerContentChanging;
            // Stops view model changes from reaching the properties below after disposal.
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Called when the selection of the currently selected vocab list on has changed.
    /// </summary>
    private void OnVocabListsListViewSelectionChanged(
        object sender,
        Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        var selectedVocabList = e.AddedItems.FirstOrDefault() as VocabListViewModel;
        if (selectedVocabList is null)
        {
            return;
        }

        this.ViewModel.SelectVocabList(selectedVocabList);
        // Clearing the selection keeps the check icon as the only marker of the current list and
        // lets the same list be picked again. Clearing raises this handler once more with no added
        // items, which returns early above.
        this.VocabListsListView.SelectedIndex = -1;
    }

    /// <summary>
    /// Called when a Vocab List has loaded and its image can be displayed - updates the selection
    /// </summary>
    private void OnVocabListsListViewContainerContentChanging(
        Microsoft.UI.Xaml.Controls.ListViewBase sender,
        Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
    {
        // Containers are created or recycled as the list scrolls, so the check icons are reapplied
        // every time one changes. A recycled container may still show the icon from another item.
        this.UpdateSelection();
    }

    /// <summary>
    /// Exports the given vocabulary list to a file chosen by the user
    /// </summary>
    private async Task ExportVocablListToFile(VocabListViewModel vocabListViewModel)
    {
        global::Windows.Storage.Pickers.FileSavePicker savePicker =
            new()
            {
                SuggestedStartLocation =
                    global::Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,

                SuggestedFileName = vocabListViewModel.Name
            };

        savePicker.FileTypeChoices.Add(
            ViewModel.FileTypeText,
            new List<string> { this.ViewModel.VocabListFileExtension });

        // The picker must be tied to the parent window before it is shown in a desktop WinUI app.
        savePicker.InitializeForWindow(this.GetParentWindow());

        StorageFile savefile = await savePicker.PickSaveFileAsync();
        // The picker returns null when the user cancels. Nothing is written in that case.
        if (savefile == null)
        {
            return;
        }

        using (var stream = await savefile.OpenStreamForWriteAsync())
        {
            // Truncates an existing file chosen for overwrite. Without this, a shorter export
            // would leave trailing bytes of the old content.
            stream.SetLength(0);
            this.ViewModel.ExportVocabListToFile(vocabListViewModel, stream);
        }
    }

    /// <summary>
    /// Updates the vocabulary list with the check image on it, based on the current vocabulary list
    /// </summary>
    private void UpdateSelection()
    {
        foreach (var llist in VocabListsListView.Items)
        {
            var listItem = (VocabListViewModel)llist;
            // ContainerFromItem returns null for items whose container is not realized yet. Those
            // items are skipped here and handled when their container arrives through
            // ContainerContentChanging.
            if (this.VocabListsListView.ContainerFromItem(listItem)?.FindChild("CurrentListCheckIcon") is CompositionImage img)
            {
                if (listItem.Equals(this.CurrentList))
                {
                    img.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    // This only happens when the current item's container is realized, and only
                    // once per change of the current list, so later container changes do not scroll.
                    if (_scrollToCurrentList)
                    {
                        _scrollToCurrentList = false;
                        this.VocabListsListView.ScrollIntoView(listItem);
                    }
                }
                else
                {
                    img.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                }
            }
        }

        this.VocabListsListView.SelectedIndex = -1;
    }

    #endregion

    #region Private Fields

    private static readonly SimpleOneWayBindingDescription<VocabListManagementDialogView, VocabListManagementDialogViewModel> ViewModelBindingDescription =
        new()
        {
            { v => v.CurrentList, vm => vm.CurrentList },
            { v => v.CreateVocabListChooserViewModel, vm => vm.CreateVocabListChooserViewModel },
            { v => v.NativeShareDialogViewModel, vm => vm.NativeShareDialogViewModel },
        };

    private VocabListViewModel _currentList;

    private bool _scrollToCurrentList = true;

    private NativeShareDialogView _nativeShareDialog;

    private SimpleOneWayBindingContext<VocabListManagementDialogView, VocabListManagementDialogViewModel> _viewModelBindingContext;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the view model
    /// </summary>
    public VocabListManagementDialogViewModel ViewModel => (VocabListManagementDialogViewModel)DataContextHandler.DataContext;

    /// <summary>
    /// Gets or sets the current vocab list
    /// </summary>
    public VocabListViewModel CurrentList
    {
        get => _currentList;
        set
        {
            _currentList = value;
            _scrollToCurrentList = true;
            // Runs when the binding pushes a new current list, so the check icon moves with it.
            UpdateSelection();
        }
    }

    /// <summary>
    /// Gets or sets the create vocab list chooser view model.  Setting to non-null value opens the flyout with the ways to create a new list
    /// </summary>
    public CreateVocabListChooserViewModel CreateVocabListChooserViewModel
    {
        get => ViewModel?.CreateVocabListChooserViewModel;
        set
        {
            // Any open flyout is closed first. A null value only closes it, and a non-null value
            // reopens it at the new-list button.
            if (NewListFlyout.IsOpen)
            {
                NewListFlyout.Hide();
            }

            if (value is null)
            {
                return;
            }

            NewListFlyout.ShowAt(NewListButton);
        }
    }

    /// <summary>
    /// Gets or sets the Native Share Dialog View Model created within this dialog
    /// </summary>
    public Snap.Core.ViewModels.Content.NativeShareDialogViewModel NativeShareDialogViewModel
    {
        get => ViewModel?.NativeShareDialogViewModel;
        set
        {
            // A null value disposes the share dialog created for the previous view model.
            if (value is null)
            {
                _nativeShareDialog?.Dispose();
                _nativeShareDialog = null;
                return;
            }

            _nativeShareDialog = new NativeShareDialogView(value, this.GetParentWindow());
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Gets the command to export a vocab list to a file
    /// </summary>
    public IMvxCommand<VocabListViewModel> ExportVocabListToFileCommand { get; }

    #endregion
}
