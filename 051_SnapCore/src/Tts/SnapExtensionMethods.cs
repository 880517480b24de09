/*
 * Converts between the Briteza.Tts types and the Briteza.Sas interfaces, and checks whether a
 * voice counts as multilingual for a language. Each unwrapping helper works only on objects made
 * by this namespace's wrappers. GetReadTextEvent throws for other objects, ToTtsVoiceInfo returns
 * null, and DeepCopyWithVoice throws for anything but SpeechToken. The multilingual check funnels
 * both voice-info overloads into one private table lookup.
 */
using System;
using System.Linq;
using Snap.Core.Common;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public static class TtsVoiceInfoExtensionMethods
    {
        /// <summary>
        /// Asserts that all public properties are equal.
        /// </summary>
        public static bool IsBinaryEqual(this TtsVoiceInfo instance, TtsVoiceInfo other)
        {
            // The lambda checks equivalence, then Quality, then Tag in that order, and returns
            // false at the first mismatch. Tag values are compared with their own Equals through
            // the same helper.
            return SnapUtils.SafeEqualityCheck(instance, other, (a, b) =>
            {
                if (!a.IsEquivalent(b))
                {
                    return false;
                }

                if (a.Quality != b.Quality)
                {
                    return false;
                }

                if (!SnapUtils.SafeEqualityCheck(a.Tag, b.Tag, (at, bt) => at.Equals(bt)))
                {
                    return false;
                }

                return true;
            });
        }
    }

    public static class SasSpeechEventExtensions
    {
        /// <summary>
        /// Extracts the internal <see cref="ReadTextEvent"/> from the <see cref="ISasSpeechEvent"/>.
        /// Throws if the internal event is unavailable. This should not fail.
        /// </summary>
        public static ReadTextEvent GetReadTextEvent(this ISasSpeechEvent sasSpeechEvent)
        {
            // Only events created as SnapSasReadTextEventWrapper, as the voice wrapper's speech
            // callback does, can be unwrapped. Any other ISasSpeechEvent implementation reaches
            // the throw.
            if (sasSpeechEvent is SnapSasReadTextEventWrapper wrapper)
            {
                return wrapper.WrappedEvent;
            }
            else
            {
                throw new Exception("Unexpected usage of SasSpeechEventExtensions");
            }
        }

        /// <summary>
        /// GetTrigger, GetTextOffset and GetTextLength all go through GetReadTextEvent, so they
        /// throw for the same inputs it does.
        /// </summary>
        public static ReadTextTrigger GetTrigger(this ISasSpeechEvent sasSpeechEvent)
        {
            return sasSpeechEvent.GetReadTextEvent().Trigger;
        }

        public static int GetTextOffset(this ISasSpeechEvent sasSpeechEvent)
        {
            return sasSpeechEvent.GetReadTextEvent().TextOffset;
        }

        public static int GetTextLength(this ISasSpeechEvent sasSpeechEvent)
        {
            return sasSpeechEvent.GetReadTextEvent().TextLength;
        }
    }

    public static class SasTtsExtensions
    {
        /// <summary>
        /// A new wrapper is created on every call, so converting the same info twice gives two
        /// distinct objects. Compare them with IsEquivalent, not by reference.
        /// </summary>
        public static ISasVoiceInfo ToSasVoiceInfo(this TtsVoiceInfo info)
        {
            return new SasVoiceInfoWrapper(info);
        }

        /// <summary>
        /// Only works if the info instance is a <see cref="SasVoiceInfoWrapper"/> instance.
        /// This should always be the case.
        /// </summary>
        public static TtsVoiceInfo ToTtsVoiceInfo(this ISasVoiceInfo info)
        {
            // The 'as' cast makes this return null, without throwing, for a null info or for any
            // other ISasVoiceInfo implementation.
            return (info as SasVoiceInfoWrapper)?.WrappedInfo;
        }

        public static ISasSpeakable ToSasSpeakable(this ISpeakable speakable)
        {
            return new SasTextToSpeechSpeakableWrapper(speakable);
        }

        /// <summary>
        /// The copy reuses the original token's Speakable, SpeechCallback, Tag and other settings,
        /// and replaces only Voice with a fresh wrapper around the given voice.
        /// </summary>
        public static ISasToken DeepCopyWithVoice(this ISasToken other, TtsVoiceInfo voice)
        {
            if (other is SpeechToken token)
            {
                return new SpeechToken()
                {
                    Speakable = token.Speakable,
                    Voice = voice.ToSasVoiceInfo(),
                    Rate = token.Rate,
                    Pitch = token.Pitch,
                    Volume = token.Volume,
                    SpeechCallback = token.SpeechCallback,
                    Tag = token.Tag,
                    PlaybackDeviceId = token.PlaybackDeviceId
                };
            }
            else
            {
                throw new NotImplementedException($"DeepCopyWithVoice for ISasToken of type {other.GetType().FullName} has not been implemented yet");
            }
        }

        /// <summary>
        /// Both public overloads pass a language string and a display name to the private check.
        /// This one uses Language, while the downloadable overload uses LanguageCode.
        /// </summary>
        public static bool IsMultilingualForLanguage(this TtsVoiceInfo info, string isoLanguageCode)
        {
            return IsMultilingualForLanguage(info.Language, info.DisplayName, isoLanguageCode);
        }

        public static bool IsMultilingualForLanguage(this Snap.Core.Services.Impl.DownloadableTtsVoiceInfo info, string isoLanguageCode)
        {
            return IsMultilingualForLanguage(info.LanguageCode, info.DisplayName, isoLanguageCode);
        }

        private static bool IsMultilingualForLanguage(string voiceLanguage, string voiceDisplayName, string isoLanguageCode)
        {
            // A null or blank voice language, display name or requested code returns false before
            // any lookup.
            if (string.IsNullOrWhiteSpace(voiceLanguage) || string.IsNullOrWhiteSpace(voiceDisplayName) || string.IsNullOrWhiteSpace(isoLanguageCode))
            {
                return false;
            }

            // Only the voice language is normalised with ConformToIso. The requested code is
            // compared ordinally as given, so callers must pass it in the conformed form, for
            // example "en_US".
            var voiceIsoLanguageCode = LanguageUtilities.ConformToIso(voiceLanguage);
            if (!voiceIsoLanguageCode.Equals(isoLanguageCode, StringComparison.Ordinal))
            {
                return false;
            }

            // A fixed table lists two accepted display names for each of four codes, matched
            // case-sensitively. For example, "Valeria" matches under "es_US", but under "en_US"
            // only "Valeria-English" matches. Every other combination falls through to false.
            if (isoLanguageCode.Equals("en_US", StringComparison.Ordinal))
            {
                if (voiceDisplayName.Equals("Emilio-English", StringComparison.Ordinal))
                {
                    return true;
                }
                else if (voiceDisplayName.Equals("Valeria-English", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            else if (isoLanguageCode.Equals("es_US", StringComparison.Ordinal))
            {
                if (voiceDisplayName.Equals("Emilio", StringComparison.Ordinal))
                {
                    return true;
                }
                else if (voiceDisplayName.Equals("Valeria", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            else if (isoLanguageCode.Equals("en_CA", StringComparison.Ordinal))
            {
                if (voiceDisplayName.Equals("Julian", StringComparison.Ordinal))
                {
                    return true;
                }
                else if (voiceDisplayName.Equals("Victoria", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            else if (isoLanguageCode.Equals("fr_CA", StringComparison.Ordinal))
            {
                if (voiceDisplayName.Equals("Julien", StringComparison.Ordinal))
                {
                    return true;
                }
                else if (voiceDisplayName.Equals("Victoire", StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static class SasSpeakableExtensions
    {
        /// <summary>
        /// Returns Text for ISpeakable implementations such as SasTextToSpeechSpeakableWrapper,
        /// which may itself be null. For any other ISasSpeakable it returns an empty string.
        /// </summary>
        public static string GetText(this ISasSpeakable sasSpeakable)
        {
            if (sasSpeakable is ISpeakable speakable)
            {
                return speakable.Text;
            }
            else
            {
                return "";
            }
        }
    }
}
