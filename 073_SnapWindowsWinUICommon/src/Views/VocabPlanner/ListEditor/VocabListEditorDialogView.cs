/*
 * A WinUI dialog for editing a vocab list. The constructor wires the search box, the quick-add
 * button, the view model's prediction event and a pointer handler. A one-way binding context then
 * pushes the view model's prediction view model and current list into this view's properties.
 * Setting the prediction view model rebuilds a prediction view inside its container. Setting the
 * current list moves a collection-changed subscription so that newly added entries are scrolled
 * into view. Dispose removes the handlers added here and by the list setter, and disposes the
 * binding context.
 */
using System;
using System.Collections.Specialized;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.VocabPlanner;
using Snap.Core.ViewModels.VocabPlanner.ListEditor;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Windows.System;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor;

public sealed partial class VocabListEditorDialogView : SnapDialog, IFocusHandler
{
    /// <summary>
    /// Maps each view property to a view-model property, so the view's setters run whenever the
    /// bound view-model value changes.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<VocabListEditorDialogView,
        VocabListEditorDialogViewModel> BindingDescription = new()
        {
            {
                v => v.VocabPlannerPredictionViewModel, vm => vm.VocabPlannerPredictionViewModel
            },
            {
                v => v.CurrentList, vm => vm.CurrentList
            }
        };

    /// <summary>
    /// Kept in a field so that Dispose can pass the same delegate instance to RemoveHandler.
    /// </summary>
    private readonly PointerEventHandler _pointerEventHandler;
    
    private SimpleOneWayBindingContext<VocabListEditorDialogView, VocabListEditorDialogViewModel>
        _bindingContext;

    private Snap.Core.EntityModel.VocabList _currentList;
    private VocabPlannerPredictionView _vocabPlannerPredictionView;

    public VocabListEditorDialogView(VocabListEditorDialogViewModel viewModel) : base(
        "SnapContentDialogStyle")
    {
        InitializeComponent();

        SearchAndShowTextBox.GotFocus += OnSearchAndShowTextBoxGotFocus;
        SearchAndShowTextBox.KeyDown += OnSearchAndShowTextBoxKeyDown;
        SearchAndShowAddButton.Click += OnQuickAddButtonClick;
        // Must come before the subscription below, because ViewModel reads DataContext; otherwise
        // the cast yields null and the += throws.
        DataContextHandler.DataContext = viewModel;

        ViewModel.PredictionSelected += OnPredictionSelected;

        _pointerEventHandler = OnPointerPressed;
        // Passing true delivers presses that child controls have already handled, so clicks inside
        // those controls still reach OnPointerPressed.
        AddHandler(PointerPressedEvent, _pointerEventHandler, true);
    }

    public VocabListEditorDialogViewModel ViewModel =>
        (VocabListEditorDialogViewModel)DataContextHandler.DataContext;

    public VocabPlannerPredictionViewModel VocabPlannerPredictionViewModel
    {
        get => ViewModel.VocabPlannerPredictionViewModel;
        set
        {
            // Removes the old view first, so the container never holds two prediction views; a
            // null value leaves it empty.
            if (_vocabPlannerPredictionView is not null)
            {
                PredictionGridContainer.Children.Remove(_vocabPlannerPredictionView);
                _vocabPlannerPredictionView = null;
            }

            if (value is null)
            {
                return;
            }

            _vocabPlannerPredictionView = new VocabPlannerPredictionView(value)
                                          { Background = new SolidColorBrush(Color.FromArgb(255, 248, 250, 251))};
            PredictionGridContainer.Children.Add(_vocabPlannerPredictionView);
        }
    }

    public Snap.Core.EntityModel.VocabList CurrentList
    {
        get => _currentList;
        set
        {
            // Unsubscribes from the previous list, so changes to a replaced list no longer scroll
            // this view.
            if (_currentList is not null)
            {
                _currentList.Entries.CollectionChanged -= OnCurrentListEntriesCollectionChanged;
            }

            _currentList = value;
            if (_currentList is null)
            {
                return;
            }

            _currentList.Entries.CollectionChanged += OnCurrentListEntriesCollectionChanged;
        }
    }

    public void HandleFocus(FocusState focusState)
    {
        SearchAndShowTextBox.SafeFocus(focusState);
    }

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // Disposes any earlier context so that repeated initialization does not leave two contexts
        // pushing values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<VocabListEditorDialogView, VocabListEditorDialogViewModel>
            (this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SearchAndShowTextBox.GotFocus -= OnSearchAndShowTextBoxGotFocus;
            SearchAndShowTextBox.KeyDown -= OnSearchAndShowTextBoxKeyDown;
            SearchAndShowAddButton.Click -= OnQuickAddButtonClick;
            if (CurrentList is not null)
            {
                CurrentList.Entries.CollectionChanged -= OnCurrentListEntriesCollectionChanged;
            }

            ViewModel.PredictionSelected -= OnPredictionSelected;
            RemoveHandler(PointerPressedEvent, _pointerEventHandler);
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Size size = base.ArrangeOverride(finalSize);

        // The same margin is applied on both sides to keep the title centred and clear of the
        // button; for example, a button width of 80 gives 120 left and 120 right.
        double manageListsButtonWidth = ManageListsButton.DesiredSize.Width + 40;
        TitleTextBlock.Margin = new Thickness(manageListsButtonWidth, 0, manageListsButtonWidth, 0);
        // Reserves room on the right for the add button plus 10.
        PredictionGridContainer.Margin = new Thickness(0, 0, SearchAndShowAddButton.DesiredSize.Width + 10, 0);

        return size;
    }

    private void OnPredictionSelected(object sender, EventArgs e)
    {
        HandleFocus(FocusState.Programmatic);
    }

    /// <summary>
    /// Enter runs the command only when CanExecute allows it; after any key, focus is put back on
    /// the search box.
    /// </summary>
    private void OnSearchAndShowTextBoxKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter)
        {
            if (ViewModel.SearchAndShowCommand.CanExecute())
            {
                ViewModel.SearchAndShowCommand.Execute();
            }
        }

        HandleFocus(FocusState.Programmatic);
    }

    private void OnQuickAddButtonClick(object sender, RoutedEventArgs e)
    {
        HandleFocus(FocusState.Programmatic);
    }

    private void OnSearchAndShowTextBoxGotFocus(object sender, RoutedEventArgs e)
    {
        // Returns unless the sender is a RichEditBox that gained focus in some way other than from
        // the keyboard. The caret is therefore only moved for pointer or programmatic focus.
        if (sender is not RichEditBox { FocusState: not FocusState.Keyboard })
        {
            return;
        }

        SearchAndShowTextBox.Document.GetText(TextGetOptions.None, out string text);
        // Puts the caret after the last character; null text places it at 0.
        SearchAndShowTextBox.Document.Selection.StartPosition = text?.Length ?? 0;
    }

    private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // A press outside the prediction view clears the predictions; with no prediction view,
        // presses do nothing here.
        if (_vocabPlannerPredictionView is not null && !_vocabPlannerPredictionView.HitTest(e))
        {
            ViewModel.UpdatePredictions(null);
        }
    }
    
    private void OnCurrentListEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions scroll the list, and only the first added item is brought into view.
        if (e.Action != NotifyCollectionChangedAction.Add)
        {
            return;
        }

        VocabListView.ScrollIntoView(e.NewItems[0]);
    }
}
