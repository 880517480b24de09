/*
 * This page lists an editor's commands and lets the user open one for editing, drag to reorder,
 * and delete through a two-step confirmation. A one-way binding copies the view model's picker and
 * parameters-editor view models into this page's properties. The parameters setter then navigates
 * the page's Frame to the matching sub-editor view, first disposing and backing out of any earlier
 * one. Delete state is a single row field: selecting a row, changing the command collection, a new
 * sub-editor or a row's cancel request all clear it. InitializeBindings needs DataContext to be
 * set, since ViewModel is cast from it.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

using Windows.Storage;

using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using Windows.Graphics;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common;

public sealed partial class EditorCommandView : ParentEditorPage
{
    /// <summary>
    /// Pairs each view property with the view model property it mirrors; the binding context built
    /// in InitializeBindings reads this table.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorCommandView, IEditorCommandViewModel> BindingDescription = new SimpleOneWayBindingDescription<EditorCommandView, IEditorCommandViewModel>()
    {
        { v => v.CommandPickerViewModel, vm => vm.CommandPickerViewModel },
        { v => v.CommandParametersEditorViewModel, vm => vm.CommandParametersEditorViewModel },
    };

    private SimpleOneWayBindingContext<EditorCommandView, IEditorCommandViewModel> _bindingContext;
    private ICommandParametersEditorViewModel _commandParametersEditorViewModel;
    private CommandPickerViewModel _commandPickerViewModel;
    /// <summary>
    /// The row currently showing a delete confirmation, or null. At most one row is pending,
    /// because OnDeleteClicked cancels the previous one before storing the new one.
    /// </summary>
    private DeletableListViewItemContent _itemPendingDelete;


    public EditorCommandView()
    {
        InitializeComponent();
        CommandListView.SelectionChanged += ListViewSelectionChanged;
        CommandListView.ContainerContentChanging += ListViewContainerContentChanging;
        // DeleteCommand only shows the confirmation on a row; ConfirmDeleteCommand performs the
        // removal.
        DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
        ConfirmDeleteCommand = new MvxCommand<CommandViewModel>(OnConfirmDelete);
        var resources = CoreIoc.Provider.Resolve<IResourceService>();
        ReorderImage = resources.GetImage("reorder_lines.emf");
    }

  
    /// <summary>
    /// Yields null when DataContext is null and throws when DataContext is another type.
    /// </summary>
    public IEditorCommandViewModel ViewModel => (IEditorCommandViewModel)DataContext;

    public IBritezaImage ReorderImage { get; }

    public ICommand DeleteCommand { get; }
    public ICommand ConfirmDeleteCommand { get; }

    public CommandPickerViewModel CommandPickerViewModel
    {
        get => _commandPickerViewModel;
        set
        {
            _commandPickerViewModel = value;
            // Goes through the SubEditorViewModel property, unlike the parameters setter, which
            // writes the field and navigates itself.
            SubEditorViewModel = _commandPickerViewModel;
            CancelDeleteConfirmation();
        }
    }

    public ICommandParametersEditorViewModel CommandParametersEditorViewModel
    {
        get => _commandParametersEditorViewModel;
        set
        {
            _commandParametersEditorViewModel = value;
            _subEditorViewModel = value;

            // The earlier sub-editor is disposed and popped before a new one is pushed, so the
            // Frame holds at most one sub-editor above this page.
            if ( _subEditorView != null )
            {
                _subEditorView.Dispose();
                _subEditorView = null;
                Frame.GoBack();
            }

            // A null value only closes the current sub-editor; it returns before any pending
            // delete is cancelled.
            if ( _subEditorViewModel == null )
            {
                return;
            }

            var subEditorViewType = GetViewTypeFromViewModel(_subEditorViewModel);
            // Modal view models and view models with no mapped view cause no navigation. The
            // pushed page is kept so the next assignment can dispose it and go back.
            if ( subEditorViewType != null && !(_subEditorViewModel is ModalViewModel) )
            {
                Frame.Navigate(subEditorViewType, _subEditorViewModel, new SuppressNavigationTransitionInfo());
                _subEditorView = Frame.Content as IDisposable;
            }

            CancelDeleteConfirmation();
        }
    }

    protected override void InitializeBindings()
    {
        _bindingContext?.Dispose();
        _bindingContext = null;

        // The old context is disposed first so two contexts never write into this view.
        // updateImmediately pushes the current values now, which runs the property setters above.
        _bindingContext = new SimpleOneWayBindingContext<EditorCommandView, IEditorCommandViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
        // Removing before adding keeps a single subscription when InitializeBindings runs more
        // than once on the same collection.
        ViewModel.CommandViewModels.CollectionChanged -= OnCommandViewModelCollectionChanged;
        ViewModel.CommandViewModels.CollectionChanged += OnCommandViewModelCollectionChanged;
    }

    protected override void Dispose(bool disposing)
    {
        if ( disposing )
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            CommandListView.SelectionChanged -= ListViewSelectionChanged;
            CommandListView.ContainerContentChanging -= ListViewContainerContentChanging;

            // Iterate over all list view items to remove event handlers
            for ( int i = 0; i < CommandListView.Items.Count; i++ )
            {
                // Rows that are not realized return null from ContainerFromIndex and are skipped.
                var item = CommandListView.ContainerFromIndex(i) as ListViewItem;
                if ( item != null )
                {
                    var itemContent = item.FindChild("CommandContent") as DeletableListViewItemContent;
                    if ( itemContent != null )
                    {
                        itemContent.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                    }
                }
            }

            if ( ViewModel?.CommandViewModels != null )
            {
                ViewModel.CommandViewModels.CollectionChanged -= OnCommandViewModelCollectionChanged;
            }
        }

        base.Dispose(disposing);
    }

    protected override Type GetViewTypeFromViewModel(IMvxViewModel viewModel)
    {
        if ( viewModel is ICommandParametersEditorViewModel commandParametersEditorViewModel )
        {
            // Parameters editors are mapped by ActualViewModelType rather than by their own
            // runtime type.
            return PanelLoadingViewHelper.GetViewTypeFromViewModelType(commandParametersEditorViewModel.ActualViewModelType);
        }

        return base.GetViewTypeFromViewModel(viewModel);
    }

    /// <summary>
    /// Selection acts as a tap. If a confirmation is open, the tap only closes it. For example,
    /// tapping row 2 while row 0 asks to delete closes row 0 and does not open row 2. Otherwise
    /// EditCommand receives the command together with its index.
    /// </summary>
    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if ( !(CommandListView.SelectedItem is CommandViewModel command) )
        {
            return;
        }

        int index = CommandListView.SelectedIndex;
        var listViewItem = CommandListView.ContainerFromIndex(index) as ListViewItem;
        if ( listViewItem == null )
        {
            return;
        }

        bool pendingDeletionCancelled = CancelDeleteConfirmation();
        if ( !pendingDeletionCancelled )
        {
            var selectedItem = new CommandIdxPair(command, index);

            if ( ViewModel.EditCommand.CanExecute(selectedItem) )
            {
                ViewModel.EditCommand.Execute(selectedItem);
            }
        }

        // Deselect the item to prevent highlighting
        listViewItem.IsSelected = false;
    }

    private void ListViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        if ( args.ItemContainer != null )
        {
            // Find the item content and add handler for request to cancel deletion
            var content = args.ItemContainer.FindChild("CommandContent") as DeletableListViewItemContent;
            if ( content != null )
            {
                // Containers are recycled, so the handler is added when the container holds an
                // item and removed when it does not.
                if ( CommandListView.ItemFromContainer(args.ItemContainer) != null )
                {
                    content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
                }
                else
                {
                    content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
                }
            }
        }
    }

    private void OnDeleteClicked(DeletableListViewItemContent content)
    {
        // Closes any other row's confirmation so that only one is open.
        CancelDeleteConfirmation();

        _itemPendingDelete = content;
        _itemPendingDelete.ShowDeleteConfirmation();
    }

    private void OnConfirmDelete(CommandViewModel commandViewModel)
    {
        // The index is looked up at confirm time, so it reflects any reordering since the
        // confirmation was shown. If RemoveCommand refuses, the row stays pending.
        int index = ViewModel.CommandViewModels.IndexOf(commandViewModel);
        var command = new CommandIdxPair(commandViewModel, index);
        if ( ViewModel.RemoveCommand.CanExecute(command) )
        {
            ViewModel.RemoveCommand.Execute(command);
            _itemPendingDelete = null;
        }
    }

    private void DragItemStarting(object sender, DragItemsStartingEventArgs e)
    {
        // Only allow move if there are more items available
        if ( CommandListView.Items == null || CommandListView.Items.Count <= 1 )
        {
            e.Cancel = true;
            return;
        }

        var command = e.Items.FirstOrDefault() as CommandViewModel;
        if ( command == null )
        {
            return;
        }

        if ( !command.CanMove )
        {
            e.Cancel = true;
        }
    }

    private void OnCommandViewModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Any change to the collection closes an open confirmation, since the row it refers to may
        // have moved or gone.
        CancelDeleteConfirmation();
        CommandListView.EnableAddDeleteAnimation(e.Action);
    }

    /// <summary>
    /// Returns true only when a confirmation was actually closed; ListViewSelectionChanged uses
    /// this to swallow the tap.
    /// </summary>
    private bool CancelDeleteConfirmation()
    {
        if ( _itemPendingDelete == null )
        {
            return false;
        }

        _itemPendingDelete.CancelDeleteConfirmation();
        _itemPendingDelete = null;

        return true;
    }

    /// <summary>
    /// Rows raise this event to ask the page to close the open confirmation.
    /// </summary>
    private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
    {
        CancelDeleteConfirmation();
    }
}
