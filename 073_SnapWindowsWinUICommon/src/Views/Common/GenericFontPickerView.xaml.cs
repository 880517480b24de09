/*
 * Shows font names in a list, writes the tapped name into the view model's Value, and marks the
 * current font with a check icon. A shared one-way binding description copies the view model's
 * Value into SelectedFontName. The SelectedFontName setter hides the check on the old item's
 * container and shows it on the new one. Because list containers are reused,
 * OnContainerContentChanging reapplies the check state and the title font each time a container is
 * filled. Selection is cleared after every tap, so the check icon is the only lasting marker.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class GenericFontPickerView : EditorPage
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance; each binding context
    /// created in InitializeBindings reads it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GenericFontPickerView, GenericFontPickerViewModel> BindingDescription;

    private SimpleOneWayBindingContext<GenericFontPickerView, GenericFontPickerViewModel> _bindingContext;
    private string _selectedFontName;

    private readonly IFontService _fontService = CoreIoc.Provider.Resolve<IFontService>();

    static GenericFontPickerView()
    {
        var description = new SimpleOneWayBindingDescription<GenericFontPickerView, GenericFontPickerViewModel>();
        description.Add(v => v.SelectedFontName, vm => vm.Value);
        BindingDescription = description;
    }

    public GenericFontPickerView()
    {
        InitializeComponent();

        FontPickerList.ContainerContentChanging += OnContainerContentChanging;
        FontPickerList.SelectionChanged += ListViewSelectionChanged;
    }

    public GenericFontPickerViewModel ViewModel => (GenericFontPickerViewModel)DataContext;

    public string SelectedFontName
    {
        get => _selectedFontName; set
        {
            // The check is hidden on the old font before the field changes. An item with no
            // realized container gives null here, which SetCheckVisibility ignores; its check is
            // set later, when its container is filled.
            SetCheckVisibility(FindItemByValue(_selectedFontName), false);
            _selectedFontName = value;
            
            SetCheckVisibility(FindItemByValue(_selectedFontName), true);
        }
    }

    protected override void InitializeBindings()
    {
        // The previous context is disposed first, so repeated calls leave only the newest context
        // alive.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<GenericFontPickerView, GenericFontPickerViewModel>(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            FontPickerList.ContainerContentChanging -= OnContainerContentChanging;
            FontPickerList.SelectionChanged -= ListViewSelectionChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null or non-string item, as after the deselect below, ends the handler here.
        if (FontPickerList.SelectedItem is not string fontName)
        {
            return;
        }

        // The font name goes to the view model, and the binding carries Value back into
        // SelectedFontName, which moves the check.
        ViewModel.Value = fontName;

        if (FontPickerList.ContainerFromItem(fontName) is ListViewItem listViewItem)
        {
            // Workaround to deselect the listview selection
            listViewItem.IsSelected = false;
        }
    }

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // A container may arrive holding a different item than before, so its check state is
        // computed again on every call instead of being kept.
        ListViewItem listViewItem = args.ItemContainer as ListViewItem;

        string fontName = args.Item as string;
        // The comparison is ordinal, so "Arial" and "arial" count as different names.
        bool selected = fontName != null && fontName.Equals(_selectedFontName, StringComparison.Ordinal);
        SetCheckVisibility(listViewItem, selected);

        if (listViewItem.FindChild("Title") is TextBlock title && fontName != null)
        {
            // Each title is drawn in its own font, looked up through the font service.
            title.FontFamily = new Microsoft.UI.Xaml.Media.FontFamily(_fontService.GetBestMatchingFontId(fontName, false));
        }
    }

    /// <summary>
    /// A null container, or a template with no CheckIcon child, makes this a no-op.
    /// </summary>
    private static void SetCheckVisibility(ListViewItem listViewItem, bool visible)
    {
        if (listViewItem?.FindChild("CheckIcon") is SymbolIcon icon)
        {
            icon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        } 
    }

    private ListViewItem FindItemByValue(string fontName)
    {
        if (FontPickerList.Items == null)
        {
            return null;
        }
        
        // Only realized items have containers, so a matching item scrolled out of view still
        // yields a null ListViewItem.
        string listViewItem = (string) FontPickerList.Items.FirstOrDefault(f => ((string)f).Equals(fontName, StringComparison.Ordinal));

        return FontPickerList.ContainerFromItem(listViewItem) as ListViewItem;
    }
}
