/*
 * Represents one voice in the new-user wizard list, wrapping either an installed voice or a
 * downloadable one and exposing display, search, preview and licensing state for data binding.
 * Each public constructor fills one of the two voice-info properties and leaves the other null,
 * and most read-only properties take the installed value first and fall back to the downloadable
 * one. Preview playback runs through the preview service. TogglePreview starts a preview and keeps
 * its token, state callbacks are moved to the main thread to update PreviewState and its image,
 * and the done callback disposes the token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MvvmCross.Base;
using MvvmCross.Commands;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Store;
using Snap.Core.Services.Impl;
using Snap.Core.Tts;
using Snap.Core.ViewModels.Common;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    /// The PropertyChanged weaver adds change notifications to settable properties such as
    /// PreviewStateImage, which has no hand-written notification.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public sealed class NewUserWizardVoiceItem : MvxMainThreadDispatchingObject, INotifyPropertyChanged, IDisposable, IEquatable<NewUserWizardVoiceItem>
    {
        readonly IResourceService _resourceService;
        readonly IVoicePreviewService _previewService;
        readonly ILanguageDisplayNameProvider _displayNameProvider;
        readonly CommandDictionary _commands = new CommandDictionary();

        /// <summary>
        /// Token of the preview started last; null when no preview has been started or after it
        /// finished or the item was disposed.
        /// </summary>
        IVoicePreviewToken _previewToken;
        VoicePreviewState _previewState = VoicePreviewState.ReadyToPlay;
        /// <summary>
        /// Filled on the first read of SearchableTerms and never cleared, so the terms reflect the
        /// values at that moment.
        /// </summary>
        IReadOnlyList<string> _cachedSearchableTerms;

        /// <summary>
        /// Shared setup for both public constructors: resolves services from the container, stores
        /// product and licence, and shows the speaker image as the idle preview state.
        /// </summary>
        NewUserWizardVoiceItem(ProductManagement.Snap.SnapProduct voiceEngineProduct, bool isLicensed,
                               Action<NewUserWizardVoiceItem> onBuySelected, Action<NewUserWizardVoiceItem> onSelected)
        {
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _previewService = CoreIoc.Provider.Resolve<IVoicePreviewService>();
            _displayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();

            VoiceEngineProduct = voiceEngineProduct;
            IsLicensed = isLicensed;
            PreviewStateImage = _resourceService.GetImage("speaker_dark.emf");

            BuyButtonCommand = new MvxCommand(() => onBuySelected(this));
            // IsLicensed is read when the command runs, so changing it later sends selection to
            // the buy callback instead of the select callback.
            SelectCommand = new MvxCommand(() =>
            {
                if (IsLicensed)
                {
                    onSelected(this);
                }
                else
                {
                    onBuySelected(this);
                }
            });
        }

        public NewUserWizardVoiceItem(TtsVoiceInfo voiceInfo, ProductManagement.Snap.SnapProduct voiceEngineProduct, bool isLicensed,
                                      bool isNativeEngine, Action<NewUserWizardVoiceItem> onBuySelected,
                                      Action<NewUserWizardVoiceItem> onSelected)
            : this(voiceEngineProduct, isLicensed, onBuySelected, onSelected)
        {
            InstalledVoiceInfo = voiceInfo;
            IsNativeEngine = isNativeEngine;
            LanguageFlag =
                ResourceHelper.GetImageForLanguageCode(
                    voiceInfo.Language, voiceInfo.DisplayName, voiceInfo.EngineUid);
        }

        public NewUserWizardVoiceItem(DownloadableTtsVoiceInfo voiceInfo, ProductManagement.Snap.SnapProduct voiceEngineProduct,
                                      bool isLicensed, bool isNativeEngine, Action<NewUserWizardVoiceItem> onBuySelected,
                                      Action<NewUserWizardVoiceItem> onSelected)
            : this(voiceEngineProduct, isLicensed, onBuySelected, onSelected)
        {
            DownloadableVoiceInfo = voiceInfo;
            IsNativeEngine = isNativeEngine;
            LanguageFlag =
                ResourceHelper.GetImageForLanguageCode(
                    voiceInfo.LanguageCode, voiceInfo.DisplayName, voiceInfo.EngineId);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The installed voice wins when present; the name is then capitalised.
        /// </summary>
        public string DisplayName => (InstalledVoiceInfo?.DisplayName ?? DownloadableVoiceInfo.DisplayName)
                                         .CapitalizeFirstLetter();

        public string EngineId => InstalledVoiceInfo == null
                                      ? DownloadableVoiceInfo.EngineId
                                      : InstalledVoiceInfo.EngineUid;

        public bool IsNativeEngine { get; }

        /// <summary>
        /// Unlike DisplayName and EngineId, this uses a null-conditional on the downloadable info,
        /// so it yields null instead of throwing when neither info is set.
        /// </summary>
        public string Language =>
            InstalledVoiceInfo == null ? DownloadableVoiceInfo?.LanguageCode : InstalledVoiceInfo.Language;

        public IBritezaImage LanguageFlag { get; }

        public VoiceGender Gender => InstalledVoiceInfo?.Gender ?? DownloadableVoiceInfo.Gender;

        public VoiceAge Age => InstalledVoiceInfo?.Age ?? DownloadableVoiceInfo.Age;

        /// <summary>
        /// The description text built from age, gender, engine and language is added to the terms
        /// together with the name, language, age and gender.
        /// </summary>
        public IReadOnlyList<string> SearchableTerms => _cachedSearchableTerms ??= VoiceSearchMatcher.BuildSearchableTerms(
            DisplayName, Language, Age, Gender, TtsVoiceInfoExtensions.GetDescriptionText(
                Age, Gender, EngineId, Language), _displayNameProvider);

        public IBritezaImage PreviewStateImage { get; private set; }

        public VoicePreviewState PreviewState
        {
            get => _previewState;
            private set
            {
                // Skipping equal values avoids repeated notifications and a reload of the same
                // image.
                if (_previewState == value)
                {
                    return;
                }
                _previewState = value;
                // TogglePreview is announced as well, so bindings on the command re-read it when
                // playback state changes.
                OnPropertyChanged(nameof(TogglePreview));
                OnPropertyChanged(nameof(PreviewState));
                // Example: Playing shows the pause image; ReadyToPlay or any other state shows the
                // speaker image.
                PreviewStateImage = _resourceService.GetImage(value == VoicePreviewState.Playing
                                                                  ? "pause_dark.emf"
                                                                  : "speaker_dark.emf");
            }
        }

        public IMvxCommand TogglePreview => _commands.Get(() =>
        {
            // Stopping only signals the token; its disposal and clearing happen in
            // OnPreviewDonePlaying.
            if (PreviewState == VoicePreviewState.Playing)
            {
                _previewToken?.Stop();
            }
            else
            {
                // The downloadable and installed voices use different service overloads; both
                // report back through the same two callbacks.
                _previewToken = InstalledVoiceInfo is null
                                    ? _previewService.StartPlayingPreview(DownloadableVoiceInfo,
                                                                          OnPreviewStateChanged,
                                                                          OnPreviewDonePlaying)
                                    : _previewService.StartPlayingPreview(InstalledVoiceInfo,
                                                                          null,
                                                                          null,
                                                                          OnPreviewStateChanged,
                                                                          OnPreviewDonePlaying);
            }
        });

        /// <summary>
        /// True whenever the item was built from a downloadable voice.
        /// </summary>
        public bool DownloadRequired => DownloadableVoiceInfo != null;
        public TtsVoiceInfo InstalledVoiceInfo { get; }
        public DownloadableTtsVoiceInfo DownloadableVoiceInfo { get; }

        /// <summary>
        /// Starts as true but is always overwritten by the shared constructor.
        /// </summary>
        bool _isLicensed = true;

        public bool IsLicensed
        {
            get => _isLicensed;
            set
            {
                if (_isLicensed == value)
                {
                    return;
                }
                _isLicensed = value;
                OnPropertyChanged();
            }
        }

        public ProductManagement.Snap.SnapProduct VoiceEngineProduct { get; }

        public IMvxCommand BuyButtonCommand { get; }

        public IMvxCommand SelectCommand { get; }

        /// <summary>
        /// Releases any active preview; a second call finds the token null and does nothing more.
        /// </summary>
        public void Dispose()
        {
            _previewToken?.Dispose();
            _previewToken = null;
        }

        public bool Equals(NewUserWizardVoiceItem other)
        {
            if (other == null)
            {
                return false;
            }
            // Identity comes from the installed info when this item has one, otherwise from the
            // downloadable info; an item with neither equals nothing.
            return InstalledVoiceInfo != null ? InstalledVoiceInfo.Equals(other.InstalledVoiceInfo)
                       : DownloadableVoiceInfo != null && DownloadableVoiceInfo.Equals(other.DownloadableVoiceInfo);
        }

        /// <summary>
        /// Delegates to whichever voice info this item wraps.
        /// </summary>
        public bool IsMultilingualForLanguage(string isoLanguageCode) => InstalledVoiceInfo == null
                                                                             ? DownloadableVoiceInfo.IsMultilingualForLanguage(isoLanguageCode)
                                                                             : InstalledVoiceInfo.IsMultilingualForLanguage(isoLanguageCode);

        void OnPreviewStateChanged(IVoicePreviewToken token, VoicePreviewState newState)
        {
            // Service callbacks may arrive off the UI thread, so the state change and its
            // notifications are dispatched to the main thread.
            InvokeOnMainThread(() => PreviewState = newState);
        }

        void OnPreviewDonePlaying(IVoicePreviewToken token, bool wasCancelled)
        {
            // Disposes the current token regardless of the token passed or whether playback was
            // cancelled, so the next toggle starts a new preview.
            _previewToken?.Dispose();
            _previewToken = null;
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The caller's property name is filled in by CallerMemberName, for example
            // "IsLicensed" from its setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
