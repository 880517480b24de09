/*
 * Keeps undo and redo buttons on the owner page in step with the CanUndo and CanRedo flags of the
 * page set's message window. StartUpdating opens one weak property-change subscription per flag
 * and then refreshes every managed button. StopUpdating disposes the subscriptions and refreshes
 * again. Each change handler passes its own content type to UpdateUndoRedoButtons, so only buttons
 * of that kind are rewritten. Localize and the start and stop calls pass nothing and refresh both
 * kinds. The images come from a resource service held in a static field, which every instance
 * shares.
 */
using System;
using JetBrains.Annotations;
using Snap.Core.Commands;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;
using Briteza.Access;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Updates buttons that have a state for <see cref="IMessageWindow.CanUndo"/> and
    /// <see cref="IMessageWindow.CanRedo"/>.
    /// </summary>
    public class MessageWindowUndoRedoContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// Static, so one resolved service is shared by every instance of this updater; it stays
        /// null until ResourceService is first read.
        /// </summary>
        [CanBeNull] private static IResourceService _resourceService;
        /// <summary>
        /// Null means no subscription is open; StartUpdating checks this so repeated calls never
        /// stack a second subscription.
        /// </summary>
        [CanBeNull] private IDisposable _canRedoChangedSubscription;
        [CanBeNull] private IDisposable _canUndoChangedSubscription;

        /// <summary>
        /// Creates a new updater for buttons on <paramref name="ownerPage" />.
        /// </summary>
        public MessageWindowUndoRedoContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }

        /// <summary>
        /// The <see cref="IResourceService" /> that is used.
        /// </summary>
        [NotNull]
        private static IResourceService ResourceService
        {
            // Resolves from the container on first access and caches the result in the static
            // field, so later reads from any instance reuse it.
            get { return _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>()); }
        }

        /// <summary>
        /// The undo image with white text.
        /// </summary>
        private static Common.IBritezaImage UndoWhiteImage => ResourceService.GetImage("undo_pcs_white.emf");

        /// <summary>
        /// The undo image with blue text.
        /// </summary>
        private static Common.IBritezaImage UndoBlueImage => ResourceService.GetImage("undo_pcs_blue.emf");

        /// <summary>
        /// The redo image with white text.
        /// </summary>
        private static Common.IBritezaImage RedoWhiteImage => ResourceService.GetImage("redo_pcs_white.emf");

        /// <summary>
        /// The redo image with blue text.
        /// </summary>
        private static Common.IBritezaImage RedoBlueImage => ResourceService.GetImage("redo_pcs_blue.emf");

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize()
        {
            UpdateUndoRedoButtons();
        }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            if (_canUndoChangedSubscription == null)
            {
                // The property name from nameof selects which change notifications reach
                // OnCanUndoChanged.
                _canUndoChangedSubscription = OwnerPage.PageSet.MessageWindow.SafeWeakSubscribe<bool>(nameof(MessageWindow.CanUndo), OnCanUndoChanged);
            }
            if (_canRedoChangedSubscription == null)
            {
                _canRedoChangedSubscription = OwnerPage.PageSet.MessageWindow.SafeWeakSubscribe<bool>(nameof(MessageWindow.CanRedo), OnCanRedoChanged);
            }
            // Refresh at once so the buttons show the current flags without waiting for the first
            // change notification.
            UpdateUndoRedoButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            // Each handle is disposed and then set to null, so a later StartUpdating sees null and
            // subscribes again.
            _canUndoChangedSubscription?.Dispose();
            _canUndoChangedSubscription = null;
            _canRedoChangedSubscription?.Dispose();
            _canRedoChangedSubscription = null;
            // Buttons are refreshed once more after unsubscribing, so they keep the flags as they
            // stand at the moment updating stops.
            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override bool IsManagedButton(Button button)
        {
            // Only the two message-window undo and redo content types are claimed; buttons with
            // any other content type are left to other updaters.
            return button.ActiveContentType == Common.ActiveContentType.MessageWindowUndoState ||
                   button.ActiveContentType == Common.ActiveContentType.MessageWindowRedoState;
        }

        private void OnCanUndoChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateUndoRedoButtons(Common.ActiveContentType.MessageWindowUndoState);
        }

        private void OnCanRedoChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateUndoRedoButtons(Common.ActiveContentType.MessageWindowRedoState);
        }

        /// <summary>
        /// A null value for which refreshes both kinds; a value restricts the loop to buttons whose
        /// ActiveContentType equals it, so a CanRedo change leaves undo buttons untouched.
        /// </summary>
        private void UpdateUndoRedoButtons(Common.ActiveContentType? which = null)
        {
            // With no managed buttons there is nothing to update, so the message window is not
            // read at all.
            if (ManagedButtons == null || ManagedButtons.Count == 0)
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Buttons on a MessageBar page get the white images; buttons on any other page type
            // get the blue ones.
            var isMessageBar = OwnerPage.PageType == PageType.MessageBar;
            var canUndo = OwnerPage.PageSet.MessageWindow.CanUndo;
            var canRedo = OwnerPage.PageSet.MessageWindow.CanRedo;
            var undoLabel = "UndoButtonLabel";
            var redoLabel = "RedoButtonLabel";

            foreach (var button in ManagedButtons)
            {
                if (which.HasValue && which.Value != button.ActiveContentType)
                {
                    continue;
                }
                // Direction is taken from each button's own language, so buttons on the same page
                // can differ.
                var isRtlLanguage = button.LanguageModel.CultureInfo.TextInfo.IsRightToLeft;
                if (button.ActiveContentType == Common.ActiveContentType.MessageWindowUndoState)
                {
                    // A button is disabled exactly when the message window reports it cannot undo.
                    button.Disabled = !canUndo;
                    button.CurrentLabel = undoLabel.Localize(button.LanguageModel.CultureInfo);
                    // For a right-to-left culture the artwork is swapped: an undo button on a
                    // MessageBar page shows RedoWhiteImage, while in a left-to-right culture it
                    // shows UndoWhiteImage.
                    button.CurrentImage = isRtlLanguage
                        ? (isMessageBar ? RedoWhiteImage : RedoBlueImage)
                        : (isMessageBar ? UndoWhiteImage : UndoBlueImage);
                }
                if (button.ActiveContentType == Common.ActiveContentType.MessageWindowRedoState)
                {
                    button.Disabled = !canRedo;
                    button.CurrentLabel = redoLabel.Localize(button.LanguageModel.CultureInfo);
                    // Mirrors the undo case, so an RTL redo button on a non-message-bar page shows
                    // UndoBlueImage.
                    button.CurrentImage = isRtlLanguage
                        ? (isMessageBar ? UndoWhiteImage : UndoBlueImage)
                        : (isMessageBar ? RedoWhiteImage : RedoBlueImage);
                }
            }
        }
    }
}
