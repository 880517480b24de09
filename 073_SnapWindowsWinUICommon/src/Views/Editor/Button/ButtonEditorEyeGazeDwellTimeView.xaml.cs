/*
 * Presents a button's eye-gaze dwell-time editor whose list rows act like buttons. A one-way
 * binding keeps the view's SubEditorViewModel matched to the view model's. Choosing the dwell-time
 * override row opens the sub-editor, and every chosen row is then deselected. InitializeBindings
 * replaces any earlier binding context, and Dispose releases the handler and the context.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor.Button;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq.Expressions;
using WinRT;
using Window = Microsoft.UI.Xaml.Window;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button
{
    public sealed partial class ButtonEditorEyeGazeDwellTimeView : ParentEditorPage
    {
        /// <summary>
        /// Shared by all instances, built once in the static constructor; it pairs view properties
        /// with view-model properties.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorEyeGazeDwellTimeView, ButtonEditorEyeGazeDwellTimeViewModel> BindingDescription;

        /// <summary>
        /// Null until InitializeBindings runs and again after Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<ButtonEditorEyeGazeDwellTimeView, ButtonEditorEyeGazeDwellTimeViewModel> _bindingContext;

        static ButtonEditorEyeGazeDwellTimeView()
        {
            var description = new SimpleOneWayBindingDescription<ButtonEditorEyeGazeDwellTimeView, ButtonEditorEyeGazeDwellTimeViewModel>();
            // The only pairing: the view's SubEditorViewModel follows the view model's
            // SubEditorViewModel.
            description.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
            BindingDescription = description;
        }

        public ButtonEditorEyeGazeDwellTimeView()
        {
            InitializeComponent();
            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// Gets the <see cref="ButtonEditorEyeGazeDwellTimeViewModel"/> instance assigned to this view
        /// </summary>
        public new ButtonEditorEyeGazeDwellTimeViewModel ViewModel =>
            (ButtonEditorEyeGazeDwellTimeViewModel)DataContext;

        /// <inheritdoc/>
        protected override void InitializeBindings()
        {
            // The old context is disposed before being replaced, so each call leaves exactly one
            // context tied to the current ViewModel.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<ButtonEditorEyeGazeDwellTimeView, ButtonEditorEyeGazeDwellTimeViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);

        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detached first so no selection event reaches a view whose binding context is
                // gone.
                ListView.SelectionChanged -= ListViewSelectionChanged;
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// List View selection handler
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // check if a new row was added
            var lviObject = e.AddedItems?.FirstOrDefault();
            // Changes with no added ListViewItem stop here, including the deselection this handler
            // triggers at its end.
            if (lviObject is not ListViewItem newlyAddedObject)
            {
                return;
            }

            // check to see if it was the custom row that triggered
            if (lviObject == DwellTimeOverrideListItem)
            {
                // Other rows are only deselected and open nothing.
                ViewModel.ShowSubEditor();
            }

            // unselect the row, since wanting to make it behave like a button
            newlyAddedObject.IsSelected = false;
        }
    }
}
