/*
 * Builds the symbol editor's shortcut bar by placing one tool view each for the select, fill and
 * erase tool view models into a stack panel. A static description pairs each private tool property
 * on this view with the matching view model property, and the constructor gives that description,
 * this view and the view model to a binding context. Each tool setter removes the tool view it
 * hosted before and, for a non-null model, adds a newly built one, so the panel holds at most one
 * view per tool.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.SymbolEditor;
using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor;

public partial class SymbolEditorShortcutBarView {
    /// <summary>
    /// Shared by all instances; each entry maps a view property selector to the view model property
    /// it is paired with.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<SymbolEditorShortcutBarView,
        SymbolEditorShortcutBarViewModel> _viewModelBindingDescription =
        new() {
            { v => v.SelectToolViewModel, vm => vm.SelectToolViewModel },
            { v => v.FillToolViewModel, vm => vm.FillToolViewModel },
            { v => v.EraseToolViewModel, vm => vm.EraseToolViewModel },
        };

    private readonly SimpleOneWayBindingContext<SymbolEditorShortcutBarView, SymbolEditorShortcutBarViewModel>
        _viewModelBinding;

    private EraseToolView _eraseToolView;
    private FillToolView _fillToolView;
    private SelectToolView _selectToolView;

    /// <summary>
    /// InitializeComponent must run before any tool property is set, because the setters use
    /// ButtonStackPanel, which it creates; DataContext is assigned before the binding context so
    /// ViewModel already returns vm.
    /// </summary>
    public SymbolEditorShortcutBarView(SymbolEditorShortcutBarViewModel vm) {
        InitializeComponent();
        DataContext = vm;
        _viewModelBinding = new SimpleOneWayBindingContext<SymbolEditorShortcutBarView,
            SymbolEditorShortcutBarViewModel>(this, vm, _viewModelBindingDescription, true);
    }

    public SymbolEditorShortcutBarViewModel ViewModel => (SymbolEditorShortcutBarViewModel)DataContext;

    private SelectToolViewModel SelectToolViewModel {
        get => _selectToolView.ViewModel;
        // The new view is appended, so reassigning moves this tool to the end of the panel:
        // setting select again after fill and erase gives the order fill, erase, select.
        set {
            if (_selectToolView != null) {
                ButtonStackPanel.Children.Remove(_selectToolView);
                _selectToolView = null;
            }

            // Null leaves this tool's slot empty, with the old view already removed.
            if (value == null) {
                return;
            }

            _selectToolView = new SelectToolView(value);
            ButtonStackPanel.Children.Add(_selectToolView);
        }
    }

    private FillToolViewModel FillToolViewModel {
        get => _fillToolView.ViewModel;
        // Same replace-then-append rules as SelectToolViewModel.
        set {
            if (_fillToolView != null) {
                ButtonStackPanel.Children.Remove(_fillToolView);
                _fillToolView = null;
            }

            if (value == null) {
                return;
            }

            _fillToolView = new FillToolView(value);
            ButtonStackPanel.Children.Add(_fillToolView);
        }
    }

    private EraseToolViewModel EraseToolViewModel {
        get => _eraseToolView.ViewModel;
        // Same replace-then-append rules as SelectToolViewModel.
        set {
            if (_eraseToolView != null) {
                ButtonStackPanel.Children.Remove(_eraseToolView);
                _eraseToolView = null;
            }

            if (value == null) {
                return;
            }

            _eraseToolView = new EraseToolView(value);
            ButtonStackPanel.Children.Add(_eraseToolView);
        }
    }
}
