using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;

using Briteza.Device;
using Briteza.LanguageModel.Core;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// A category with a link to the device native voices
    /// </summary>
    public class NativeVoicesLinkCategory : VoiceCategory
    {
        /// <summary>
        /// Construct a Native voices link category
        /// </summary>
        /// <param name="onNativeVoicesSelected"> Action to take when the user selects to see the native voices. </param>
        public NativeVoicesLinkCategory(Action onNativeVoicesSelected)
        : base("PlatformVoicesHeader", null, null, null)
        {
            // This category holds only the link and never any voices. The heading key is fixed,
            // and the culture and preview settings are left null.
            Add(
                new LinkVoicePickerItemInfo(
                    new NativeVoicesTextLocalizer(),
                    onNativeVoicesSelected));
        }
    }

    /// <summary>
    /// A category of voices for the device native voices
    /// </summary>
    public class NativeVoicesCategory : VoiceCategory
    {
        /// <summary>
        /// Construct a Native voices category
        /// </summary>
        /// <param name="allInstalledVoices"> The initial installed voices. </param>
        /// <param name="primaryCulture"> The initial primary culture. </param>
        /// <param name="voicePreviewRate"> The rate for voice previews, or <see langword="null" />. </param>
        /// <param name="voicePreviewVolume"> The volume for voice previews, or <see langword="null" />. </param>
        public NativeVoicesCategory(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, CultureInfo primaryCulture, float? voicePreviewRate, float? voicePreviewVolume)
        : base(new NativeVoicesTextLocalizer(), primaryCulture, voicePreviewRate, voicePreviewVolume)
        {
            // The engine is looked up for each voice, because the engine type decides whether a
            // voice counts as native.
            var ttsMngr = CoreIoc.Provider.Resolve<ITtsMngr>();
            var nativeVoices = new List<InstalledVoicePickerItemInfo>();
            foreach (var voice in allInstalledVoices)
            {
                var engine = ttsMngr.GetEngine(voice.EngineUid);
                // A voice is included only if its engine is native and the voice is not personal.
                // PersonalVoicesCategory uses the opposite personal test, so each native voice
                // appears in exactly one of the two.
                if (engine is INativeEngine && !voice.Traits.HasFlag(VoiceTraits.IsPersonal))
                {
                    nativeVoices.Add(new InstalledVoicePickerItemInfo(voice, _voicePreviewRate, _voicePreviewVolume));
                }
            }

            // Sorted before AddRange so the items go in already ordered.
            nativeVoices.Sort(new VoicePickerItemComparer(_primaryCulture));
            AddRange(nativeVoices);
        }
    }

    /// <summary>
    /// Provides localized heading for the native voices category.
    /// </summary>
    public class NativeVoicesTextLocalizer : ILocalizedTextProvider
    {
        /// <summary>
        /// Device info is read once, when the localizer is created, and reused for every heading.
        /// </summary>
        private readonly DeviceInfo _deviceInfo = CoreIoc.Provider.Resolve<IDevice>().GetInfo();

        /// <inheritdoc />
        public string GetLocalizedText(CultureInfo culture = null)
        {
            // A null culture falls back to Strings.Culture.
            if (culture == null)
            {
                culture = Strings.Culture;
            }

            // The heading is the operating system name, a space, then the localized "Voices". For
            // example, "Android" and "Voices" give "Android Voices".
            return $"{_deviceInfo.OperatingSystem}" + " " + Localizer.Instance.Localize("Voices", culture);
        }
    }

    /// <summary>
    /// A category of voices for the personal voices
    /// </summary>
    public class PersonalVoicesCategory : VoiceCategory
    {
        /// <summary>
        /// Construct a Personal voices category
        /// </summary>
        /// <param name="allInstalledVoices"> The initial installed voices. </param>
        /// <param name="primaryCulture"> The initial primary culture. </param>
        /// <param name="voicePreviewRate"> The rate for voice previews, or <see langword="null" />. </param>
        /// <param name="voicePreviewVolume"> The volume for voice previews, or <see langword="null" />. </param>
        public PersonalVoicesCategory(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, CultureInfo primaryCulture, float? voicePreviewRate, float? voicePreviewVolume)
        : base(new PersonalVoicesTextLocalizer(), primaryCulture, voicePreviewRate, voicePreviewVolume)
        {
            var ttsMngr = CoreIoc.Provider.Resolve<ITtsMngr>();
            var personalVoices = new List<InstalledVoicePickerItemInfo>();
            foreach (var voice in allInstalledVoices)
            {
                var engine = ttsMngr.GetEngine(voice.EngineUid);
                // This matches NativeVoicesCategory except for the personal flag, which must be
                // set here.
                if (engine is INativeEngine && voice.Traits.HasFlag(VoiceTraits.IsPersonal))
                {
                    personalVoices.Add(new InstalledVoicePickerItemInfo(voice, _voicePreviewRate, _voicePreviewVolume));
                }
            }

            personalVoices.Sort(new VoicePickerItemComparer(_primaryCulture));
            AddRange(personalVoices);
        }
    }

    /// <summary>
    /// Provides localized heading for the personal voices category.
    /// </summary>
    public class PersonalVoicesTextLocalizer : ILocalizedTextProvider
    {
        /// <inheritdoc />
        public string GetLocalizedText(CultureInfo culture = null)
        {
            if (culture == null)
            {
                culture = Strings.Culture;
            }

            // A missing localization yields an empty heading rather than null.
            return Localizer.Instance.Localize("PersonalVoices", culture) ?? "";
        }
    }

    /// <summary>
    /// A category of voices for online voices
    /// </summary>
    public class OnlineVoicesCategory : VoiceCategory
    {
        /// <summary>
        /// Construct an OnlineVoices voices category
        /// </summary>
        /// <param name="allInstalledVoices"> The initial installed voices. </param>
        /// <param name="primaryCulture"> The initial primary culture. </param>
        /// <param name="voicePreviewRate"> The rate for voice previews, or <see langword="null" />. </param>
        /// <param name="voicePreviewVolume"> The volume for voice previews, or <see langword="null" />. </param>
        public OnlineVoicesCategory(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, CultureInfo primaryCulture, float? voicePreviewRate, float? voicePreviewVolume)
        : base(new OnlineVoicesTextLocalizer(), primaryCulture, voicePreviewRate, voicePreviewVolume)
        {
            // Any engine's voice qualifies if it has the IsOnline trait. Unlike the native and
            // personal categories, the engine type is not checked. A voice must also pass the
            // language test.
            var cloudVoices = allInstalledVoices
                .Where(v => v.Traits.HasFlag(VoiceTraits.IsOnline))
                .Where(v => IsLanguageSupportedForOnlineVoice(v))
                .Select(voice => new InstalledVoicePickerItemInfo(voice, _voicePreviewRate, _voicePreviewVolume))
                .ToList();

            cloudVoices.Sort(new VoicePickerItemComparer(_primaryCulture));
            AddRange(cloudVoices);
        }

        /// <summary>
        /// Determines whether the language of an online voice is supported; voices of engines other than ElevenLabs always are.
        /// </summary>
        internal static bool IsLanguageSupportedForOnlineVoice(TtsVoiceInfo voice)
        {
            // Only voices of the engine with this UID are filtered by language. Voices of every
            // other engine pass.
            if (!string.Equals(voice.EngineUid, "3639BEDB-E939-44CB-9A5B-558CCA3A1439", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // A voice with no language can't be matched, so it is excluded.
            if (voice.Language == null)
            {
                return false;
            }

            // If no neutral language can be derived, the voice is excluded.
            var languageCode = LanguageUtilities.GetNeutralLanguage(voice.Language);
            if (languageCode == null)
            {
                return false;
            }

            // The list is checked with the neutral code from GetNeutralLanguage, not the voice's
            // full language tag.
            return ElevenLabsSupportedLanguages.SupportedLanguageCodes.Contains(languageCode);
        }
    }

    /// <summary>
    /// Provides localized heading for the online voices category.
    /// </summary>
    public class OnlineVoicesTextLocalizer : ILocalizedTextProvider
    {
        /// <inheritdoc />
        public string GetLocalizedText(CultureInfo culture = null)
        {
            if (culture == null)
            {
                culture = Strings.Culture;
            }

            return Localizer.Instance.Localize("OnlineVoices", culture) ?? "";
        }
    }
}
