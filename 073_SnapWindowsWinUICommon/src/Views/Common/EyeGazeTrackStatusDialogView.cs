/*
 * A WinUI dialog that shows the eye tracker's track box and live eye positions, with view-model
 * values bound one way onto the dialog's own properties. InitializeBindings rebuilds the binding
 * context and subscribes to the view model's eye-position event, and Dispose removes both again.
 * Setting TrackBox sizes the inner track status view to the box's aspect ratio, and each size
 * change repeats that. Toggling the warning flag cross-fades a label using two storyboards.
 */
using System.Drawing;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class EyeGazeTrackStatusDialogView : AccessibleSnapDialog
    {
        /// <summary>
        /// Each entry maps a dialog property to a view-model property, so the dialog's Width and
        /// Height follow the view model's dialog size values.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<EyeGazeTrackStatusDialogView, EyeGazeTrackStatusDialogViewModel> BindingDescription =
            new()
            {
                { ets => ets.TrackBox, vm => vm.TrackBox },
                { ets => ets.EnableEyePositionWarning, vm => vm.EnableEyePositionWarning },
                { ets => ets.Width, vm => vm.DialogWidth },
                { ets => ets.Height, vm => vm.DialogHeight },
            };

        private SimpleOneWayBindingContext<EyeGazeTrackStatusDialogView, EyeGazeTrackStatusDialogViewModel> _bindingContext;

        public EyeGazeTrackStatusDialogView(EyeGazeTrackStatusDialogViewModel viewModel)
            : base()
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// Holds the last requested warning state, which can differ from the label's actual opacity
        /// while a fade is still running.
        /// </summary>
        private bool _enabledEyePositionWarning = false;

        public Snap.Core.ViewModels.Common.EyeGazeTrackStatusDialogViewModel ViewModel => (Snap.Core.ViewModels.Common.EyeGazeTrackStatusDialogViewModel)DataContext;

        public Snap.Core.Services.EyeGazeTrackBox TrackBox
        {
            get => this.TrackStatusView.TrackBox;
            set
            {
                this.TrackStatusView.TrackBox = value;
                this.UpdateTrackStatusRatio(value);
            }
        }

        public bool EnableEyePositionWarning
        {
            get => _enabledEyePositionWarning;
            set
            {
                _enabledEyePositionWarning = value;
                if (_enabledEyePositionWarning)
                {
                    // The opacity check avoids restarting a fade when the label is already fully
                    // shown. The opposite storyboard is stopped first so that the two fades never
                    // run at once.
                    if (this.EyePositionWarningLabel.Opacity != 1)
                    {
                        this.WarningLabelFadeOutStoryboard.Stop();
                        this.WarningLabelFadeInStoryboard.Begin();
                    }
                }
                else
                {
                    if (this.EyePositionWarningLabel.Opacity != 0)
                    {
                        this.WarningLabelFadeInStoryboard.Stop();
                        this.WarningLabelFadeOutStoryboard.Begin();
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The event handler and binding context are released only on the disposing path.
                ViewModel.OnEyePositionAvailable -= this.CalibrationServiceEyePositionAvailable;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        protected override void InitializeBindings()
        {
            base.InitializeBindings();
            // Unsubscribing before subscribing again stops a repeated call from adding the handler
            // twice. Disposing the old context leaves only one context pushing view-model values.
            ViewModel.OnEyePositionAvailable -= this.CalibrationServiceEyePositionAvailable;

            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<EyeGazeTrackStatusDialogView, EyeGazeTrackStatusDialogViewModel>(
                this, ViewModel, BindingDescription, true);

            ViewModel.OnEyePositionAvailable += this.CalibrationServiceEyePositionAvailable;
        }

        protected override void NotifyPageUiStateChangeBegin()
        {
            this.ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(
                PageUiState.Loading, PageType.Dialog);
        }

        protected override void NotifyPageUiStateChangeEnd()
        {
            this.ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(
                PageUiState.Visible, PageType.Dialog);
        }

        protected override void HandleSizeChanged()
        {
            base.HandleSizeChanged();
            // The container's height may have changed, so the track view's width is derived again
            // from it.
            this.UpdateTrackStatusRatio(TrackBox);
        }

        private void CalibrationServiceEyePositionAvailable(EyePosition eyePosition)
        {
            // Forwards each eye position raised by the view model to the track status view.
            this.TrackStatusView.SetEyePosition(eyePosition, true);
        }

        private void UpdateTrackStatusRatio(EyeGazeTrackBox eyeGazeTrackBox)
        {
            // Width is the right X minus the left X along the front upper edge. Height is the
            // upper Y minus the lower Y along the front right edge.
            SizeF trackBoxSize =
                new SizeF(eyeGazeTrackBox.FrontUpperRight.X - eyeGazeTrackBox.FrontUpperLeft.X,
                    eyeGazeTrackBox.FrontUpperRight.Y - eyeGazeTrackBox.FrontLowerRight.Y);

            this.TrackStatusView.Height = this.TrackStatusContainer.ActualHeight;
            // The view takes the container's full height, and its width keeps the box's ratio. For
            // example, a box 300 wide and 200 high in a container 150 high gives a view 150 high
            // and 150 × 1.5 = 225 wide.
            this.TrackStatusView.Width = this.TrackStatusContainer.ActualHeight * (trackBoxSize.Width / trackBoxSize.Height);
        }
    }
}
