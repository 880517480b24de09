/*
 * Highlights whichever of three toolbar buttons matches the view model's current tool. The
 * constructor sets the view model as DataContext, then binds its CurrentTool one-way into this
 * view's private CurrentTool, whose setter redraws the borders on each change. UpdateSelectedTool
 * reads ViewModel.CurrentTool, so DataContext must be set before it runs.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.SymbolEditor;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    public partial class SymbolEditorToolbarView : Grid
    {
        public SymbolEditorToolbarView(SymbolEditorToolbarViewModel vm)
        {
            // Must run first, since UpdateSelectedTool uses the buttons named in the XAML.
            InitializeComponent();
            DataContext = vm;
            _bindingContext = new SimpleOneWayBindingContext<SymbolEditorToolbarView, SymbolEditorToolbarViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
            // Sets the initial highlight directly instead of waiting for the setter.
            UpdateSelectedTool();
        }

        public SymbolEditorToolbarViewModel ViewModel => DataContext as SymbolEditorToolbarViewModel;

        /// <summary>
        /// Holds the binding context for the life of the view.
        /// </summary>
        private readonly SimpleOneWayBindingContext<SymbolEditorToolbarView, SymbolEditorToolbarViewModel> _bindingContext;

        /// <summary>
        /// Static, so every instance shares one mapping from the view model's CurrentTool to this
        /// view's CurrentTool.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SymbolEditorToolbarView, SymbolEditorToolbarViewModel>
            BindingDescription = new()
            {
                {
                    v => v.CurrentTool,
                    vm => vm.CurrentTool
                },
            };


        private EditorTool _currentTool;

        private EditorTool CurrentTool
        {
            get => _currentTool;
            set
            {
                // Skips the redraw when the same tool is pushed again.
                if (_currentTool == value)
                {
                    return;
                }
                _currentTool = value;
                UpdateSelectedTool();
            }
        }

        private void UpdateSelectedTool()
        {
            // Clearing all three borders first leaves exactly one button at thickness 1.
            SelectButton.BorderThickness = new Thickness(0);
            FillButton.BorderThickness = new Thickness(0);
            EraseButton.BorderThickness = new Thickness(0);
            var selectedThickness = new Thickness(1);
            switch (ViewModel.CurrentTool.ToolType)
            {
                case EditorToolType.Select:
                    SelectButton.BorderThickness = selectedThickness;
                    break;
                case EditorToolType.Fill:
                    FillButton.BorderThickness = selectedThickness;
                    break;
                case EditorToolType.Erase:
                    EraseButton.BorderThickness = selectedThickness;
                    break;
                // Any tool type other than these three throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
