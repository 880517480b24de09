#pragma warning disable 1591

using System;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR
{
    /// <summary>
    /// RemoteButtonLearningView
    /// </summary>
    public sealed partial class RemoteButtonLearningView : global::Snap.Windows.WinUI.Common.Views.Common.SnapDialog
    {
        static readonly Snap.Core.Common.SimpleOneWayBindingDescription<RemoteButtonLearningView, Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel> BindingDescription;
        Snap.Core.Common.SimpleOneWayBindingContext<RemoteButtonLearningView, Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel> _bindingContext;

        private Briteza.HardwareInfo.HardwareType _hardwareType;

        /// <summary>
        /// RemoteButtonLearningView Constructor
        /// </summary>
        /// <param name="viewModel">The View Model to use for the Data Context</param>
        public RemoteButtonLearningView(Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel viewModel) : base("SnapContentDialogStyle")
        {
            this.InitializeComponent();

            // Load the View Model
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// The View Model that is the Data Context.
        /// </summary>
        public Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel ViewModel
        {
            get => (Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel)DataContext;
        }

        /// <summary>
        /// Sets a hardware type to the correct learning image to use
        /// </summary>
        public Briteza.HardwareInfo.HardwareType HardwareType
        {
            get
            {
                return _hardwareType;
            }
            set
            {
                _hardwareType = value;
                switch(_hardwareType)
                {
                    case Briteza.HardwareInfo.HardwareType.ISeries:
                    case Briteza.HardwareInfo.HardwareType.I_12:
                    case Briteza.HardwareInfo.HardwareType.I_15:
                    case Briteza.HardwareInfo.HardwareType.I_180:
                        LearningImageUri = new Uri("ms-appx:///Assets/Data/Images/ir_learning_iseries.png");
                        break;
                    case Briteza.HardwareInfo.HardwareType.Indi:
                        LearningImageUri = new Uri("ms-appx:///Assets/Data/Images/ir_learning_indi.png");
                        break;
                    case Briteza.HardwareInfo.HardwareType.I_110:
                    case Briteza.HardwareInfo.HardwareType.I_112:
                    case Briteza.HardwareInfo.HardwareType.I_110v3:
                        LearningImageUri = new Uri("ms-appx:///Assets/Data/Images/ir_learning_i110.png");
                        break;
                    case Briteza.HardwareInfo.HardwareType.IndiseriesSeven:
                        LearningImageUri = new Uri("ms-appx:///Assets/Data/Images/ir_learning_indi7.png");
                        break;
                    case Briteza.HardwareInfo.HardwareType.I_13:
                    case Briteza.HardwareInfo.HardwareType.I_16:
                    case Briteza.HardwareInfo.HardwareType.ISeriesExt:
                    case Briteza.HardwareInfo.HardwareType.ISeriesSeven:
                        LearningImageUri = new Uri("ms-appx:///Assets/Data/Images/ir_learning_i113.png");
                        break;
                    case Briteza.HardwareInfo.HardwareType.EMplus:
                        LearningImageUri = new Uri("ms-appx:///Assets/Data/Images/ir_learning_emplus.png");
                        break;
                }
            }
        }

        public Uri LearningImageUri
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes XAML bindings.
        /// </summary>
        protected override void InitializeBindings()
        {
            base.InitializeBindings();
            // Clear out the old bindings...
            _bindingContext?.Dispose();
            _bindingContext = null;

            // Create a new binding
            _bindingContext = new Snap.Core.Common.SimpleOneWayBindingContext<RemoteButtonLearningView, Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel>(this, ViewModel, BindingDescription, true);
        }

        /// <summary>
        /// Disposes the View, clears out its bindings.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear the bindings
                _bindingContext?.Dispose();
                _bindingContext = null;
            }
            base.Dispose(disposing);
        }

        // Static Constructor
        static RemoteButtonLearningView()
        {
            Snap.Core.Common.SimpleOneWayBindingDescription<RemoteButtonLearningView, Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel> bd = new Snap.Core.Common.SimpleOneWayBindingDescription<RemoteButtonLearningView, Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteButtonLearningViewModel>();
            bd.Add(v => v.HardwareType, vm => vm.HardwareType);
            BindingDescription = bd;
        }
    }
}

#pragma warning restore 1591
