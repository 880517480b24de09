/*
 * Keeps the page's access-method buttons showing either the method in use or the method they would
 * switch to, redrawing them when the user's AccessMethodType property changes or the service
 * reports a change in available methods. StartUpdating sets up both subscriptions, and
 * StopUpdating releases them. Both then redraw, as Localize does. UpdateAccessMethodButtons works
 * out the page-wide values once, then sets each managed button's label, image and disabled state.
 * Buttons with a ChangeAccessMethod command show a switch target; the rest show the current
 * method.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.WeakSubscription;
using Briteza.Access;

namespace Snap.Core.EntityModel
{
    /// <summary>
    ///     Encapsulates logic responsible for updating AccessMethod change buttons.
    /// </summary>
    public class AccessMethodContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// Weak subscription to the user's AccessMethodType property. Null means not subscribed, so
        /// repeated StartUpdating calls don't stack subscriptions.
        /// </summary>
        private IDisposable _accessMethodChangedSubscription;
        private IAccessMethodTypeService _accessMethodTypeService;

        /// <summary>
        /// Created on first use through NameConverter and shared by every label built in
        /// UpdateAccessMethodButtons.
        /// </summary>
        private AccessMethodTypeValueConverter _nameConverter;

        /// <summary>
        ///     Set to true to start updating AccessMethod change buttons.
        /// </summary>
        private bool _startedUpdating;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AccessMethodContentUpdater" /> class.
        /// </summary>
        /// <param name="ownerPage">Page to update.</param>
        public AccessMethodContentUpdater(Page ownerPage)
            : base(ownerPage) { }

        private AccessMethodTypeValueConverter NameConverter => _nameConverter ?? (_nameConverter = new AccessMethodTypeValueConverter());

        /// <summary>
        /// Resolved from the container on first access and cached after that.
        /// </summary>
        private IAccessMethodTypeService AccessMethodTypeService => _accessMethodTypeService ?? (_accessMethodTypeService = Ioc.CoreIoc.Provider.Resolve<IAccessMethodTypeService>());

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize() { UpdateAccessMethodButtons(); }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            if (_accessMethodChangedSubscription == null)
            {
                _accessMethodChangedSubscription =
                    OwnerPage.PageSet.User.SafeWeakSubscribe<AccessMethodType>("AccessMethodType", OnAccessMethodChanged);
            }

            // The flag makes sure the service event handler is attached at most once. StopUpdating
            // detaches it only when the flag shows it was attached.
            if (!_startedUpdating)
            {
                _startedUpdating = true;
                AccessMethodTypeService.OnAvailableAccessMethodsChanged += OnAvailableAccessMethodsChanged;
            }

            UpdateAccessMethodButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            if (_startedUpdating)
            {
                _startedUpdating = false;
                AccessMethodTypeService.OnAvailableAccessMethodsChanged -= OnAvailableAccessMethodsChanged;
            }
            // Disposing and clearing the subscription lets a later StartUpdating subscribe afresh.
            _accessMethodChangedSubscription?.Dispose();
            _accessMethodChangedSubscription = null;
            UpdateAccessMethodButtons();
        }

        /// <inheritdoc />
        protected override bool IsManagedButton(Button button) { return button.ActiveContentType == ActiveContentType.AccessMethod; }

        /// <summary>
        ///     Handler for AccessService property changed event.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="propertyChangedEventArgs">The PropertyChangedEventArgs for this event.</param>
        private void OnAccessMethodChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) { UpdateAccessMethodButtons(); }

        /// <summary>
        ///     Handler for available access methods changed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnAvailableAccessMethodsChanged(object sender, EventArgs e) { UpdateAccessMethodButtons(); }

        /// <summary>
        ///     Sets the image of all AccessMethod change buttons on this page to match the state of the accessibility service.
        /// </summary>
        private void UpdateAccessMethodButtons()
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

            // Search counts as accessible if the button search path is accessible or the search
            // engine forces it. With no search engine, the second test is false.
            var searchForceEnabled = OwnerPage.PageSet.ButtonSearchPathIsAccessible
                                     || (OwnerPage.PageSet.SearchEngine?.AccessibleSearchForceEnabled ?? false);
            var accessMethodEnabledForPage = PageSet.ModeSupportsAccessMethod(
                OwnerPage.Mode,
                searchForceEnabled);


            // With no user, the current method is treated as Touch.
            var currentAccessMethodType = OwnerPage.PageSet.User?.AccessMethodType ?? AccessMethodType.Touch;
            // The current name and image are computed once and reused by every button that has no
            // ChangeAccessMethod command.
            var mainButtonCurrentText = GetName(NameConverter, currentAccessMethodType, false);
            var mainButtonCurrentImage = AccessMethodHelper.GetImages(currentAccessMethodType).Item1;

            foreach (var button in ManagedButtons)
            {
                var available = true;
                // Only the first ChangeAccessMethod command in the button's sequence is used.
                // Buttons without one just mirror the current method and skip the availability
                // check.
                if (button.CommandSequence.Commands.FirstOrDefault(c => c is ChangeAccessMethod) is ChangeAccessMethod
                    cmd)
                {
                    var isSecondaryAccessMethodPresent =
                        cmd.SecondaryAccessMethod.HasValue;
                    var targetAccessMethodType = cmd.PrimaryAccessMethod;
                    // Toggle rule: with primary A and secondary B, a current method of A gives
                    // target B. Any other current method, including B, gives target A.
                    if (isSecondaryAccessMethodPresent
                        && currentAccessMethodType == cmd.PrimaryAccessMethod)
                    {
                        targetAccessMethodType = cmd.SecondaryAccessMethod.Value;
                    }
                    var targetAccessMethodTypeName = GetName(NameConverter, targetAccessMethodType, true);
                    var accessMethodImage = AccessMethodHelper.GetImages(targetAccessMethodType).Item1;
                    // A button whose target is already the current method is disabled, since
                    // switching to it would change nothing.
                    var disabled = currentAccessMethodType == targetAccessMethodType;
                    available = AccessMethodTypeService.IsAccessMethodAvailable(targetAccessMethodType);
                    button.CurrentLabel = targetAccessMethodTypeName;
                    button.CurrentImage = accessMethodImage;
                    // The button is disabled if the page mode doesn't support access methods, the
                    // target is already current, or the service reports the target as unavailable.
                    // All three operands are evaluated.
                    button.Disabled = !accessMethodEnabledForPage | disabled | !available;
                }
                else
                {
                    button.CurrentLabel = mainButtonCurrentText;
                    button.CurrentImage = mainButtonCurrentImage;
                    button.Disabled = !accessMethodEnabledForPage;
                }
            }
        }

        /// <summary>
        /// Passes a null culture to the converter. Target names are wrapped in the
        /// ChangeAccessMethodToFormat string, while the current method is returned as the bare
        /// name.
        /// </summary>
        private static string GetName(AccessMethodTypeValueConverter converter, AccessMethodType accessMethod,
            bool isTarget)
        {
            var nameValue = converter.ConvertUsingCultureInfo(accessMethod, null, ValueConverterOption.Name, null);
            if (!isTarget)
            {
                return nameValue;
            }
            return string.Format(Strings.ChangeAccessMethodToFormat, nameValue);
        }
    }
}
