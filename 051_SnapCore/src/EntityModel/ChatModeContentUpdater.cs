/*
 * Shows chat-mode state on managed buttons by choosing an image and a localized label from the
 * message window's IsInChatMode flag. StartUpdating takes a weak subscription to that property's
 * change notifications, and each change redraws every managed button. StopUpdating drops the
 * subscription and redraws once more.
 */
using System;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;

namespace Snap.Core.EntityModel
{
    public class ChatModeContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// Non-null while subscribed; StartUpdating checks it, so repeated calls keep a single
        /// subscription.
        /// </summary>
        private IDisposable _chatModeChangedSubscription;
        private IResourceService _resourceService;

        public ChatModeContentUpdater(Page ownerPage) : base(ownerPage) { }

        private IResourceService ResourceService => _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>());

        public override bool ActiveInNonUseMode => true;

        public void Localize()
        {
            UpdateChatModeButtons();
        }

        public override void StartUpdating()
        {
            if (_chatModeChangedSubscription == null)
                _chatModeChangedSubscription = OwnerPage.PageSet.MessageWindow.SafeWeakSubscribe<bool>("IsInChatMode", OnChatModeChanged);

            UpdateChatModeButtons();
        }

        public override void StopUpdating()
        {
            _chatModeChangedSubscription?.Dispose();
            _chatModeChangedSubscription = null;

            UpdateChatModeButtons();
        }

        protected override bool IsManagedButton(Button button) => button.ActiveContentType == ActiveContentType.ChatMode;

        private void OnChatModeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs) => UpdateChatModeButtons();

        private void UpdateChatModeButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0) return;

            if (ContentUpdateCancellationToken.IsCancellationRequested) return;

            // A missing message window counts as chat mode off.
            var chatModeOn = OwnerPage.PageSet.MessageWindow?.IsInChatMode ?? false;

            foreach(var button in ManagedButtons)
            {
                // A button whose command sequence contains ToggleChatMode acts as the switch and
                // shows the action it would perform. Other buttons show the current state.
                var onKeyboard = button.CommandSequence.Commands.Any(c => c is ToggleChatMode);

                string imageFileName;
                string localizeKey;
                if (chatModeOn)
                {
                    // Message bar buttons show only chat_off or chat_on, following the mode. On
                    // other pages the switch and the indicators get opposite images: with chat on,
                    // the switch shows chat_pcs_off with ChatTurnOff, while an indicator shows
                    // chat_pcs_on with ChatModeOn.
                    imageFileName = button.Page.PageType == PageType.MessageBar ? "chat_off.emf" : (onKeyboard ? "chat_pcs_off.emf" : "chat_pcs_on.emf");
                    localizeKey = onKeyboard ? "ChatTurnOff" : "ChatModeOn";
                }
                else
                {
                    imageFileName = button.Page.PageType == PageType.MessageBar ? "chat_on.emf" : (onKeyboard ? "chat_pcs_on.emf" : "chat_pcs_off.emf");
                    localizeKey = onKeyboard ? "ChatTurnOn" : "ChatModeOff";
                }

                button.CurrentImage = ResourceService.GetImage(imageFileName);
                button.CurrentLabel = localizeKey.Localize(button.LanguageModel.CultureInfo);
            }
        }
    }
}
