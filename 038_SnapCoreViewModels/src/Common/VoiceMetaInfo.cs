/*
 * Wraps one Voice for the voices list: builds its display text from the localized language name
 * plus the voice's display name, sorts by that text and drives a play/stop preview toggle. A
 * static description pairs the private Info and Language properties with the Voice members of the
 * same name, and each instance builds a binding context from it. When either property is set its
 * setter re-runs Localize, so DisplayText follows the voice. Preview state callbacks from the
 * preview service are moved to the main thread, and the state decides between the listen and stop
 * images; Dispose releases the preview token and the binding context.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Common
{
    public class VoiceMetaInfo : MvxMainThreadDispatchingObject, ILocalizable, IComparable<VoiceMetaInfo>, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VoiceMetaInfo, Voice> BindingDescription;
        private readonly ILanguageDisplayNameProvider _displayNameProvider = Ioc.CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
        private readonly IBritezaImage _listenImage;
        private readonly IBritezaImage _stopImage;
        private SimpleOneWayBindingContext<VoiceMetaInfo, Voice> _bindingContext;

        /// <summary>
        /// Handed to the preview service when a preview starts; it is written only through the Info
        /// setter.
        /// </summary>
        private TtsVoiceInfo _info;

        private string _language;

        /// <summary>
        /// Holds the token of the most recent preview start, and is cleared when that preview
        /// reports done playing or the wrapper is disposed.
        /// </summary>
        protected IVoicePreviewToken? _previewToken;
        private VoicePreviewState _previewState = VoicePreviewState.ReadyToPlay;
        private string displayText = null!;
        private IBritezaImage previewStateImage = null!;

        public VoiceMetaInfo(Voice voice, IVoicePreviewService previewService, IBritezaImage stopImage, IBritezaImage listenImage)
        {
            Voice = voice;
            _stopImage = stopImage;
            _listenImage = listenImage;
            // Created after Voice is assigned, because the context is given this.Voice as its
            // source.
            _bindingContext = new SimpleOneWayBindingContext<VoiceMetaInfo, Voice>(this, this.Voice, BindingDescription, true);

            // The initial state is ReadyToPlay, which pairs with the listen image.
            PreviewStateImage = _listenImage;

            TogglePreview = new MvxCommand(() =>
                {
                    // Only a preview that is playing is stopped. Any other state, Downloading
                    // included, starts a new preview and replaces the token.
                    if (PreviewState == VoicePreviewState.Playing)
                    {
                        _previewToken?.Stop();
                    }
                    else
                    {
                        _previewToken = previewService.StartPlayingPreview(
                            _info,
                            null,
                            null,
                            OnPreviewStateChanged,
                            OnPreviewDonePlaying);
                    }
                });
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        ///     Display text includes language then voice display name.
        ///     examples: "French (France) - Claire, English (United States) - Aria"
        /// </summary>
        public string DisplayText
        {
            get => displayText;
            private set
            {
                if (string.Equals(displayText, value, StringComparison.Ordinal))
                {
                    return;
                }

                displayText = value;
                OnPropertyChanged();
            }
        }

        public Voice Voice { get; }

        /// <summary>
        ///     The preview image
        /// </summary>
        public IBritezaImage PreviewStateImage
        {
            get => previewStateImage;
            private set
            {
                if (Equals(previewStateImage, value))
                {
                    return;
                }

                previewStateImage = value;
                OnPropertyChanged();
            }
        }

        public VoicePreviewState PreviewState
        {
            get => _previewState;
            protected set
            {
                if (_previewState == value)
                {
                    return;
                }

                _previewState = value;
                OnPropertyChanged();
                // Downloading counts as playing, so the stop image shows as soon as a preview is
                // requested.
                PreviewStateImage = value == VoicePreviewState.Playing || value == VoicePreviewState.Downloading ? _stopImage : _listenImage;
            }
        }

        public IMvxCommand TogglePreview { get; }

        /// <summary>
        ///     Sorts voices by display names alphabetically.
        /// </summary>
        /// <param name="other">Compares to this object</param>
        /// <returns>Positive if greater in alphabetical sort order. This object goes after other object.</returns>
        /// <remarks>Used by language voices page.</remarks>
        public int CompareTo(VoiceMetaInfo? other)
        {
            // Culture-sensitive comparison of the display texts; other must not be null, since it
            // is dereferenced without a check.
            return string.Compare(DisplayText, other!.DisplayText, StringComparison.CurrentCulture);
        }

        /// <summary>
        ///     A meta info belongs to a voice. Meta info is added when voice collection is changed.
        /// </summary>
        private TtsVoiceInfo Info
        {
            get => _info;
            set
            {
                if (Equals(_info, value))
                {
                    return;
                }

                _info = value;
                OnPropertyChanged();
                // A new Info changes the voice display name, so the display text is rebuilt.
                Localize();
            }
        }

        private string Language
        {
            get => _language;
            set
            {
                if (string.Equals(_language, value, StringComparison.Ordinal))
                {
                    return;
                }

                _language = value;
                OnPropertyChanged();
                // A new language changes the localized language name, so the display text is
                // rebuilt.
                Localize();
            }
        }

        public void Dispose()
        {
            _previewToken?.Dispose();
            _previewToken = null;
            _bindingContext?.Dispose();
            _bindingContext = null!;
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            // Reads Voice.Language and Voice.Info directly rather than the bound fields. The
            // language tag is conformed first so CultureInfo accepts it; CultureInfo throws
            // CultureNotFoundException for a name it does not recognize.
            var language = new CultureInfo(LanguageUtilities.ConformToDotNet(Voice.Language));
            var localizedLanguage = this._displayNameProvider.GetDisplayNameForTargetLanguage(language.Name, Strings.Culture.Name);
            DisplayText = localizedLanguage + " - " + Voice.Info.DisplayName;
        }

        private void OnPreviewStateChanged(IVoicePreviewToken token, VoicePreviewState newState)
        {
            // PreviewState raises property changes and swaps the bound image, so it is set on the
            // main thread whatever thread the callback arrives on.
            InvokeOnMainThread(() => PreviewState = newState);
        }

        private void OnPreviewDonePlaying(IVoicePreviewToken token, bool cancelled)
        {
            // Disposes whatever token is current, not necessarily the token passed in, and clears
            // it so the next toggle starts a fresh preview.
            _previewToken?.Dispose();
            _previewToken = null;
        }

        static VoiceMetaInfo()
        {
            var paths = new SimpleOneWayBindingDescription<VoiceMetaInfo, Voice>();
            paths.Add(p => p.Info, v => v.Info);
            paths.Add(p => p.Language, v => v.Language);
            BindingDescription = paths;
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
