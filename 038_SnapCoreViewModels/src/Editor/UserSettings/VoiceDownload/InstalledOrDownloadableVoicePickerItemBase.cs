/*
 * Base view model for a voice picker row that can play a preview; installed and downloadable
 * voices both build on it. The constructor fixes the display fields and builds TogglePreview,
 * which either starts a preview through the subclass's StartPlayingPreview or stops the current
 * token. Subclasses pass OnPreviewStateChanged and OnPreviewDonePlaying as callbacks. State
 * changes are then applied on the main thread, and the token is released when playback ends.
 * SearchableTerms is built on first use and dropped by Localize, since it includes the description
 * text.
 */
using Microsoft.Extensions.Logging;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Store;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

using PropertyChanged;

using System;
using System.Collections.Generic;
using System.Globalization;

using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    [AddINotifyPropertyChangedInterface]
    public abstract class InstalledOrDownloadableVoicePickerItemBase : VoicePickerItemInfoBase, IDisposable
    {
        /// <summary>
        /// Optional: when no dispatcher is registered, InvokeOnMainThread runs actions inline on
        /// the calling thread.
        /// </summary>
        private readonly IMainThreadAsyncDispatcher? _dispatcher;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<InstalledOrDownloadableVoicePickerItemBase>>();
        private readonly IBritezaImage _listenImage;
        private readonly ILanguageDisplayNameProvider _displayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
        private readonly IBritezaImage _stopImage;
        /// <summary>
        /// Protected so subclasses can release the preview before other actions, such as
        /// uninstalling.
        /// </summary>
        protected IVoicePreviewToken? _previewToken;
        private IReadOnlyList<string>? _cachedSearchableTerms;

        private VoicePreviewState _previewState = VoicePreviewState.ReadyToPlay;

        protected InstalledOrDownloadableVoicePickerItemBase(string displayName, string engineId, string language, VoiceAge age, VoiceGender gender)
        {
            CoreIoc.Provider.TryResolve(out _dispatcher);

            LanguageKey = language;

            //setup image overlay
            var images = CoreIoc.Provider.Resolve<IResourceService>();
            _stopImage = images.GetImage("pause_thin.emf");
            _listenImage = images.GetImage("listen_teal.emf");

            DisplayName = displayName.CapitalizeFirstLetter();
            LanguageFlag = ResourceHelper.GetImageForLanguageCode(language, DisplayName, engineId);
            EngineId = engineId;
            Age = age;
            Gender = gender;
            PreviewStateImage = _listenImage;

            // Any state other than Playing, including Downloading, starts a new preview and stores
            // its token. Only Playing stops the current one.
            TogglePreview = new MvxCommand(() =>
            {
                if (PreviewState != VoicePreviewState.Playing)
                    _previewToken = StartPlayingPreview();
                else
                    _previewToken?.Stop();
            });
        }

        public string DisplayName { get; }
        public IBritezaImage LanguageFlag { get; }
        public string LanguageKey { get; }
        public string EngineId { get; }
        public VoiceAge Age { get; }
        public VoiceGender Gender { get; }
        public string? DescriptionText { get; private set; }
        /// <summary>
        /// Built on first read and kept until Localize clears it. A read before Localize builds
        /// terms with a null DescriptionText.
        /// </summary>
        public IReadOnlyList<string> SearchableTerms =>
            _cachedSearchableTerms ?? (_cachedSearchableTerms = VoiceSearchMatcher.BuildSearchableTerms(
                DisplayName, LanguageKey, Age, Gender, DescriptionText, _displayNameProvider));
        public IBritezaImage? PreviewStateImage { get; private set; }
        /// <summary>
        /// Notifications fire even when the same state is set again.
        /// </summary>
        [DoNotCheckEquality]
        public VoicePreviewState PreviewState
        {
            get => _previewState;
            protected set
            {
                _previewState = value;
                // Playing and Downloading show the stop image; every other state shows the listen
                // image.
                PreviewStateImage = value is VoicePreviewState.Playing or VoicePreviewState.Downloading
                    ? _stopImage
                    : _listenImage;
            }
        }
        public IMvxCommand TogglePreview { get; }
        protected abstract IVoicePreviewToken StartPlayingPreview();

        /// <summary>
        /// Subclasses that override this should call the base method so the preview token is
        /// released.
        /// </summary>
        public virtual void Dispose()
        {
            _previewToken?.Dispose();
            _previewToken = null;
            GC.SuppressFinalize(this);
        }

        public override void Localize()
        {
            DescriptionText = TtsVoiceInfoExtensions.GetDescriptionText(Age, Gender, EngineId, LanguageKey);
            _cachedSearchableTerms = null;
        }

        /// <summary>
        /// Two voice rows are ordered by VoicePickerItemComparer. A voice row always sorts before a
        /// link row, and any other item type falls back to the base ordering.
        /// </summary>
        public override int CompareTo(VoicePickerItemInfoBase? other, CultureInfo? primaryCulture)
        {
            if (other is InstalledOrDownloadableVoicePickerItemBase voicePickerItem)
                return VoicePickerItemComparer.Compare(this, voicePickerItem, primaryCulture);

            if (other is LinkVoicePickerItemInfo)
                return -1;

            return base.CompareTo(other, primaryCulture);
        }

        protected void OnPreviewStateChanged(IVoicePreviewToken token, VoicePreviewState newState)
        {
            // Preview callbacks can arrive off the UI thread, so the state and image update is
            // dispatched.
            InvokeOnMainThread(() =>
            {
                PreviewState = newState;
            });
        }

        /// <summary>
        /// Runs on the callback's own thread rather than being dispatched. Clearing the field keeps
        /// a later Dispose or Uninstall from disposing the same token again.
        /// </summary>
        protected void OnPreviewDonePlaying(IVoicePreviewToken token, bool wasCancelled)
        {
            _previewToken?.Dispose();
            _previewToken = null;
        }

        /// <summary>
        /// With a dispatcher the action is queued and runs later, not before this method returns.
        /// Failures are only logged.
        /// </summary>
        protected void InvokeOnMainThread(Action action)
        {
            if (_dispatcher is not null)
                _dispatcher.ExecuteOnMainThreadAsync(action).FireAndForget(_logger);
            else
                action();
        }
    }
}
