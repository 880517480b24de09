/*
 * Dialog that lists import items, each carrying a voice, and marks the view model's selected voice
 * with a check icon. Clicking an item writes its voice to the view model and then clears the list
 * selection. The one-way binding pushes that voice back into SelectedVoice, whose setter moves the
 * check icon. Containers realized later, for example while scrolling, get their icon set in
 * OnContainerContentChanging.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Tts;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions;

public sealed partial class PronunciationExceptionImportView : SnapDialog
{
    /// <summary>
    /// Binds the view model's SelectedVoice one way into this view's SelectedVoice setter.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PronunciationExceptionImportView, PronunciationExceptionImportViewModel>
        BindingDescription = new()
        {
            { v => v.SelectedVoice, vm => vm.SelectedVoice },
        };

    private SimpleOneWayBindingContext<PronunciationExceptionImportView, PronunciationExceptionImportViewModel> _bindingContext;
    /// <summary>
    /// Holds the voice that currently shows the check, so the setter can hide it before switching.
    /// </summary>
    private TtsVoiceInfo _selectedVoice;

    public PronunciationExceptionImportView(PronunciationExceptionImportViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        ImportListView.SelectionChanged += ListViewSelectionChanged;
        ImportListView.ContainerContentChanging += OnContainerContentChanging;
        DataContextHandler.DataContext = viewModel;
    }

    public PronunciationExceptionImportViewModel ViewModel => (PronunciationExceptionImportViewModel)DataContext;

    public TtsVoiceInfo SelectedVoice
    {
        get => _selectedVoice;
        set
        {
            // Hides the old check before storing the new voice. If a voice has no realized
            // container, FindItemByValue returns null and no icon changes.
            SetCheckVisibility(FindItemByValue(_selectedVoice), false);
            _selectedVoice = value;
            SetCheckVisibility(FindItemByValue(_selectedVoice), true);
        }
    }

    protected override void InitializeBindings()
    {
        // Disposes any earlier context so that repeated initialization keeps only one live
        // context.
        _bindingContext?.Dispose();
        _bindingContext = null;

        _bindingContext = new SimpleOneWayBindingContext<PronunciationExceptionImportView, PronunciationExceptionImportViewModel>(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ImportListView.SelectionChanged -= ListViewSelectionChanged;
            ImportListView.ContainerContentChanging -= OnContainerContentChanging;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender,
                                          SelectionChangedEventArgs e)
    {
        // The stub item is ignored; only real import items change the view model.
        if (ImportListView.SelectedItem is PronunciationExceptionImportItemBase item and not NoPronunciationExceptionVoicesStub)
        {
            ViewModel.SelectedVoice = item.VoiceInfo;
        }

        // Clearing the selection lets the same item be clicked again and leaves the check icon as
        // the only marker. It also raises SelectionChanged again, but SelectedItem is then null,
        // so the branch above is skipped.
        ImportListView.SelectedIndex = -1;
    }

    private void OnContainerContentChanging(ListViewBase sender,
                                            ContainerContentChangingEventArgs args)
    {
        var listViewItem = args.ItemContainer as ListViewItem;
        var item = args.Item as PronunciationExceptionImportItemBase;

        // A recycled container may still show a check from an earlier item, so visibility is set
        // explicitly in both directions.
        var isSelected = item is not null && Equals(item.VoiceInfo, ViewModel.SelectedVoice);

        SetCheckVisibility(listViewItem, isSelected);
    }

    private static void SetCheckVisibility(ListViewItem listViewItem,
                                           bool visible)
    {
        // Null containers, and templates without a SymbolIcon named CheckIcon, are left unchanged.
        if (listViewItem?.FindChild("CheckIcon") is SymbolIcon icon)
        {
            icon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private ListViewItem FindItemByValue(TtsVoiceInfo voiceInfo)
    {
        if (ImportListView.Items is null)
        {
            return null;
        }

        // The cast assumes that every item derives from PronunciationExceptionImportItemBase. A
        // null voice matches the first item whose VoiceInfo is null.
        var itemWithMatchingVoiceInfo = ImportListView.Items.FirstOrDefault(item => Equals(((PronunciationExceptionImportItemBase)item).VoiceInfo,
                                                                                           voiceInfo));
        // ContainerFromItem yields no ListViewItem when nothing matched or the match is not
        // realized, so the method returns null in those cases.
        if (ImportListView.ContainerFromItem(itemWithMatchingVoiceInfo) is ListViewItem listViewItem)
        {
            return listViewItem;
        }

        return null;
    }
}
