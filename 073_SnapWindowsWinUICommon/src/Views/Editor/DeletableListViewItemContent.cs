/*
 * A content control for list items that offers delete with a confirm step. DefaultDeleteCommand or
 * PendingDelete = true moves it into the "PendingDelete" visual state, and
 * CancelDeleteConfirmation or PendingDelete = false returns it to "Normal"; _pendingDelete tracks
 * which of the two it is in. When the template's delete button loses focus to anything other than
 * the confirm button, the control raises RequestCancelPendingDeletion rather than leaving the
 * state itself, so the subscriber decides. A change of DataContext resets it to Normal, and
 * Dispose removes the handlers that the constructor and OnApplyTemplate attached.
 */
using System;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using MvvmCross;
using MvvmCross.Commands;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using DependencyPropertyHelper = Snap.Windows.WinUI.Common.Views.Common.DependencyPropertyHelper;
using ButtonBase = Microsoft.UI.Xaml.Controls.Primitives.ButtonBase;

namespace Snap.Windows.WinUI.Common.Views.Editor;

public sealed class DeletableListViewItemContent : ContentControl, IDisposable
{
    public static readonly DependencyProperty DeleteTextProperty =
        DependencyPropertyHelper.CreateDependencyProperty<DeletableListViewItemContent>("DeleteText");

    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyPropertyHelper.CreateDependencyProperty<DeletableListViewItemContent>("DeleteCommand");

    public static readonly DependencyProperty EnableDeleteProperty =
        DependencyPropertyHelper.CreateDependencyProperty<DeletableListViewItemContent>("EnableDelete");

    public static readonly DependencyProperty ConfirmDeleteCommandProperty =
        DependencyPropertyHelper.CreateDependencyProperty<DeletableListViewItemContent>("ConfirmDeleteCommand");
    
    public static readonly DependencyProperty ConfirmDeleteCommandParameterProperty =
        DependencyPropertyHelper.CreateDependencyProperty<DeletableListViewItemContent>("ConfirmDeleteCommandParameter");
    
    /// <summary>
    /// Filled in OnApplyTemplate and stays null if the template has no part with that name.
    /// </summary>
    private Microsoft.UI.Xaml.Controls.Button _confirmDeleteButton;
    
    /// <summary>
    /// The last DataContext seen, so a DataContextChanged that reports the same object does not
    /// reset the state.
    /// </summary>
    private object _dataContext;
    private Microsoft.UI.Xaml.Controls.Button _deleteButton;
    
    /// <summary>
    /// Only ShowDeleteConfirmation and CancelDeleteConfirmation change this, so it always matches
    /// the last visual state requested.
    /// </summary>
    bool _pendingDelete = false;
    
    public DeletableListViewItemContent()
    {
        // The style is looked up by key in the application resources, and the 'as' cast leaves
        // Style null if the resource is not a Style.
        Style = Microsoft.UI.Xaml.Application.Current.Resources["DeletableListViewItemContentStyle"] as Microsoft.UI.Xaml.Style;
        
        // The parameter is ignored, and executing it only enters the pending state without
        // deleting anything.
        DefaultDeleteCommand = new MvxCommand(ShowDeleteConfirmation);

        DataContextChanged += OnDataContextChanged;
    }
    
    public string DeleteText
    {
        get => (string)GetValue(DeleteTextProperty);
        set => SetValue(DeleteTextProperty, value);
    }
    
    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }
    
    public ICommand DefaultDeleteCommand { get; }

    public bool EnableDelete
    {
        get => (bool)GetValue(EnableDeleteProperty);
        set => SetValue(EnableDeleteProperty, value);
    }
    
    public ICommand ConfirmDeleteCommand
    {
        get => (ICommand)GetValue(ConfirmDeleteCommandProperty);
        set => SetValue(ConfirmDeleteCommandProperty, value);
    }
    
    public object ConfirmDeleteCommandParameter
    {
        get => GetValue(ConfirmDeleteCommandParameterProperty);
        set => SetValue(ConfirmDeleteCommandParameterProperty, value);
    }

    /// <summary>
    /// Every set calls Show or Cancel, even if the value has not changed, so setting true twice
    /// runs the transition to PendingDelete twice.
    /// </summary>
    public bool PendingDelete
    {
        get => _pendingDelete;
        set
        {
            if (value)
            {
                ShowDeleteConfirmation();
            }
            else
            {
                CancelDeleteConfirmation();
            }
        }
    }
    
    public void Dispose()
    {
        DataContextChanged -= OnDataContextChanged;

        if (_deleteButton is not null)
        {
            _deleteButton.LosingFocus -= OnDeleteButtonLosingFocus;
        }
    }

    /// <summary>
    /// Raised instead of cancelling directly, so the owner can cancel this item or several items
    /// together.
    /// </summary>
    public event EventHandler RequestCancelPendingDeletion;
    
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _deleteButton = GetTemplateChild("PART_DeleteButton") as Microsoft.UI.Xaml.Controls.Button;
        _confirmDeleteButton = GetTemplateChild("PART_ConfirmDeleteButton") as Microsoft.UI.Xaml.Controls.Button;
        if (_confirmDeleteButton is not null)
        {
            // The confirm button starts fully transparent until a visual state changes its
            // opacity.
            _confirmDeleteButton.Opacity = 0;
        }

        if (_deleteButton is not null)
        {
            _deleteButton.LosingFocus += OnDeleteButtonLosingFocus;
        }
    }
    
    public void ShowDeleteConfirmation()
    {
        _pendingDelete = true;
        VisualStateManager.GoToState(this, "PendingDelete", true);
    }
    
    public void CancelDeleteConfirmation()
    {
        VisualStateManager.GoToState(this, "Normal", true);
        _pendingDelete = false;
    }
    
    private void OnDeleteButtonLosingFocus(UIElement sender, LosingFocusEventArgs args)
    {
        // Moving focus from the delete button to the confirm button keeps the pending state, so
        // the user can reach the confirm button. Any other target, including null, raises the
        // event.
        if (args.NewFocusedElement != _confirmDeleteButton)
        {
            RequestCancelPendingDeletion?.Invoke(this, EventArgs.Empty);
        }
    }
    
    private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        // This is a reference comparison, so an equal but distinct object still counts as a new
        // context.
        if (_dataContext == DataContext)
        {
            return;
        }

        _dataContext = DataContext;
        // A reused container that now shows a different item would otherwise keep the previous
        // item's pending confirmation.
        CancelDeleteConfirmation();
    }
}
