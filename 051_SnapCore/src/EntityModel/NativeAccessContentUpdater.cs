/*
 * Sets the image, label and enabled state of DesktopAccessState buttons from two facts: whether
 * native access is usable for the current user, and whether it is now enabled. The constructor
 * picks resource keys once, choosing TdControl keys and a PNG icon on Windows and AssistiveTouch
 * keys with an EMF icon elsewhere. StartUpdating subscribes weakly to NativeAccessService's
 * IsNativeAccessSupported and IsNativeAccessEnabled properties. Both handlers, Localize,
 * StartUpdating and StopUpdating all funnel into UpdateNativeEyeGazeButtons, which rewrites every
 * managed button. The device, resource and native-access services are resolved from the container,
 * the last two lazily per instance.
 */
using System;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.WeakSubscription;
using Briteza.Access;
using Briteza.Device;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Updates buttons whose role is to either start native access or to turn off native access.
    /// </summary>
    public class NativeAccessContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// The desktop-access keys below depend on the operating system detected in the
        /// constructor; the region-interaction keys are the same on every system.
        /// </summary>
        private readonly string _desktopAccessImgKey;
        private readonly string _desktopAccessOnLabelKey;
        private readonly string _desktopAccessStartLabelKey;
        private readonly string _desktopAccessUnavailableLabelKey;
        private readonly string _regionInteractionImgKey;
        private readonly string _regionInteractionOnLabelKey;
        private readonly string _regionInteractionStartLabelKey;
        /// <summary>
        /// Null means no subscription is open; StartUpdating subscribes only when the matching
        /// handle is null.
        /// </summary>
        [CanBeNull] private IDisposable _canSetNativeEyeGazeChangedSubscription;
        [CanBeNull] private NativeAccessService _nativeAccessService;
        [CanBeNull] private IDisposable _nativeEyeGazeChangedSubscription;
        [CanBeNull] private IResourceService _resourceService;

        /// <summary>
        /// Creates a new updater for buttons on <paramref name="ownerPage" />.
        /// </summary>
        public NativeAccessContentUpdater(Page ownerPage) : base(ownerPage)
        {
            // IDevice is resolved during construction, so it must already be registered in the
            // container when the updater is created.
            var isWindows = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem == Briteza.Device.OperatingSystem.Windows;
            _desktopAccessUnavailableLabelKey = isWindows ? "TdControlUnavailable" : "AssistiveTouchUnavailable";
            _desktopAccessStartLabelKey = isWindows ? "StartTdControl" : "StartAssistiveTouch";
            _desktopAccessOnLabelKey = isWindows ? "TdControlOn" : "AssistiveTouchOn";
            _desktopAccessImgKey = isWindows ? "computer_control_app_icon.png" : "ios_native_eyegaze.emf";
            _regionInteractionStartLabelKey = "StartRegionEyeGaze";
            _regionInteractionOnLabelKey = "RegionEyeGazeOn";
            _regionInteractionImgKey = "region_interaction_eyegaze.emf";
        }

        [NotNull]
        private IResourceService ResourceService
        {
            // Resolved on first use and cached on this instance.
            get { return _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>()); }
        }

        [NotNull]
        private NativeAccessService NativeAccessService
        {
            // The concrete NativeAccessService type is resolved, not an interface, and the result
            // is cached on this instance.
            get { return _nativeAccessService ?? (_nativeAccessService = CoreIoc.Provider.Resolve<NativeAccessService>()); }
        }

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize()
        {
            UpdateNativeEyeGazeButtons();
        }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            if (_canSetNativeEyeGazeChangedSubscription == null)
            {
                _canSetNativeEyeGazeChangedSubscription = NativeAccessService.SafeWeakSubscribe<bool>
                (
                    nameof(NativeAccessService.IsNativeAccessSupported),
                    OnCanSetNativeEyeGazeChanged
                );
            }
            if (_nativeEyeGazeChangedSubscription == null)
            {
                _nativeEyeGazeChangedSubscription = NativeAccessService.SafeWeakSubscribe<bool>
                (
                    nameof(NativeAccessService.IsNativeAccessEnabled),
                    OnNativeEyeGazeChanged
                );
            }
            // Refresh immediately so buttons reflect the current service state before any change
            // arrives.
            UpdateNativeEyeGazeButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            // Dispose then null each handle so a later StartUpdating can resubscribe.
            _canSetNativeEyeGazeChangedSubscription?.Dispose();
            _canSetNativeEyeGazeChangedSubscription = null;
            _nativeEyeGazeChangedSubscription?.Dispose();
            _nativeEyeGazeChangedSubscription = null;
            // One last refresh leaves the buttons showing the state at the moment updating stops.
            UpdateNativeEyeGazeButtons();
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        protected override bool IsManagedButton(Button button) => button.ActiveContentType == Common.ActiveContentType.DesktopAccessState;

        private void OnCanSetNativeEyeGazeChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateNativeEyeGazeButtons();
        }

        private void OnNativeEyeGazeChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateNativeEyeGazeButtons();
        }

        private void UpdateNativeEyeGazeButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0)
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // When there is no user, the access method counts as Touch, so desktop access is
            // treated as unsupported.
            var accessMethodType = OwnerPage.PageSet.User?.AccessMethodType ?? AccessMethodType.Touch;
            // Support needs both the service flag and gaze selection; for example, with
            // IsNativeAccessSupported true but a Touch user (or no user), every button takes the
            // unavailable branch.
            var isDesktopAccessSupported = NativeAccessService.IsNativeAccessSupported && accessMethodType == AccessMethodType.GazeSelection;
            foreach (var button in ManagedButtons)
            {
                string imgKey;
                string labelKey;
                // Buttons carrying a ToggleDesktopAccess command show the action they would
                // perform, while buttons without it show the current state.
                var hasToggleNativeAccessCommand = button.CommandSequence.Commands.Any((c => c is ToggleDesktopAccess));
                if (!isDesktopAccessSupported) // both Region Interaction and Windows Assistive Touch are not supported
                {
                    imgKey = _desktopAccessImgKey;
                    labelKey = _desktopAccessUnavailableLabelKey;
                    if (CanToggleButtonDisabled(button))
                    {
                        // When unsupported, toggle buttons are disabled while state-only buttons
                        // stay enabled, unless CanToggleButtonDisabled rules out touching
                        // Disabled.
                        button.Disabled = hasToggleNativeAccessCommand;
                    }
                }
                else
                {
                    // When enabled, a toggle button gets the region image and StartRegionEyeGaze,
                    // and a state-only button gets the desktop image and its on label. When not
                    // enabled, the pairing is reversed: a toggle button gets the desktop image and
                    // start label, and a state-only button gets the region image and
                    // RegionEyeGazeOn.
                    if (NativeAccessService.IsNativeAccessEnabled)
                    {
                        imgKey = hasToggleNativeAccessCommand ? _regionInteractionImgKey : _desktopAccessImgKey;
                        labelKey = hasToggleNativeAccessCommand ? _regionInteractionStartLabelKey : _desktopAccessOnLabelKey;
                    }
                    else
                    {
                        imgKey = hasToggleNativeAccessCommand ? _desktopAccessImgKey : _regionInteractionImgKey;
                        labelKey = hasToggleNativeAccessCommand ? _desktopAccessStartLabelKey : _regionInteractionOnLabelKey;
                    }
                    // In the supported case every button whose Disabled may be changed is enabled,
                    // whatever commands it has.
                    if (CanToggleButtonDisabled(button))
                    {
                        button.Disabled = false;
                    }
                }
                // Image and label are written for every managed button on every branch, using that
                // button's own culture for the label.
                button.CurrentImage = ResourceService.GetImage(imgKey);
                button.CurrentLabel = labelKey.Localize(button.LanguageModel.CultureInfo);
            }
        }

        /// <summary>
        /// Returns false only for a button whose own page is a ToolBar in CopyTo mode; for those
        /// buttons Disabled is never changed here.
        /// </summary>
        private static bool CanToggleButtonDisabled(Button button) => button.Page.PageType != PageType.ToolBar || button.Page.Mode != PageSetMode.CopyTo;
    }
}
