/*
 * Abstract base view model for button editor controls that keeps a sub editor view model in step
 * with an optional parent editor. Setting ParentEditorViewModel disposes any earlier binding. For
 * a non-null parent it then builds a one-way binding context from the shared static description,
 * which pairs the two SubEditorViewModel properties. The SubEditorViewModel setter pushes each new
 * value up to the parent. Dispose releases the binding.
 */
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.ViewModels.Editor.Button
{
    public abstract class BaseButtonEditorControlViewModel : BaseButtonEditorViewModel
    {
        /// <summary>
        /// Static, so every instance shares one description; it only names the pair of
        /// SubEditorViewModel properties, and the per-parent binding is made in the
        /// ParentEditorViewModel setter.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<BaseButtonEditorControlViewModel, IParentEditorViewModel>
            ParentEditorViewModelBindingDescription = new SimpleOneWayBindingDescription<BaseButtonEditorControlViewModel, IParentEditorViewModel>
            {
                { vm => vm.SubEditorViewModel, m => m.SubEditorViewModel }
            };

        protected BaseButtonEditorControlViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, IParentEditorViewModel parentEditorViewModel = null)
            : base(editor, buttonSelections)
        {
            // Assigned through the setter so a non-null parent gets its binding at once; a null
            // parent leaves no binding.
            ParentEditorViewModel = parentEditorViewModel;
        }

        private IParentEditorViewModel _parentEditorViewModel;
        protected IParentEditorViewModel ParentEditorViewModel
        {
            get { return _parentEditorViewModel; }
            set
            {
                if (Equals(_parentEditorViewModel, value))
                    return;
                // The old binding is released before the field changes, so it no longer follows a
                // parent that has been replaced.
                _parentEditorViewModelBinding?.Dispose();
                _parentEditorViewModelBinding = null;
                _parentEditorViewModel = value;
                RaisePropertyChanged(() => ParentEditorViewModel);

                // With no parent there is nothing to bind, and the binding field stays null.
                if (_parentEditorViewModel == null)
                    return;

                _parentEditorViewModelBinding = new SimpleOneWayBindingContext<BaseButtonEditorControlViewModel, IParentEditorViewModel>(this, ParentEditorViewModel,  ParentEditorViewModelBindingDescription);
            }
        }

        private SimpleOneWayBindingContext<BaseButtonEditorControlViewModel, IParentEditorViewModel> _parentEditorViewModelBinding;

        private IMvxViewModel _subEditorViewModel;
        public virtual IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                    return;

                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);

                // Writes to the parent only when the parent holds a different reference, so
                // assigning a value the parent already has does not call its setter again.
                if (ParentEditorViewModel != null && ParentEditorViewModel.SubEditorViewModel != _subEditorViewModel)
                    ParentEditorViewModel.SubEditorViewModel = _subEditorViewModel;
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it to react when the sub editor is closed.
        /// </summary>
        public virtual void OnSubEditorViewModelDismissed()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the binding is released here; the parent reference itself is kept.
                _parentEditorViewModelBinding?.Dispose();
                _parentEditorViewModelBinding = null;
            }

            base.Dispose(disposing);
        }
    }
}
