/*
 * A page-set picker that shows a list of page sets and can browse for a page-set file to import.
 * The view model's SelectedPageSet is mapped onto the view's SelectedPageSet. That setter moves a
 * check icon from the old item's container to the new one. Clicks in the list are passed to the
 * view model, and the list's own selection is then cleared, so the check icon alone marks the
 * choice. Recycled containers get their icon recomputed as they are filled. A picked file's path
 * and a stream factory are handed to the view model.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using IO = System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using MvvmCross.Platforms.WinUi.Presenters.Attributes;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class CreatePageSetPickerView
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance; each instance gets its
    /// own context from it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<CreatePageSetPickerView, CreatePageSetPickerViewModel>
        BindingDescription;

    private SimpleOneWayBindingContext<CreatePageSetPickerView, CreatePageSetPickerViewModel>? _bindingContext;
    private StorageFile? _importFile;
    private NewPageSetItemInfo? _selectedPageSet;

    static CreatePageSetPickerView()
    {
        SimpleOneWayBindingDescription<CreatePageSetPickerView, CreatePageSetPickerViewModel> description = new();
        description.Add(v => v.SelectedPageSet, vm => vm.SelectedPageSet);
        BindingDescription = description;
    }

    public CreatePageSetPickerView()
    {
        InitializeComponent();
        PageSetList.SelectionChanged += ListViewSelectionChanged;
        PageSetList.ContainerContentChanging += OnContainerContentChanging;
        BrowseCommand = new MvxAsyncCommand(ShowFileBrowseDialog);
    }

    /// <summary>
    /// Gets the <see cref="CreatePageSetPickerViewModel"/> that the
    /// view is bound to.
    /// </summary>
    public new CreatePageSetPickerViewModel ViewModel => (CreatePageSetPickerViewModel)DataContext;

    public NewPageSetItemInfo? SelectedPageSet
    {
        get => _selectedPageSet;
        // The old item is unchecked before the field changes, because FindItemByValue looks up
        // whatever the field holds. If an item has no realized container, the lookup yields null
        // and nothing is drawn; OnContainerContentChanging sets the icon when the container
        // appears.
        set
        {
            SetCheckVisibility(FindItemByValue(_selectedPageSet), false);
            _selectedPageSet = value;
            SetCheckVisibility(FindItemByValue(_selectedPageSet), true);
        }
    }

    public string FileLocationText => Strings.FileLocation;

    public string BrowseText => Strings.Browse;

    public IMvxCommand BrowseCommand { get; }

    protected override void InitializeBindings()
    {
        // Unwire any DataContext binding:
        _bindingContext?.Dispose();
        // Disposing the previous context first means repeated calls keep only one live binding
        // context.
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext
            < CreatePageSetPickerView, CreatePageSetPickerViewModel
            >(this, ViewModel, BindingDescription, true);

        base.InitializeBindings();
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            PageSetList.SelectionChanged -= ListViewSelectionChanged;
            PageSetList.ContainerContentChanging -= OnContainerContentChanging;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.UnconventionalDispose(disposing);
    }

    private async Task ShowFileBrowseDialog()
    {
        FileOpenPicker fileOpenPicker = new()
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ViewModel.PageSetFileExtension }
        };
        // Desktop WinUI pickers must be tied to a window handle before they can be shown.
        fileOpenPicker.InitializeForWindow(this.GetParentWindow());

        // The result is null if the user cancels, and the view model is then left as it was.
        StorageFile? pickedFile = await fileOpenPicker.PickSingleFileAsync();
        if (pickedFile != null)
        {
            _importFile = pickedFile;
            ViewModel.LocalFilePath = _importFile.Path;
            // Each call opens a new read stream and waits synchronously for the open to finish.
            // The closure reads the _importFile field at call time, so a later pick changes what
            // it opens.
            Func<IO.Stream> lambdaFunc = () =>
                _importFile.OpenReadAsync().AsTask().GetAwaiter().GetResult().AsStreamForRead();
            ViewModel.LocalFileStreamProvider = lambdaFunc;
        }
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PageSetList.SelectedItem is NewPageSetItemInfo info)
        {
            ViewModel.SelectedPageSet = info;
        }

        // Clearing the index raises SelectionChanged again with no SelectedItem. The type test
        // above then skips it, so the view model is not reset.
        PageSetList.SelectedIndex = -1;
    }

    private void OnContainerContentChanging(
        ListViewBase sender,
        ContainerContentChangingEventArgs args)
    {
        ListViewItem? listViewItem = args.ItemContainer as ListViewItem;
        NewPageSetItemInfo? info = args.Item as NewPageSetItemInfo;

        // The item is checked only when both its descriptor and its group language code match the
        // current selection. This is the same rule FindItemByValue uses.
        bool visible =
            info != null
            && _selectedPageSet != null
            && info.Descriptor.Equals(_selectedPageSet.Descriptor)
            && Equals(info.GroupIsoLanguageCode, _selectedPageSet.GroupIsoLanguageCode);
        SetCheckVisibility(listViewItem, visible);
    }

    private static void SetCheckVisibility(ListViewItem? listViewItem, bool visible)
    {
        // Containers with no child named CheckIcon that is a SymbolIcon are left untouched.
        if (listViewItem?.FindChild("CheckIcon") is SymbolIcon checkIcon)
        {
            checkIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private ListViewItem? FindItemByValue(NewPageSetItemInfo? pageSet)
    {
        if (PageSetList.Items == null || pageSet == null)
        {
            return null;
        }

        object? item = PageSetList.Items.FirstOrDefault(info =>
                info is NewPageSetItemInfo otherPageSet
                && (pageSet.Descriptor.Equals(otherPageSet.Descriptor)
                    && pageSet.GroupIsoLanguageCode.Equals(otherPageSet.GroupIsoLanguageCode)));

        // The result is null when no item matches or the match has no realized container.
        return PageSetList.ContainerFromItem(item) as ListViewItem;
    }
}
