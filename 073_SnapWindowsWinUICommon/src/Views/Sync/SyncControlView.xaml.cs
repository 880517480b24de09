/*
 * A WinUI dialog that shows a SyncControlViewModel's sync and restore state through storyboard
 * animations and two dropdown popups. The constructor stores the view model in
 * DataContextHandler.DataContext and wires tap and popup-closed handlers. InitializeBindings then
 * builds a one-way binding context that maps five view-model properties onto this view's
 * properties, whose setters start or stop storyboards and close popups. Every storyboard started
 * here is added to _activeAnimations, and most are removed again when they complete or are
 * stopped. Dispose unhooks the handlers, stops whatever is still listed and disposes the binding
 * context.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;
using Snap.Core.Sync.Impl;
using Snap.Core.ViewModels.Sync;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Windows.Foundation;
using Snap.Core.Models;

namespace Snap.Windows.WinUI.Common.Views.Sync
{
    public sealed partial class SyncControlView : SnapDialog
    {
        #region Private members

        /// <summary>
        /// Each entry pairs a view property with the view-model property that feeds it. The view
        /// setters below react to the values pushed through these pairs.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SyncControlView, SyncControlViewModel> ViewModelBindingDescription =
            new()
            {
                { v => v.SyncChangeStatus, vm => vm.SyncChangeStatus },
                { v => v.SyncInProgress, vm => vm.SyncInProgress },
                { v => v.RestoreInProgress, vm => vm.RestoreInProgress },
                { v => v.SuccessMessage, vm => vm.SuccessMessage },
                { v => v.ShowRestoreAndAdvanced, vm => vm.ShowRestoreAndAdvanced }
            };

        /// <summary>
        /// Last flags applied to the icons. The setter compares it against the new value to decide
        /// which icons fade. It starts at the enum's default value.
        /// </summary>
        private SyncChangeStatus _syncChangeStatus;

        /// <summary>
        /// Storyboards currently running. CleanupAnimations stops every entry when the view is
        /// disposed.
        /// </summary>
        private readonly List<Storyboard> _activeAnimations = [];

        /// <summary>
        /// Created by InitializeBindings and disposed both there, before it is recreated, and in
        /// Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<SyncControlView, SyncControlViewModel> _viewModelBinding;

        #endregion

        #region Public members

        public SyncControlView(SyncControlViewModel viewModel)
            : base()
        {
            InitializeComponent();

            RestorePointsButton.Tapped += OnRestorePointsButtonTapped;
            AdvancedButton.Tapped += OnAdvancedButtonTapped;

            RestorePointsPopup.Closed += OnRestorePointsPopupClosed;
            AdvancedPopup.Closed += OnAdvancedPopupClosed;

            ShareTextBlock.Tapped += Share_Text_Tapped;
            DownloadsTextBlock.Tapped += Downloads_Text_Tapped;

            // The view model lives on DataContextHandler rather than on the dialog itself. The
            // ViewModel property reads it back from there.
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// A hard cast, so a DataContext of another type throws instead of yielding null.
        /// </summary>
        public SyncControlViewModel ViewModel => (SyncControlViewModel)DataContextHandler.DataContext;

        public SyncChangeStatus SyncChangeStatus
        {
            get => _syncChangeStatus;
            set
            {
                // An unchanged value returns early, so the fades are not replayed.
                if (value == _syncChangeStatus)
                {
                    return;
                }

                // Each flag is compared between the old and new value. For example, going from
                // LocalChanges to RemoteChanges fades the upload image 1→0 and the download image
                // 0→1 in one storyboard. A flag that is unchanged adds no entry.
                List<(DependencyObject Target, double From, double To)> animations = new();
                if (!_syncChangeStatus.HasFlag(SyncChangeStatus.LocalChanges) && value.HasFlag(SyncChangeStatus.LocalChanges))
                {
                    animations.Add((SyncUploadImage, 0, 1));
                }
                else if (_syncChangeStatus.HasFlag(SyncChangeStatus.LocalChanges) && !value.HasFlag(SyncChangeStatus.LocalChanges))
                {
                    animations.Add((SyncUploadImage, 1, 0));
                }
                if (!_syncChangeStatus.HasFlag(SyncChangeStatus.RemoteChanges) && value.HasFlag(SyncChangeStatus.RemoteChanges))
                {
                    animations.Add((SyncDownloadImage, 0, 1));
                }
                else if (_syncChangeStatus.HasFlag(SyncChangeStatus.RemoteChanges) && !value.HasFlag(SyncChangeStatus.RemoteChanges))
                {
                    animations.Add((SyncDownloadImage, 1, 0));
                }

                // Stored before animating, so the next assignment compares against this value.
                _syncChangeStatus = value;

                PerformFadeAnimation(animations);
            }
        }

        public bool SyncInProgress
        {
            // The getter reads the view model; the setter only drives visuals and keeps no state
            // of its own.
            get => ViewModel.SyncInProgress;
            set
            {
                // True spins the sync icon and closes the Advanced popup. False stops the spin and
                // drops the storyboard from the active list.
                if (value)
                {
                    _activeAnimations.Add(RotateSyncProgressStoryboard);
                    RotateSyncProgressStoryboard.Begin();

                    if (AdvancedPopup.IsOpen)
                    {
                        AdvancedPopup.IsOpen = false;
                    }
                }
                else
                {
                    RotateSyncProgressStoryboard.Stop();
                    _activeAnimations.Remove(RotateSyncProgressStoryboard);
                }
            }
        }

        public bool RestoreInProgress
        {
            get => ViewModel.RestoreInProgress;
            set
            {
                if (value)
                {
                    // Finds the first list item flagged RestoreInProgress, then the image named
                    // SyncActionImage inside that item's container. If any step finds nothing, no
                    // animation starts.
                    if (RestorePointListView?.Items == null)
                    {
                        return;
                    }

                    CompositionImage restoreInProgressImage = null;
                    foreach (object item in RestorePointListView.Items)
                    {
                        if (item is not RestorePointInfo restorePoint)
                        {
                            continue;
                        }

                        if (!restorePoint.RestoreInProgress)
                        {
                            continue;
                        }

                        // ContainerFromItem can return null when the row has no container, which
                        // leaves the image null.
                        DependencyObject container = RestorePointListView.ContainerFromItem(restorePoint);
                        restoreInProgressImage = container?.FindChild("SyncActionImage") as CompositionImage;
                        break;
                    }

                    if (restoreInProgressImage == null)
                    {
                        return;
                    }

                    // One shared animation is pointed at that row's image before the storyboard
                    // starts.
                    Storyboard.SetTarget(RotateRestoreProgressAnimation, restoreInProgressImage);

                    RotateRestoreProgressStoryboard.Begin();
                    _activeAnimations.Add(RotateRestoreProgressStoryboard);
                }
                else
                {
                    RotateRestoreProgressStoryboard.Stop();
                    _activeAnimations.Remove(RotateRestoreProgressStoryboard);
                    // Ending a restore also closes the restore points popup.
                    RestorePointsPopup.IsOpen = false;
                }
            }
        }

        public string SuccessMessage
        {
            get => ViewModel.SuccessMessage;
            set
            {
                // Null is ignored. Any other string shows the text block and plays the storyboard.
                if (value is null)
                {
                    return;
                }

                SyncSuccessTextBlock.Visibility = Visibility.Visible;

                SuccessMessageStoryboard.Begin();
                _activeAnimations.Add(SuccessMessageStoryboard);
                // When the storyboard completes, the message is collapsed again and removed from
                // the active list.
                SuccessMessageStoryboard.Completed += (o3, o4) =>
                {
                    _activeAnimations.Remove(SuccessMessageStoryboard);
                    SyncSuccessTextBlock.Visibility = Visibility.Collapsed;
                };
            }
        }

        public bool ShowRestoreAndAdvanced
        {
            get => ViewModel.ShowRestoreAndAdvanced;
            set
            {
                // Only false has an effect: both popups are closed. True leaves them as they are.
                if (value)
                {
                    return;
                }

                if (AdvancedPopup.IsOpen)
                {
                    AdvancedPopup.IsOpen = false;
                }

                if (RestorePointsPopup.IsOpen)
                {
                    RestorePointsPopup.IsOpen = false;
                }
            }
        }

        #endregion

        #region Protected members

        protected override void InitializeBindings()
        {
            // The previous context is disposed first, so repeated initialization leaves only one
            // context feeding this view.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
            _viewModelBinding = new SimpleOneWayBindingContext<SyncControlView, SyncControlViewModel>(this, ViewModel, ViewModelBindingDescription);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed only when disposing is true. The base Dispose runs in both
                // cases.
                RestorePointsButton.Tapped -= OnRestorePointsButtonTapped;
                AdvancedButton.Tapped -= OnAdvancedButtonTapped;

                RestorePointsPopup.Closed -= OnRestorePointsPopupClosed;
                AdvancedPopup.Closed -= OnAdvancedPopupClosed;

                ShareTextBlock.Tapped -= Share_Text_Tapped;
                DownloadsTextBlock.Tapped -= Downloads_Text_Tapped;

                CleanupAnimations();

                _viewModelBinding?.Dispose();
                _viewModelBinding = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        private void CleanupAnimations()
        {
            foreach (Storyboard animation in _activeAnimations)
            {
                animation?.Stop();
            }
        }

        private void OnRestorePointsButtonTapped(object sender, TappedRoutedEventArgs e)
        {
            // Opening rotates the button's arrow 0→-180. The popup's Closed handler rotates it
            // back.
            PerformDropdownRotateAnimation(sender as Button, true);
            RestorePointsPopup.IsOpen = true;
        }

        private void OnAdvancedButtonTapped(object sender, TappedRoutedEventArgs e)
        {
            PerformDropdownRotateAnimation(sender as Button, true);
            AdvancedPopup.IsOpen = true;
        }

        /// <summary>
        /// The handler runs however the popup closes, including when the setters above close it.
        /// </summary>
        private void OnRestorePointsPopupClosed(object sender, object e)
        {
            PerformDropdownRotateAnimation(RestorePointsButton, false);
        }

        private void OnAdvancedPopupClosed(object sender, object e)
        {
            PerformDropdownRotateAnimation(AdvancedButton, false);
        }

        private void PerformFadeAnimation(IEnumerable<(DependencyObject Target, double From, double To)> targets,
            Action completedAction = null)
        {
            // All fades share one storyboard, so they run together over 500 ms with a cubic
            // ease-in-out.
            Storyboard opacityStoryboard = new Storyboard();

            foreach ((DependencyObject Target, double From, double To) target in targets)
            {
                DoubleAnimation fadeInAnimation = new DoubleAnimation
                {
                    From = target.From,
                    To = target.To,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500)),
                    EasingFunction = new PowerEase { Power = 3, EasingMode = EasingMode.EaseInOut },
                };
                Storyboard.SetTarget(fadeInAnimation, target.Target);
                // Each target's Opacity is animated from its From value to its To value.
                Storyboard.SetTargetProperty(fadeInAnimation, "Opacity");
                opacityStoryboard.Children.Add(fadeInAnimation);
            }

            opacityStoryboard.Begin();
            _activeAnimations.Add(opacityStoryboard);
            // On completion, the storyboard leaves the active list before any completedAction
            // runs.
            opacityStoryboard.Completed += (o3, o4) =>
            {
                _activeAnimations.Remove(opacityStoryboard);
                completedAction?.Invoke();
            };
        }

        private void PerformDropdownRotateAnimation(Button dropDownButton, bool expanding, Action completedAction = null)
        {
            // The method returns without animating if the sender is not a Button or the button has
            // no ExpandCollapseImage inside it.
            CompositionImage imageToRotate = dropDownButton?.FindChild("ExpandCollapseImage") as CompositionImage;
            if (imageToRotate == null)
            {
                return;
            }

            // Expanding turns the arrow 0→-180 degrees and collapsing turns it -180→0, each over
            // 250 ms.
            var angleFrom = expanding ? 0 : -180;
            var angleTo = expanding ? -180 : 0;
            Storyboard rotateStoryboard = new Storyboard();
            DoubleAnimation rotateAnimation = new DoubleAnimation
            {
                From = angleFrom,
                To = angleTo,
                Duration = new Duration(TimeSpan.FromMilliseconds(250)),
            };
            Storyboard.SetTarget(rotateAnimation, imageToRotate);
            // This property path only resolves when the image's RenderTransform is a
            // RotateTransform.
            Storyboard.SetTargetProperty(rotateAnimation, "(UIElement.RenderTransform).(RotateTransform.Angle)");
            rotateStoryboard.Children.Add(rotateAnimation);
            rotateStoryboard.Begin();
            _activeAnimations.Add(rotateStoryboard);
            rotateStoryboard.Completed += (o3, o4) =>
            {
                _activeAnimations.Remove(rotateStoryboard);
                completedAction?.Invoke();
            };
        }

        private void Share_Text_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The tapped text block is passed as the command parameter.
            ViewModel.ShareCommand.Execute(sender);
        }

        private void Downloads_Text_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // As with sharing, the tapped element becomes the parameter of the downloads command.
            ViewModel.PopToDownloadsCommand.Execute(sender);
        }

        #endregion
    }
}
