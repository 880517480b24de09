/*
 * Runs an editor page that lists pronunciation exceptions, where deleting an entry takes two
 * steps: the delete command puts one list item into a confirmation state, and the confirm command
 * removes the exception through the view model. The pending item is held in _itemPendingDelete, so
 * at most one confirmation is open at a time. A new delete click, a change of CurrentViewModel, or
 * a cancel request raised by a list item all close it. A one-way binding copies the view model's
 * CurrentViewModel into this page, list containers hook or unhook the cancel handler as they are
 * filled, and Dispose detaches both.
 */
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions
{
  public sealed partial class PronunciationExceptionsView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
  {
    /// <summary>
    /// Built once in the static constructor and shared by every instance; it maps the view model's
    /// CurrentViewModel onto this page's property of the same name.
    /// </summary>
    private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsView, global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel> BindingDescription;
    private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsView, global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel>? _bindingContext;
    private global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionViewModel? _currentViewModel;
    /// <summary>
    /// The list item whose delete confirmation is showing, or null when none is open.
    /// </summary>
    private global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent? _itemPendingDelete;

    static PronunciationExceptionsView()
    {
      var bindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsView, global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel>();
      bindingDescription.Add(v => v.CurrentViewModel, vm => vm.CurrentViewModel);
      BindingDescription = bindingDescription;
    }

    public PronunciationExceptionsView()
    {
      InitializeComponent();
      // Hooked before any items are realized, so every container filled later passes through the
      // handler that wires its cancel requests.
      ExceptionListView.ContainerContentChanging += ListViewContainerContentChanging;
      DeleteCommand = new global::MvvmCross.Commands.MvxCommand<global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent>(OnDeleteClicked);
      ConfirmDeleteCommand = new global::MvvmCross.Commands.MvxCommand<global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionViewModel>(OnConfirmDelete);
    }

    public global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel)DataContext;

    public global::System.Windows.Input.ICommand DeleteCommand { get; }

    public global::System.Windows.Input.ICommand ConfirmDeleteCommand { get; }

    public global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionViewModel? CurrentViewModel
    {
      get => _currentViewModel;
      set
      {
        // Any confirmation that is still open is closed before the current item changes, so it
        // does not stay visible across the switch.
        CancelDeleteConfirmation();
        _currentViewModel = value;
      }
    }

    protected override void InitializeBindings()
    {
      // The earlier context is disposed first, so a repeated call does not leave an older binding
      // still pushing values; updateImmediately copies the current value at once.
      _bindingContext?.Dispose();
      _bindingContext = null;
      _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsView, global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ExceptionListView.ContainerContentChanging -= ListViewContainerContentChanging;
        // Only realized containers are reached: ContainerFromIndex gives no ListViewItem for an
        // item without a container, and the pattern match skips it.
        for (int i = 0; i < ExceptionListView.Items.Count; i++)
        {
          if (ExceptionListView.ContainerFromIndex(i) is global::Microsoft.UI.Xaml.Controls.ListViewItem listViewItem)
          {
            if (listViewItem.FindChild("ExceptionListItemContent") is global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent item)
            {
              item.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
            }
          }
        }
        _bindingContext?.Dispose();
        _bindingContext = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Stops any preview, closes a confirmation already open on another item, then opens one on the
    /// clicked item. The argument is dereferenced without a null check.
    /// </summary>
    private void OnDeleteClicked(global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent? listViewItem)
    {
      ViewModel.StopPreview();
      CancelDeleteConfirmation();
      _itemPendingDelete = listViewItem;
      _itemPendingDelete!.ShowDeleteConfirmation();
    }

    /// <summary>
    /// Removes the exception through the view model, then closes the confirmation and clears the
    /// pending item. An earlier OnDeleteClicked must have set _itemPendingDelete, because it is
    /// dereferenced without a check.
    /// </summary>
    private void OnConfirmDelete(global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionViewModel? vm)
    {
      ViewModel.RemoveException(vm!.PronunciationException);
      _itemPendingDelete!.CancelDeleteConfirmation();
      _itemPendingDelete = null;
    }

    /// <summary>
    /// Returns true only when a confirmation was open and has now been closed. The preview is
    /// stopped only in that case.
    /// </summary>
    private bool CancelDeleteConfirmation()
    {
      if (_itemPendingDelete is null)
      {
        return false;
      }

      ViewModel.StopPreview();
      _itemPendingDelete.CancelDeleteConfirmation();
      _itemPendingDelete = null;
      return true;
    }

    private void OnRequestCancelPendingDeletion(object? sender, global::System.EventArgs e) => CancelDeleteConfirmation();

    /// <summary>
    /// Containers are reused as the list scrolls. The handler is attached when ItemFromContainer
    /// finds an item for the container and detached when it finds none.
    /// </summary>
    private void ListViewContainerContentChanging(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
    {
      if (args.ItemContainer is not null)
      {
        if (args.ItemContainer.FindChild("ExceptionListItemContent") is global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent item)
        {
          if (ExceptionListView.ItemFromContainer(args.ItemContainer) is not null)
          {
            item.RequestCancelPendingDeletion += OnRequestCancelPendingDeletion;
          }
          else
          {
            item.RequestCancelPendingDeletion -= OnRequestCancelPendingDeletion;
          }
        }
      }
    }
  }
}
