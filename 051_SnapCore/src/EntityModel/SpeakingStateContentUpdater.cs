/*
 * Updates SpeakingState buttons in two separate groups. Buttons on non-message-bar pages follow
 * the playback state of the SAS default sequencer. Buttons on message-bar pages follow the message
 * window's IsSpeakingMessageWindowContents flag. Each weak subscription refreshes only its own
 * group, while Localize, StartUpdating and StopUpdating refresh both through
 * UpdateAllSpeakingStateButtons. The SAS helper and resource service are resolved lazily per
 * instance.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Snap.Core.Commands;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.WeakSubscription;
using Briteza.Sas;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Manages buttons bound to the <see cref="SpeakMessageWindow"/> command.
    /// </summary>
    public class SpeakingStateContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// Each subscription handle is null until StartUpdating opens it and again after
        /// StopUpdating disposes it.
        /// </summary>
        [CanBeNull] private IDisposable _messageWindowSpeakingSubscription;
        [CanBeNull] private IResourceService _resourceService;
        [CanBeNull] private ISnapSas _sasHelper;
        [CanBeNull] private IDisposable _sasStateChangedSubscription;

        /// <summary>
        /// Creates a new updater for buttons on <paramref name="ownerPage" />.
        /// </summary>
        public SpeakingStateContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }

        [NotNull]
        private ISnapSas SasHelper
        {
            // Resolved from the container on first use and cached, so the subscription and the
            // state reads use the same helper.
            get { return _sasHelper ?? (_sasHelper = CoreIoc.Provider.Resolve<ISnapSas>()); }
        }

        [NotNull]
        private IResourceService ResourceService
        {
            get { return _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>()); }
        }

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize()
        {
            UpdateAllSpeakingStateButtons();
        }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            if (_sasStateChangedSubscription == null)
            {
                // A sequencer state change refreshes only the content-page buttons; message-bar
                // buttons are left alone.
                _sasStateChangedSubscription = SasHelper.SafeWeakSubscribe<PlaybackState>
                (
                    nameof(ISnapSas.DefaultSequencerState),
                    (sender, args) => { UpdateContentSpeakingStateButtons(); }
                );
            }
            if (_messageWindowSpeakingSubscription == null)
            {
                IMessageWindow messageWindow = OwnerPage.PageSet.MessageWindow;
                // A change to the message window's speaking flag refreshes only message-bar
                // buttons.
                _messageWindowSpeakingSubscription = messageWindow.SafeWeakSubscribe<bool>
                (
                    nameof(IMessageWindow.IsSpeakingMessageWindowContents),
                    (sender, args) => { UpdateMessageBarSpeakingStateButton(); }
                );
            }

            // Both groups are refreshed so every button matches current state before any
            // notification arrives.
            UpdateAllSpeakingStateButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            // Handles are disposed and cleared so a later StartUpdating resubscribes.
            _sasStateChangedSubscription?.Dispose();
            _sasStateChangedSubscription = null;
            _messageWindowSpeakingSubscription?.Dispose();
            _messageWindowSpeakingSubscription = null;
            UpdateAllSpeakingStateButtons();
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        protected override bool IsManagedButton(Button button) => button.ActiveContentType == Common.ActiveContentType.SpeakingState;

        private void UpdateAllSpeakingStateButtons()
        {
            UpdateContentSpeakingStateButtons();
            UpdateMessageBarSpeakingStateButton();
        }

        private void UpdateContentSpeakingStateButtons()
        {
            if (ManagedButtons == null)
            {
                return;
            }
            // Buttons are split by their own page type; null entries are dropped here before Page
            // is read.
            var contentSpeakingStateButtons = ManagedButtons.Where(b => b != null && b.Page.PageType != PageType.MessageBar).ToList();
            if (!contentSpeakingStateButtons.Any())
            {
                return;
            }

            // The cancellation check comes after the filtering, so an empty group returns early
            // even when not cancelled.
            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            var defaultSequencerState = SasHelper.DefaultSequencerState;
            var speaking = defaultSequencerState.IsCurrentlyPlaying;

            foreach (var button in contentSpeakingStateButtons)
            {
                // Buttons with a SpeakMessageWindow command show the action they offer; other
                // buttons show the current state.
                var hasSpeakMessageWindowsCommand = button.CommandSequence.Commands.Any((c => c is SpeakMessageWindow));

                string imgKey;
                string labelKey;

                // While playing, a command button gets stop_speaking.emf with StopSpeaking and a
                // state button gets speak.emf with Speaking. When idle, a command button gets
                // speak.emf with SpeakMessageBarButtonLabel and a state button gets
                // stop_speaking.emf with NotSpeaking.
                if (speaking)
                {
                    imgKey = hasSpeakMessageWindowsCommand ? "stop_speaking.emf" : "speak.emf";
                    labelKey = hasSpeakMessageWindowsCommand ? "StopSpeaking" : "Speaking";
                }
                else
                {
                    imgKey = hasSpeakMessageWindowsCommand ? "speak.emf" : "stop_speaking.emf";
                    labelKey = hasSpeakMessageWindowsCommand ? "SpeakMessageBarButtonLabel" : "NotSpeaking";
                }
                button.CurrentImage = ResourceService.GetImage(imgKey);
                button.CurrentLabel = labelKey.Localize(button.LanguageModel.CultureInfo);
            }
        }

        private void UpdateMessageBarSpeakingStateButton()
        {
            if (ManagedButtons == null)
            {
                return;
            }

            // The null-conditional makes a null entry compare unequal to MessageBar, so null
            // buttons are excluded here too.
            var messageBarSpeakingStateButtons = ManagedButtons.Where(b => b?.Page.PageType == PageType.MessageBar).ToList();
            if (!messageBarSpeakingStateButtons.Any())
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Message-bar buttons use the message window's own speaking flag, not the sequencer
            // state used for content pages.
            var speaking = OwnerPage.PageSet.MessageWindow.IsSpeakingMessageWindowContents;
            foreach (var button in messageBarSpeakingStateButtons)
            {
                // Every message-bar button gets the same image and label regardless of its
                // commands.
                string imgKey = speaking ? "stop_speaking_messagebar.emf" : "Speak_Light.emf";
                string labelKey = speaking ? "StopSpeaking" : "SpeakMessageBarButtonLabel";
                button.CurrentImage = ResourceService.GetImage(imgKey);
                button.CurrentLabel = labelKey.Localize(button.LanguageModel.CultureInfo);
            }
        }
    }
}
