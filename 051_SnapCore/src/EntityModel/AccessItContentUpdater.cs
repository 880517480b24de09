using System;
using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    /// <summary>
    ///     Encapsulates logic responsible for updating AccessIt connection status image/text.
    /// </summary>
    public class AccessItContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        ///     Converter for AccessIt connection status.
        /// </summary>
        private readonly AccessItStateValueConverter _accessItStateConverter;

        /// <summary>
        ///     AccessIt service, used to update display and subscribe for AccessIt-related events.
        /// </summary>
        private AccessItService _accessItService;

        /// <summary>
        ///     Service for accessing embedded resources.
        /// </summary>
        private IResourceService _resourceService;

        /// <summary>
        ///     Set to true to start updating AccessIt connection status buttons.
        /// </summary>
        private bool _startedUpdating;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AccessItContentUpdater"/> class.
        /// </summary>
        /// <param name="ownerPage">Page to update.</param>
        public AccessItContentUpdater(Page ownerPage)
            : base(ownerPage) { _accessItStateConverter = new AccessItStateValueConverter(); }

        /// <summary>
        /// The service is resolved from the container on first use rather than in the constructor,
        /// and the same instance is reused afterwards.
        /// </summary>
        private AccessItService AccessItService
        {
            get { return _accessItService ?? (_accessItService = Ioc.CoreIoc.Provider.Resolve<AccessItService>()); }
        }

        private IResourceService ResourceService
        {
            get { return _resourceService ?? (_resourceService = Ioc.CoreIoc.Provider.Resolve<IResourceService>()); }
        }

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize() { UpdateActiveButtons(); }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            // The flag prevents a second PropertyChanged subscription when StartUpdating is called
            // repeatedly. The buttons are refreshed on every call.
            if (!_startedUpdating)
            {
                _startedUpdating = true;
                AccessItService.PropertyChanged += AccessItServiceOnPropertyChanged;
            }

            UpdateActiveButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            if (_startedUpdating)
            {
                _startedUpdating = false;
                AccessItService.PropertyChanged -= AccessItServiceOnPropertyChanged;
            }

            // The buttons are refreshed after stopping as well, so they show the state at the
            // moment updates stop.
            UpdateActiveButtons();
        }

        /// <inheritdoc />
        protected override bool IsManagedButton(Button button) { return
                button.ActiveContentType == ActiveContentType.AccessItConnectionStatus; }

        /// <summary>
        ///     Handler for AccessItService property changed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void AccessItServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e) { UpdateActiveButtons(); }

        /// <summary>
        ///     Sets the image/text of all AccessIt connection status buttons on this page, to display
        ///     the correct connection status to the user.
        /// </summary>
        private void UpdateActiveButtons()
        {
            // With no managed buttons, or once cancellation is requested, the buttons are left as
            // they are.
            if (ManagedButtons == null
                || ManagedButtons.Count == 0)
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            foreach (var button in ManagedButtons)
            {
                var label = "";
                string image;

                var accessitState = AccessItService.State;

                // State is tested as flags, and more than one may be set. When connected, the
                // label reads "<status>: <device name>"; otherwise it is the converted state
                // alone.
                if (accessitState.HasFlag(AccessItState.Connected))
                {
                    label = _accessItStateConverter.ConvertUsingCultureInfo(AccessItState.Connected, typeof(string), null, button.LanguageModel?.CultureInfo) + ": "
                        + AccessItService.DeviceName;
                }
                else
                {
                    label = _accessItStateConverter.ConvertUsingCultureInfo(accessitState, typeof(string), null, button.LanguageModel?.CultureInfo);
                }
                if (accessitState.HasFlag(AccessItState.Disconnected) || accessitState.HasFlag(AccessItState.Connecting))
                {
                    image = "accessit_disconnected.emf";
                }
                else
                {
                    image = "accessit_connected.emf";
                }

                // Transmitting is checked last, so it overrides whichever connected or
                // disconnected image was chosen above.
                if (accessitState.HasFlag(AccessItState.Transmitting))
                {
                    image = "accessit_transmitting.emf";
                }

                button.CurrentLabel = label;
                button.CurrentImage = ResourceService.GetImage(image);
            }
        }
    }
}
