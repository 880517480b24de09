/*
 * Backs the symbol editor's select-tool toolbar. It exposes delete, reorder, rotate and flip
 * commands, plus their button images, that act on the editor passed in. Selection reaches the view
 * model through a binding context built from a shared static description, and every change
 * re-raises CanExecuteChanged on all seven commands. Delete, rotate and flip are enabled whenever
 * something is selected, while the two reorder commands ask the editor's SelectionTool. A reorder
 * can change that tool's answers without changing Selection, so the move handlers refresh command
 * states themselves.
 */
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models;
using Snap.Core.SymbolEditor.Models.Elements;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.SymbolEditor
{
    public class SelectToolViewModel : SnapViewModelBase
    {
        #region Private Member Variables

        /// <summary>
        /// Shared by every instance: the static constructor registers the Selection pairing once,
        /// before any instance builds its binding context from this description.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SelectToolViewModel, Snap.Core.SymbolEditor.Editor> _bindingDescription = new();

        // bindings for editor
        private readonly SimpleOneWayBindingContext<SelectToolViewModel, Snap.Core.SymbolEditor.Editor> _bindingContext;
        
        /// <summary>
        /// Target of every command and the second object handed to the binding context alongside
        /// this view model.
        /// </summary>
        private readonly Snap.Core.SymbolEditor.Editor _editor;
        private readonly IResourceService _resourceService;

        /// <summary>
        /// Backing field for Selection; null means nothing is selected, which disables delete,
        /// rotate and flip.
        /// </summary>
        private Element? _selection;
        /// <summary>
        /// Command backing fields, each assigned once in the constructor through its private
        /// property setter.
        /// </summary>
        private BritezaCommand _deleteSelectionCommand;
        private BritezaCommand _flipHorizontalCommand;
        private BritezaCommand _flipVerticalCommand;
        private BritezaCommand _moveBackwardCommand;
        private BritezaCommand _moveForwardCommand;
        private BritezaCommand _rotateLeftCommand;
        private BritezaCommand _rotateRightCommand;
        /// <summary>
        /// Button images, looked up once by resource key in the constructor and never reloaded.
        /// </summary>
        private IBritezaImage _deleteSelectionImage;
        private IBritezaImage _moveBackwardButtonImage;
        private IBritezaImage _moveForwardButtonImage;
        private IBritezaImage _rotateLeftButtonImage;
        private IBritezaImage _rotateRightButtonImage;
        private IBritezaImage _flipHorizontalButtonImage;
        private IBritezaImage _flipVerticalButtonImage;

        /// <summary>
        /// Keys for IResourceService.GetImage. The constructor pairs send_backward with
        /// MoveBackward, bring_forward with MoveForward, counterclockwise with RotateLeft and
        /// clockwise with RotateRight.
        /// </summary>
        private readonly string _bringForwardButtonImageKey = "bring_forward.emf";
        private readonly string _deleteButtonImageKey = "delete.emf";
        private readonly string _flipHorizontalButtonImageKey = "flip_horizontal.emf";
        private readonly string _flipVerticalButtonImageKey = "flip_vertical.emf";
        private readonly string _rotateClockwiseButtonImageKey = "rotate_clockwise.emf";
        private readonly string _rotateCounterclockwiseButtonImageKey = "rotate_counterclockwise.emf";
        private readonly string _sendBackwardButtonImageKey = "send_backward.emf";
	
        #endregion Private Member Variables

        #region Constructors

        public SelectToolViewModel(Snap.Core.SymbolEditor.Editor editor)
        {
            _editor = editor;

            // Resolved from the container rather than passed in, so IResourceService must be
            // registered before this view model is constructed.
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            DeleteSelectionCommand =
                new BritezaCommand(DeleteSelection, () => Selection is not null);
            // Unlike delete, rotate and flip, the reorder commands defer to the SelectionTool,
            // whose answers depend on where the selection sits in the stacking order and not only
            // on whether something is selected.
            MoveBackwardCommand = new BritezaCommand(MoveSelectionBackward,
                () => SelectionTool.CanMoveBackward);
            MoveForwardCommand = new BritezaCommand(MoveSelectionForward, () => SelectionTool.CanMoveForward);
            // Rotate and flip call the SelectionTool directly and refresh no command states
            // afterward, since their can-execute checks depend on Selection alone.
            RotateLeftCommand =
                new BritezaCommand(() => SelectionTool.RotateSelectionLeft(), () => Selection is not null);
            RotateRightCommand =
                new BritezaCommand(() => SelectionTool.RotateSelectionRight(), () => Selection is not null);
            FlipHorizontalCommand =
                new BritezaCommand(() => SelectionTool.FlipSelectionHorizontally(), () => Selection is not null);
            FlipVerticalCommand =
                new BritezaCommand(() => SelectionTool.FlipSelectionVertically(), () => Selection is not null);
            DeleteSelectionImage = _resourceService.GetImage(_deleteButtonImageKey);
            MoveBackwardButtonImage = _resourceService.GetImage(_sendBackwardButtonImageKey);
            MoveForwardButtonImage = _resourceService.GetImage(_bringForwardButtonImageKey);
            RotateLeftButtonImage = _resourceService.GetImage(_rotateCounterclockwiseButtonImageKey);
            RotateRightButtonImage = _resourceService.GetImage(_rotateClockwiseButtonImageKey);
            FlipHorizontalButtonImage = _resourceService.GetImage(_flipHorizontalButtonImageKey);
            FlipVerticalButtonImage = _resourceService.GetImage(_flipVerticalButtonImageKey);
            
            // Built after all commands exist. If the context assigns Selection while it is set up,
            // the setter calls UpdateCommandStates, which dereferences every command and would
            // fail on a null one.
            _bindingContext = new(this, _editor, _bindingDescription, true);
        }

        /// <summary>
        /// Runs once per type, before the first instance is created, so every instance's binding
        /// context sees the Selection entry already registered.
        /// </summary>
        static SelectToolViewModel()
        {
            _bindingDescription
                .Add(v => v.Selection, vm => vm.Selection);
        }
        
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Read through the editor on each use and not cached, so the command lambdas act on
        /// whatever SelectionTool the editor holds when they execute.
        /// </summary>
        private SelectionTool SelectionTool => _editor.SelectionTool;

        /// <summary>
        /// Every command and image property follows this pattern: the private setter ignores an
        /// equal value, otherwise stores it and raises PropertyChanged, and only the constructor
        /// assigns it.
        /// </summary>
        public BritezaCommand DeleteSelectionCommand
        {
            get => _deleteSelectionCommand;
            private set
            {
                if (Equals(_deleteSelectionCommand, value))
                {
                    return;
                }

                _deleteSelectionCommand = value;
                RaisePropertyChanged(() => DeleteSelectionCommand);
            }
        }

        public BritezaCommand RotateLeftCommand
        {
            get => _rotateLeftCommand;
            private set
            {
                if (Equals(_rotateLeftCommand, value))
                {
                    return;
                }

                _rotateLeftCommand = value;
                RaisePropertyChanged(() => RotateLeftCommand);
            }
        }

        public BritezaCommand RotateRightCommand
        {
            get => _rotateRightCommand;
            private set
            {
                if (Equals(_rotateRightCommand, value))
                {
                    return;
                }

                _rotateRightCommand = value;
                RaisePropertyChanged(() => RotateRightCommand);
            }
        }

        public BritezaCommand FlipHorizontalCommand
        {
            get => _flipHorizontalCommand;
            private set
            {
                if (Equals(_flipHorizontalCommand, value))
                {
                    return;
                }

                _flipHorizontalCommand = value;
                RaisePropertyChanged(() => FlipHorizontalCommand);
            }
        }

        public BritezaCommand FlipVerticalCommand
        {
            get => _flipVerticalCommand;
            private set
            {
                if (Equals(_flipVerticalCommand, value))
                {
                    return;
                }

                _flipVerticalCommand = value;
                RaisePropertyChanged(() => FlipVerticalCommand);
            }
        }

        public BritezaCommand MoveBackwardCommand
        {
            get => _moveBackwardCommand;
            private set
            {
                if (Equals(_moveBackwardCommand, value))
                {
                    return;
                }

                _moveBackwardCommand = value;
                RaisePropertyChanged(() => MoveBackwardCommand);
            }
        }

        public BritezaCommand MoveForwardCommand
        {
            get => _moveForwardCommand;
            private set
            {
                if (Equals(_moveForwardCommand, value))
                {
                    return;
                }

                _moveForwardCommand = value;
                RaisePropertyChanged(() => MoveForwardCommand);
            }
        }

        public IBritezaImage DeleteSelectionImage
        {
            get => _deleteSelectionImage;
            private set
            {
                if (Equals(_deleteSelectionImage, value))
                {
                    return;
                }

                _deleteSelectionImage = value;
                RaisePropertyChanged(() => DeleteSelectionImage);
            }
        }

        public IBritezaImage MoveBackwardButtonImage
        {
            get => _moveBackwardButtonImage;
            private set
            {
                if (Equals(_moveBackwardButtonImage, value))
                {
                    return;
                }

                _moveBackwardButtonImage = value;
                RaisePropertyChanged(() => MoveBackwardButtonImage);
            }
        }

        public IBritezaImage MoveForwardButtonImage
        {
            get => _moveForwardButtonImage;
            private set
            {
                if (Equals(_moveForwardButtonImage, value))
                {
                    return;
                }

                _moveForwardButtonImage = value;
                RaisePropertyChanged(() => MoveForwardButtonImage);
            }
        }

        public IBritezaImage RotateLeftButtonImage
        {
            get => _rotateLeftButtonImage;
            private set
            {
                if (Equals(_rotateLeftButtonImage, value))
                {
                    return;
                }

                _rotateLeftButtonImage = value;
                RaisePropertyChanged(() => RotateLeftButtonImage);
            }
        }

        public IBritezaImage RotateRightButtonImage
        {
            get => _rotateRightButtonImage;
            private set
            {
                if (Equals(_rotateRightButtonImage, value))
                {
                    return;
                }

                _rotateRightButtonImage = value;
                RaisePropertyChanged(() => RotateRightButtonImage);
            }
        }

        public IBritezaImage FlipHorizontalButtonImage
        {
            get => _flipHorizontalButtonImage;
            private set
            {
                if (Equals(_flipHorizontalButtonImage, value))
                {
                    return;
                }

                _flipHorizontalButtonImage = value;
                RaisePropertyChanged(() => FlipHorizontalButtonImage);
            }
        }

        public IBritezaImage FlipVerticalButtonImage
        {
            get => _flipVerticalButtonImage;
            private set
            {
                if (Equals(_flipVerticalButtonImage, value))
                {
                    return;
                }

                _flipVerticalButtonImage = value;
                RaisePropertyChanged(() => FlipVerticalButtonImage);
            }
        }

        /// <summary>
        /// Public so the binding context can push the editor's selection in.
        /// </summary>
        public Element? Selection
        {
            get => _selection;
            set
            {
                // Re-assigning the same element does nothing: no notification and no command
                // refresh.
                if (_selection != value)
                {
                    _selection = value;
                    RaisePropertyChanged(nameof(Selection));
                    // A selection change can flip every command's enabled state, for example from
                    // null to an element enabling delete, rotate and flip together.
                    UpdateCommandStates();
                }
            }
        }
        
        #endregion Properties

        #region Methods

        /// <summary>
        /// The only action sent to the editor itself rather than to its SelectionTool.
        /// </summary>
        private void DeleteSelection()
        {
            _editor.DeleteSelection();
        }

        /// <summary>
        /// After the move Selection is still the same element, so its setter never fires. Reaching
        /// the bottom of the order can change CanMoveBackward and CanMoveForward, so states are
        /// refreshed here explicitly.
        /// </summary>
        private void MoveSelectionBackward()
        {
            SelectionTool.MoveSelectionBackward();
            UpdateCommandStates();
        }

        private void MoveSelectionForward()
        {
            SelectionTool.MoveSelectionForward();
            UpdateCommandStates();
        }

        /// <summary>
        /// Makes bound controls re-query each command's can-execute predicate. It is called after
        /// selection changes and after reorders.
        /// </summary>
        private void UpdateCommandStates()
        {
            DeleteSelectionCommand.RaiseCanExecuteChanged();
            MoveBackwardCommand.RaiseCanExecuteChanged();
            MoveForwardCommand.RaiseCanExecuteChanged();
            RotateLeftCommand.RaiseCanExecuteChanged();
            RotateRightCommand.RaiseCanExecuteChanged();
            FlipHorizontalCommand.RaiseCanExecuteChanged();
            FlipVerticalCommand.RaiseCanExecuteChanged();
        }

        #endregion Methods
    }
}
