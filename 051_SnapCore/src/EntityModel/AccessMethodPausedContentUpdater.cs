using System;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;
using Briteza.Access;

namespace Snap.Core.EntityModel
{
    /// <summary>
    ///     Encapsulates logic responsible for updating AccessMethod paused buttons.
    /// </summary>
    public class AccessMethodPausedContentUpdater : ButtonContentUpdater, ILocalizable
    {
        private IDisposable _accessMethodChangedSubscription;
        private IDisposable _accessMethodStateChangedSubscription;
        private IResourceService _resourceService;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AccessMethodPausedContentUpdater" /> class.
        /// </summary>
        /// <param name="ownerPage">Page to update.</param>
        public AccessMethodPausedContentUpdater(Page ownerPage)
            : base(ownerPage) { }

        private IResourceService ResourceService
                    => _resourceService ?? (_resourceService = Ioc.CoreIoc.Provider.Resolve<IResourceService>());

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize() { UpdateAccessMethodPausedButtons(); }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            // Two user subscriptions are kept: the method type decides whether pausing is
            // possible, and the method state decides paused versus running. Each is created once
            // until StopUpdating.
            if (_accessMethodChangedSubscription == null)
            {
                _accessMethodChangedSubscription =
                    OwnerPage.PageSet.User.SafeWeakSubscribe<AccessMethodType>("AccessMethodType", OnAccessMethodChanged);
            }
            if (_accessMethodStateChangedSubscription == null)
            {
                _accessMethodStateChangedSubscription =
                    OwnerPage.PageSet.User.SafeWeakSubscribe<AccessMethodState>(nameof(AccessMethodState), OnAccessMethodStateChanged);
            }
            UpdateAccessMethodPausedButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            // Both subscriptions are disposed and nulled so that a restart subscribes again. The
            // buttons are then refreshed once more.
            _accessMethodChangedSubscription?.Dispose();
            _accessMethodChangedSubscription = null;
            _accessMethodStateChangedSubscription?.Dispose();
            _accessMethodStateChangedSubscription = null;
            UpdateAccessMethodPausedButtons();
        }

        /// <inheritdoc />
        protected override bool IsManagedButton(Button button) { return button.ActiveContentType
               == ActiveContentType.AccessMethodPauseState; }

        /// <summary>
        ///     Handler for AccessMethodService property changed event.
        /// </summary>
        /// <param name="sender">Notification sender.</param>
        /// <param name="propertyChangedEventArgs">Notification event args.</param>
        private void OnAccessMethodChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateAccessMethodPausedButtons();
        }

        /// <summary>
        ///     Handler for AccessMethodService property changed event.
        /// </summary>
        /// <param name="sender">Notification sender.</param>
        /// <param name="propertyChangedEventArgs">Notification event args.</param>
        private void OnAccessMethodStateChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateAccessMethodPausedButtons();
        }

        /// <summary>
        ///     Sets the image/text of all AccessMethodPaused buttons on this page, to display
        ///     the correct paused state to the user.
        /// </summary>
        private void UpdateAccessMethodPausedButtons()
        {
            if (ManagedButtons == null
                || ManagedButtons.Count == 0)
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Read once for all buttons; without a user the disabled pause state is shown.
            var user = OwnerPage.PageSet.User;
            var canBePaused = user != null && CanAccessMethodBePaused(user.AccessMethodType);
            var amState = user?.AccessMethodState ?? AccessMethodState.None;
            foreach (var button in ManagedButtons)
            {
                // Buttons holding a PauseAccessMethod command act as toggles; all others only
                // display the state.
                var isCurrentButtonFlagged = button.CommandSequence.Commands.Any(c => c is PauseAccessMethod);

                string imageName;
                string labelTextKey;

                // When pausing isn't possible or the state is None or Stopped, every button
                // shows the pause image and PauseDisabled. Toggles are disabled and display-only
                // buttons enabled, unless CanToggleButtonDisabled forbids the change.
                if (!canBePaused || amState == AccessMethodState.None || amState == AccessMethodState.Stopped)
                {
                    imageName = "AccessMethodPauseOutline.emf";
                    labelTextKey = "PauseDisabled";

                    if (CanToggleButtonDisabled(button))
                    {
                        button.Disabled = isCurrentButtonFlagged;
                    }
                }
                else
                {
                    // Paused: toggles show play with StartAccess, and indicators show pause with
                    // AccessMethodPaused. Running: toggles show pause with PauseAccess, and
                    // indicators show play with AccessMethodRunning.
                    imageName = amState == AccessMethodState.Paused
                                    ? isCurrentButtonFlagged ? "AccessMethodPlayOutline.emf" : "AccessMethodPauseOutline.emf"
                                    : isCurrentButtonFlagged ? "AccessMethodPauseOutline.emf" : "AccessMethodPlayOutline.emf";

                    labelTextKey = amState == AccessMethodState.Paused
                                       ? isCurrentButtonFlagged ? "StartAccess" : "AccessMethodPaused"
                                       : isCurrentButtonFlagged ? "PauseAccess" : "AccessMethodRunning";

                    if (CanToggleButtonDisabled(button))
                    {
                        button.Disabled = false;
                    }
                }

                button.CurrentImage = ResourceService.GetImage(imageName);
                // The label key is localized with the button's culture, so LanguageModel must be
                // set on every managed button.
                button.CurrentLabel = labelTextKey.Localize(button.LanguageModel.CultureInfo);
            }
        }

        /// <summary>
        /// Touch and MouseDwell can't be paused; every other method can.
        /// </summary>
        private static bool CanAccessMethodBePaused(AccessMethodType type)
        {
            return type != AccessMethodType.Touch
                   && type != AccessMethodType.Touch
                   && type != AccessMethodType.MouseDwell
                   && type != AccessMethodType.Touch;
        }

        // We'll disallow start/stop on a CopyTo overlay button because its disabled state theory
        // is to lookup the button state from the global store which may be a different page. This is
        // the most conservative means of handling this, but we could in principle support the
        // changing of copy to buttons if the disabled status is a local concern in the future.
        private static bool CanToggleButtonDisabled(Button button)
        {
            // This returns false only for a toolbar page in CopyTo mode.
            return button.Page.PageType != PageType.ToolBar
                   || button.Page.Mode != PageSetMode.CopyTo;
        }
    }
}
