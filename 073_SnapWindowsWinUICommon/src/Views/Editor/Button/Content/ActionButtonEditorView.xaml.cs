/*
 * Hosts the editor for an action button: a nested content sub-editor, a reorderable list of
 * commands with a two-step delete, and forwarding of the command picker and parameter editors to
 * the view model. The view model arrives through DataContextHandler, and HandleNewDataContext
 * binds the three sub-editor properties one-way to it and subscribes to its command collection.
 * Clicking a row either cancels an open delete confirmation or runs EditCommand, and the row is
 * then deselected. Dispose unhooks the list events, per-row handlers and the collection
 * subscription, then disposes the binding, the content sub-editor and the handler.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content;

public sealed partial class ActionButtonEditorView : UserControl, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Maps each view property to the view model property of the same name; the binding context
    /// built in HandleNewDataContext pushes view model values into these setters.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ActionButtonEditorView, ActionButtonEditorViewModel>
        ViewModelBindingDescription = new()
        {
            {v => v.ButtonContentSubEditorViewModel, vm => vm.ButtonContentSubEditorViewModel},
            {v => v.CommandPickerViewModel, vm => vm.CommandPickerViewModel},
            {v => v.CommandParametersEditorViewModel, vm => vm.CommandParametersEditorViewModel},
        };

    /// <summary>
    /// True only while the constructor runs, so setters that fire before it finishes store their
    /// value without calling ShowSubEditor.
    /// </summary>
    private readonly bool _initializing;

    private ButtonContentSubEditorView _buttonContentSubEditorView;

    private ICommandParametersEditorViewModel _commandParametersEditorViewModel;

    private CommandPickerViewModel _commandPickerViewModel;

    /// <summary>
    /// The row currently showing a delete confirmation, or null; at most one row holds it, because
    /// OnDeleteClicked cancels any earlier one first.
    /// </summary>
    private DeletableListViewItemContent _itemPendingDelete;

    private SimpleOneWayBindingContext<ActionButtonEditorView, ActionButtonEditorViewModel> _viewModelBinding;

    public ActionButtonEditorView(ActionButtonEditorViewModel viewModel)
    {
        // Set before InitializeComponent and DataContextHandler so that property sets made during
        // construction skip ShowSubEditor.
        _initializing = true;

        InitializeComponent();

        CommandListView.SelectionChanged += ListViewSelectionChanged;
        CommandListView.DragItemsStarting += DragItemStarting;
        CommandListView.ContainerContentChanging += CommandListView_ContainerContentChanging;

        DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
        ConfirmDeleteCommand = new MvxCommand<CommandViewModel>(OnConfirmDelete);

        DataContextHandler = new DataContextHandler(this, viewModel);

        _initializing = false;
    }

    public ActionButtonEditorViewModel ViewModel => (ActionButtonEditorViewModel)base.DataContext;

    public ButtonContentSubEditorViewModel ButtonContentSubEditorViewModel
    {
        get => _buttonContentSubEditorView?.ViewModel;
        set
        {
            // The old child view is removed from the container and disposed before any new one is
            // made; a null value leaves the container empty.
            if (_buttonContentSubEditorView != null)
            {
                ContentEditorContainer.Children.Remove(_buttonContentSubEditorView);
                _buttonContentSubEditorView?.Dispose();
                _buttonContentSubEditorView = null;
            }

            if (value == null)
            {
                return;
            }

            _buttonContentSubEditorView = new ButtonContentSubEditorView(value);
            ContentEditorContainer.Children.Add(_buttonContentSubEditorView);
        }
    }

    public CommandPickerViewModel CommandPickerViewModel
    {
        get => _commandPickerViewModel;
        set
        {
            _commandPickerViewModel = value;

            // Any change of sub-editor closes an open delete confirmation.
            CancelDeleteConfirmation();

            if (_initializing)
            {
                return;
            }

            ViewModel.ShowSubEditor(_commandPickerViewModel);
        }
    }

    public ICommandParametersEditorViewModel CommandParametersEditorViewModel
    {
        get => _commandParametersEditorViewModel;
        set
        {
            _commandParametersEditorViewModel = value;

            CancelDeleteConfirmation();

            if (_initializing)
            {
                return;
            }

            // Modal parameter editors are stored but not passed to ShowSubEditor.
            if (_commandParametersEditorViewModel is ModalViewModel)
            {
                return;
            }

            ViewModel.ShowSubEditor(_commandParametersEditorViewModel);
        }
    }

    public ICommand DeleteCommand { get; }
    public ICommand ConfirmDeleteCommand { get; }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The old binding is released before rebinding; a null view model leaves the view unbound.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        if (ViewModel == null)
        {
            return;
        }

        _viewModelBinding =
            new SimpleOneWayBindingContext<ActionButtonEditorView, ActionButtonEditorViewModel>(
                this,
                ViewModel,
                ViewModelBindingDescription,
                true);

        // Collection changes cancel a pending delete and set the list's add or delete animation
        // for that change.
        ViewModel.CommandViewModels.CollectionChanged += OnCommandViewModelCollectionChanged;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // A call with disposing false does nothing.
        if (!disposing)
        {
            return;
        }

        CommandListView.SelectionChanged -= ListViewSelectionChanged;
        CommandListView.DragItemsStarting -= DragItemStarting;
        CommandListView.ContainerContentChanging -= CommandListView_ContainerContentChanging;

        // Only rows with a realized container are visited, since only those can have subscribed
        // through ContainerContentChanging.
        for (var i = 0; i < CommandListView.Items.Count; i++)
        {
            if (CommandListView.ContainerFromIndex(i) is not ListViewItem container)
            {
                continue;
            }

            if (container.FindChild("CommandContent") is DeletableListViewItemContent content)
            {
                content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
            }
        }

        if (ViewModel?.CommandViewModels != null)
        {
            ViewModel.CommandViewModels.CollectionChanged -= OnCommandViewModelCollectionChanged;
        }

        _viewModelBinding?.Dispose();
        _viewModelBinding = null;

        _buttonContentSubEditorView?.Dispose();
        _buttonContentSubEditorView = null;

        DataContextHandler?.Dispose();
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CommandListView.SelectedItem is not CommandViewModel commandViewModel)
        {
            return;
        }

        var index = CommandListView.SelectedIndex;

        if (CommandListView.ContainerFromIndex(index) is not ListViewItem container)
        {
            return;
        }

        // If row 2 shows a delete confirmation and the user clicks row 0, the click only cancels
        // that confirmation; with nothing pending the same click runs EditCommand with the pair
        // (command, 0).
        if (!CancelDeleteConfirmation())
        {
            var commandIdxPair = new CommandIdxPair(commandViewModel, index);
            if (ViewModel.EditCommand.CanExecute(commandIdxPair))
            {
                ViewModel.EditCommand.Execute(commandIdxPair);
            }
        }

        // Deselects in both cases, so the list does not keep a selected row.
        container.IsSelected = false;
    }

    private void OnDeleteClicked(DeletableListViewItemContent content)
    {
        CancelDeleteConfirmation();

        // Kept so that later selection, collection or sub-editor changes can close this
        // confirmation.
        _itemPendingDelete = content;
        _itemPendingDelete.ShowDeleteConfirmation();
    }

    private void OnConfirmDelete(CommandViewModel commandViewModel)
    {
        // The index is looked up when the delete is confirmed; a command no longer in the list
        // gives -1, which is passed to RemoveCommand as is.
        var index = ViewModel.CommandViewModels.IndexOf(commandViewModel);
        var commandIdxPair = new CommandIdxPair(commandViewModel, index);

        if (!ViewModel.RemoveCommand.CanExecute(commandIdxPair))
        {
            return;
        }

        ViewModel.RemoveCommand.Execute(commandIdxPair);

        // Cleared only when the removal ran; if CanExecute refused, the row stays marked as
        // pending.
        _itemPendingDelete = null;
    }

    /// <summary>
    /// Returns true only when a confirmation was open and has been closed, which lets
    /// ListViewSelectionChanged treat that click as a cancel.
    /// </summary>
    private bool CancelDeleteConfirmation()
    {
        if (_itemPendingDelete == null)
        {
            return false;
        }

        _itemPendingDelete.CancelDeleteConfirmation();
        _itemPendingDelete = null;

        return true;
    }

    private void OnRequestCancelPendingDeletion(object sender, EventArgs e)
    {
        CancelDeleteConfirmation();
    }

    private void DragItemStarting(object sender, DragItemsStartingEventArgs e)
    {
        // Cannot move an item if there is only one in the list
        if (CommandListView.Items == null || CommandListView.Items.Count <= 1)
        {
            e.Cancel = true;
            return;
        }

        // A drag whose first item is not a CommandViewModel is allowed to proceed.
        if (e.Items.FirstOrDefault() is not CommandViewModel commandViewModel)
        {
            return;
        }

        // A command that reports CanMove false cannot be dragged even when the list has several
        // items.
        if (!commandViewModel.CanMove)
        {
            e.Cancel = true;
        }
    }

    private void OnCommandViewModelCollectionChanged(
        object sender,
        NotifyCollectionChangedEventArgs e)
    {
        CancelDeleteConfirmation();
        CommandListView
            .EnableAddDeleteAnimation(e.Action);
    }

    private void CommandListView_ContainerContentChanging(
        ListViewBase sender,
        ContainerContentChangingEventArgs args)
    {
        if (args.ItemContainer == null)
        {
            return;
        }

        // Containers are recycled, so the handler follows the item: a container that gets an item
        // subscribes, and one that is cleared unsubscribes.
        if (args.ItemContainer.FindChild("CommandContent") is not DeletableListViewItemContent content)
        {
            return;
        }

        if (CommandListView.ItemFromContainer(args.ItemContainer) != null)
        {
            content.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
        }
        else
        {
            content.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
        }
    }
}
