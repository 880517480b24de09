/*
 * Lists preference entries and, when one whose Tag holds a sub-editor type is picked, asks the
 * view model to show that sub-editor, then clears the selection. InitializeBindings disposes any
 * earlier binding context and builds a new one from a static description that maps the view
 * model's SubEditorViewModel onto the page's property of that name. Dispose unhooks the selection
 * handler and releases the context. The ViewModel property casts DataContext, so DataContext must
 * hold that view model before bindings are built or an entry is picked.
 */
#nullable enable
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Views.Common;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public sealed partial class SystemSettingsPreferencesView : ParentEditorPage
{
    #region Constructors

    public SystemSettingsPreferencesView()
    {
        this.InitializeComponent();
        this.ListView.SelectionChanged += this.ListViewSelectionChanged;
    }

    #endregion Constructors

    #region Public Properties

    public SystemSettingsPreferencesViewModel ViewModel
    {
        // A DataContext of another type makes this cast throw InvalidCastException; a null
        // DataContext yields null.
        get => (SystemSettingsPreferencesViewModel)DataContext;
    }

    #endregion Public Properties

    #region Protected Methods

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // Disposing first keeps a repeated call from leaving two live contexts pushing values onto
        // the same page.
        this._bindingContext?.Dispose();
        this._bindingContext = null;

        this._bindingContext = new SimpleOneWayBindingContext<
            SystemSettingsPreferencesView,
            SystemSettingsPreferencesViewModel
        >(this, this.ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ListView.SelectionChanged -= this.ListViewSelectionChanged;
            this._bindingContext?.Dispose();
            this._bindingContext = null;
        }

        base.Dispose(disposing);
    }

    #endregion Protected Methods

    #region Private Methods

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only ListViewItem containers are handled, so deselections with no added items and other
        // item types return here.
        if (
            e.AddedItems?.FirstOrDefault() is not ListViewItem listViewItem
        )
        {
            return;
        }

        if (listViewItem.Tag is not null)
        {
            // Tag must box a SystemSettingsPreferencesSubEditorType, otherwise the unboxing cast
            // throws.
            this.ViewModel.ShowSubEditor((SystemSettingsPreferencesSubEditorType)listViewItem.Tag);
        }

        // Clearing the selection lets the same entry be picked again; the SelectionChanged this
        // raises has no added items, so it returns at the first check.
        listViewItem.IsSelected = false;
    }

    #endregion Private Methods

    #region Private Fields

    /// <summary>
    /// Static, so every page instance shares one description; each entry pairs a view property with
    /// the view model property that feeds it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<
                                SystemSettingsPreferencesView,
                                SystemSettingsPreferencesViewModel
                            > BindingDescription = new()
                            {
                                { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
                            };

    private SimpleOneWayBindingContext<SystemSettingsPreferencesView, SystemSettingsPreferencesViewModel>? _bindingContext;

    #endregion Private Fields
}
