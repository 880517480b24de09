/*
 * Drives the vocab planner sidebar. It offers one command that opens the vocab list editor dialog
 * and one that runs the caller's toggle-labels action. The labels view model comes from the tools
 * manager through a one-way binding, and whether it is present switches the toggle button between
 * the open and close chevron images. Dispose releases that binding.
 */
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.VocabPlanner.ListEditor;
using System;
using MvvmCross.ViewModels;
using Snap.Core.Common;


namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerSideBarViewModel : SnapViewModelBase, IDisposable
    {
        /// <summary>
        /// Shared by all instances; it maps the tools manager's labels view model onto this view
        /// model's property.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerSideBarViewModel, IVocabPlannerToolsManager> ToolsManagerBindingDescription;

        private readonly IBritezaImage _closeLabelsImage;
        private readonly IBritezaImage _openLabelsImage;

        private IBritezaImage _editImage;
        private IBritezaImage _toggleLabelsButtonImage;
        /// <summary>
        /// Set only while the editor dialog is open; the dialog's close callback clears it again.
        /// </summary>
        private VocabListEditorDialogViewModel _vocabListEditorDialogViewModel;

        private VocabPlannerSideBarLabelsViewModel _vocabPlannerSideBarLabelsViewModel;
        private SimpleOneWayBindingContext<VocabPlannerSideBarViewModel, IVocabPlannerToolsManager>? _toolsManagerBindingContext;

        static VocabPlannerSideBarViewModel()
        {
            var toolsManagerBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerSideBarViewModel, IVocabPlannerToolsManager>();
            toolsManagerBindingDescription.Add(vm => vm.VocabPlannerSideBarLabelsViewModel, m => m.VocabPlannerSideBarLabelsViewModel);
            ToolsManagerBindingDescription = toolsManagerBindingDescription;
        }

        public VocabPlannerSideBarViewModel(Snap.Core.EntityModel.PageSet pageSet, IVocabPlannerToolsManager vocabPlannerToolsManager, System.Action toggleLabelsAction)
        {
            // Resolved once and captured by the command closures below.
            var dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            EditImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("vocab_planner_edit.emf");
            // Each run builds a new editor dialog view model for the page set. When a labels view
            // model is present, the toggle action is invoked before the dialog is shown.
            EditVocabListCommand = new MvxCommand(() =>
                                                  {
                                                      _vocabListEditorDialogViewModel = new VocabListEditorDialogViewModel(pageSet, ()=>
                                                                                                                           {
                                                                                                                               // Reads the field rather than a local, so it closes
                                                                                                                               // whichever editor is currently stored, then drops
                                                                                                                               // the reference.
                                                                                                                               dialogPresenter.CloseDialog(_vocabListEditorDialogViewModel);
                                                                                                                               _vocabListEditorDialogViewModel = null;
                                                                                                                           });

                                                      if (VocabPlannerSideBarLabelsViewModel != null)
                                                      {
                                                          toggleLabelsAction?.Invoke();
                                                      }

                                                      dialogPresenter.ShowDialog(new StandardDialogInfo(_vocabListEditorDialogViewModel, null));

                                                  });
            ToggleLabelsCommand = new MvxCommand(toggleLabelsAction);

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _openLabelsImage = resourceService.GetImage("double_chevron_left.emf");
            _closeLabelsImage = resourceService.GetImage("double_chevron_right.emf");
            // Starts on the open image, which matches having no labels view model yet.
            ToggleLabelsButtonImage = _openLabelsImage;
            // Created last, after both chevron images are loaded, because the labels setter reads
            // them.
            _toolsManagerBindingContext = new SimpleOneWayBindingContext<VocabPlannerSideBarViewModel, IVocabPlannerToolsManager>(this, vocabPlannerToolsManager, ToolsManagerBindingDescription);
        }

        public IMvxCommand EditVocabListCommand { get; }

        public IMvxCommand ToggleLabelsCommand { get; }

        public IBritezaImage EditImage
        {
            get => _editImage;

            set
            {
                if (Equals(_editImage, value))
                {
                    return;
                }

                _editImage = value;
                RaisePropertyChanged(nameof(EditImage));
            }
        }

        public IBritezaImage ToggleLabelsButtonImage
        {
            get => _toggleLabelsButtonImage;
            private set
            {
                if (Equals(_toggleLabelsButtonImage, value))
                {
                    return;
                }

                _toggleLabelsButtonImage = value;
                RaisePropertyChanged(nameof(ToggleLabelsButtonImage));
            }
        }

        public VocabPlannerSideBarLabelsViewModel VocabPlannerSideBarLabelsViewModel
        {
            get => _vocabPlannerSideBarLabelsViewModel;
            set
            {
                if (Equals(_vocabPlannerSideBarLabelsViewModel, value))
                {
                    return;
                }

                _vocabPlannerSideBarLabelsViewModel = value;
                RaisePropertyChanged(nameof(VocabPlannerSideBarLabelsViewModel));
                // A null labels view model shows the open chevrons; any other value shows the
                // close chevrons.
                ToggleLabelsButtonImage = value == null ? _openLabelsImage : _closeLabelsImage;
            }
        }

        /// <summary>
        /// Releases only the tools manager binding; an editor dialog that is already open is left
        /// as it is.
        /// </summary>
        public void Dispose()
        {
            _toolsManagerBindingContext?.Dispose();
            _toolsManagerBindingContext = null;
            GC.SuppressFinalize(this);
        }
    }
}
