/*
 * Converts between the BriteNia native types and the DranoRix public types. Enum mappers translate
 * native codes member by member, sending unmatched values to a fallback such as Unknown, Other or
 * Success. The two flag converters copy six event bits in each direction. FactoryVoiceInfo and
 * FactoryEventArgs wrap native records and pass null through. The event-args wrapper classes below
 * hold the native object and read from it, and the audio-buffer wrapper converts its nested events
 * once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriteNia.MobilityNetComponent;

namespace DranoRix.Windows.Impl
{
    internal static partial class TtsTypes
    {
        /// <summary>
        /// Maps each of the seven native ages by name; any other native value leaves the switch and
        /// returns Unknown.
        /// </summary>
        internal static VoiceAge ToAge(BriteNia.MobilityNetComponent.VoiceAge age)
        {
            switch (age)
            {
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_BABY: return VoiceAge.Baby;
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_TODDLER: return VoiceAge.Toddler;
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_CHILD: return VoiceAge.Child;
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_CHILD8: return VoiceAge.Child8;
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_ADOLESCENT: return VoiceAge.Adolescent;
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_ADULT: return VoiceAge.Adult;
                case BriteNia.MobilityNetComponent.VoiceAge.VOICE_ELDERLY: return VoiceAge.Elderly;
            }
            
            return VoiceAge.Unknown;
        }

        /// <summary>
        /// Only the neutral, female and male native values have a match; everything else becomes
        /// Unknown, so RobotMaleToFemale is never produced here.
        /// </summary>
        internal static VoiceGender ToGender(BriteNia.MobilityNetComponent.VoiceGender gender)
        {
            switch (gender)
            {
                case BriteNia.MobilityNetComponent.VoiceGender.VOICE_GENDER_NEUTRAL:
                    return VoiceGender.Neutral;
                
                case BriteNia.MobilityNetComponent.VoiceGender.VOICE_GENDER_FEMALE:
                    return VoiceGender.Female;
                
                case BriteNia.MobilityNetComponent.VoiceGender.VOICE_GENDER_MALE:
                    return VoiceGender.Male;
                
                default:
                    return VoiceGender.Unknown;
            }
        }

        /// <summary>
        /// Four native synthesizer kinds map by name; the default branch returns Unknown.
        /// </summary>
        internal static VoiceSynth ToSynth(BriteNia.MobilityNetComponent.VoiceSynth synth)
        {
            switch (synth)
            {
                case BriteNia.MobilityNetComponent.VoiceSynth.VOICE_SYNTH_BABIL:
                    return VoiceSynth.Babil;
                
                case BriteNia.MobilityNetComponent.VoiceSynth.VOICE_SYNTH_SELECTOR:
                    return VoiceSynth.Selector;
                
                case BriteNia.MobilityNetComponent.VoiceSynth.VOICE_SYNTH_COLIBRI:
                    return VoiceSynth.Colibri;
                
                case BriteNia.MobilityNetComponent.VoiceSynth.VOICE_SYNTH_ANNTTS:
                    return VoiceSynth.Anntts;
                
                default:
                    return VoiceSynth.Unknown;
            }
        }

        /// <summary>
        /// Eight native kinds map to the public kinds of the same name; any other kind yields
        /// Other. The unqualified TTSEventKind resolves through the BriteNia using directive.
        /// </summary>
        internal static TtsEventKind ToKind(BriteNia.MobilityNetComponent.TTSEventKind source)
        {
            switch (source)
            {
                case TTSEventKind.Viseme:
                    return TtsEventKind.Viseme;
                
                case TTSEventKind.Word:
                    return TtsEventKind.Word;
                
                case TTSEventKind.BookMark:
                    return TtsEventKind.BookMark;
                
                case TTSEventKind.TextStart:
                    return TtsEventKind.TextStart;
                
                case TTSEventKind.TextEnd:
                    return TtsEventKind.TextEnd;
                
                case TTSEventKind.Sentence:
                    return TtsEventKind.Sentence;
                
                case TTSEventKind.Voice:
                    return TtsEventKind.Voice;
                
                case TTSEventKind.AudioBuffer:
                    return TtsEventKind.AudioBuffer;
                
                default:
                    return TtsEventKind.Other;
            }
        }

        /// <summary>
        /// Builds the public flag set bit by bit: each of the six native flags present in source
        /// ORs in its public counterpart, and native bits outside these six are dropped. Example:
        /// native Viseme plus Bookmark gives public 1 | 4 = 5, and a source with none of them gives
        /// 0.
        /// </summary>
        internal static TtsEventFlags ToEventFlags(BriteNia.MobilityNetComponent.TTSEventFlags source)
        {
            // Zero is not a named member of TtsEventFlags, but it is a valid empty flag value.
            TtsEventFlags outValue = 0;
                        
            if (source.HasFlag(TTSEventFlags.Viseme))
            {
                outValue |= TtsEventFlags.Viseme;
            }
            
            if (source.HasFlag(TTSEventFlags.Word))
            {
                outValue |= TtsEventFlags.Word;
            }

            if (source.HasFlag(TTSEventFlags.Bookmark))
            {
                outValue |= TtsEventFlags.Bookmark;
            }

            if (source.HasFlag(TTSEventFlags.TextStart))
            {
                outValue |= TtsEventFlags.TextStart;
            }

            if (source.HasFlag(TTSEventFlags.TextEnd))
            {
                outValue |= TtsEventFlags.TextEnd;
            }
            
            if (source.HasFlag(TTSEventFlags.Voice))
            {
                outValue |= TtsEventFlags.Voice;
            }

            return outValue;
        }

        /// <summary>
        /// Eight native error codes map by name; every other native value falls through to Success.
        /// Example: E_NOMOREDATA becomes NoMoreData (7), while an unlisted native code is reported
        /// as Success (8).
        /// </summary>
        internal static DranoRix.Windows.SpeakError ToSpeakError(
            BriteNia.MobilityNetComponent.SpeakError source)
        {
            switch (source)
            {
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_PROCESS:
                    return DranoRix.Windows.SpeakError.Process;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_INVALIDTEXT:
                    return DranoRix.Windows.SpeakError.InvalidText;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_AUDIOERROR:
                    return DranoRix.Windows.SpeakError.AudioError;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_ACCESS_DENIED:
                    return DranoRix.Windows.SpeakError.AccessDenied;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_AUDIODEVICE:
                    return DranoRix.Windows.SpeakError.AudioDevice;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_NOVOICE:
                    return DranoRix.Windows.SpeakError.NoVoice;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_ERROR_SPEAKING:
                    return DranoRix.Windows.SpeakError.Speaking;
                
                case BriteNia.MobilityNetComponent.SpeakError.E_NOMOREDATA:
                    return DranoRix.Windows.SpeakError.NoMoreData;
            }
            
            return DranoRix.Windows.SpeakError.Success;
        }

        /// <summary>
        /// Same pattern as ToSpeakError: six named failures map across, and any other native value
        /// returns Success, which callers of Load see as value 6.
        /// </summary>
        internal static DranoRix.Windows.LoadError ToLoadError(
            BriteNia.MobilityNetComponent.LoadError source)
        {
            switch (source)
            {
                case BriteNia.MobilityNetComponent.LoadError.E_ERROR_INVALID_LICENSE:
                    return DranoRix.Windows.LoadError.InvalidLicense;
                
                case BriteNia.MobilityNetComponent.LoadError.E_ERROR_LICENSE:
                    return DranoRix.Windows.LoadError.License;

                case BriteNia.MobilityNetComponent.LoadError.E_ERROR_INITVOICE:
                    return DranoRix.Windows.LoadError.InitVoice;
                
                case BriteNia.MobilityNetComponent.LoadError.E_ERROR_ENGINE:
                    return DranoRix.Windows.LoadError.Engine;

                case BriteNia.MobilityNetComponent.LoadError.E_ERROR_NOVOICE:
                    return DranoRix.Windows.LoadError.NoVoice;

                case BriteNia.MobilityNetComponent.LoadError.E_ERROR_SPEAKING:
                    return DranoRix.Windows.LoadError.Speaking;
            }
            
            return DranoRix.Windows.LoadError.Success;
        }

        /// <summary>
        /// Inverse of ToEventFlags: each of the six public flags set in source adds its native
        /// counterpart, and public bits beyond 1..32, such as 64, are ignored. Example: public Word
        /// | TextEnd = 2 | 16 = 18 becomes native Word | TextEnd.
        /// </summary>
        internal static TTSEventFlags FromEventFlags(TtsEventFlags source)
        {
            TTSEventFlags outValue = 0;
                        
            if (source.HasFlag(TtsEventFlags.Viseme))
            {
                outValue |= TTSEventFlags.Viseme;
            }
            
            if (source.HasFlag(TtsEventFlags.Word))
            {
                outValue |= TTSEventFlags.Word;
            }

            if (source.HasFlag(TtsEventFlags.Bookmark))
            {
                outValue |= TTSEventFlags.Bookmark;
            }

            if (source.HasFlag(TtsEventFlags.TextStart))
            {
                outValue |= TTSEventFlags.TextStart;
            }

            if (source.HasFlag(TtsEventFlags.TextEnd))
            {
                outValue |= TTSEventFlags.TextEnd;
            }
            
            if (source.HasFlag(TtsEventFlags.Voice))
            {
                outValue |= TTSEventFlags.Voice;
            }

            return outValue;
        }

        /// <summary>
        /// Returns null for a null record, so CurrentVoice and GetVoiceDetail pass null through
        /// instead of throwing. Otherwise it copies every field into a new public VoiceInfo,
        /// converting Age, Gender and Synth through the mappers above; LangUID and SubLangUID land
        /// in LangUid and SubLangUid.
        /// </summary>
        internal static DranoRix.Windows.VoiceInfo FactoryVoiceInfo(
            BriteNia.MobilityNetComponent.VoiceInfo source)
        {
            if (source == null)
            {
                return null;
            }

            return new VoiceInfo
            {
                VoiceName = source.VoiceName,
                IsoCode = source.IsoCode,
                VoiceAge = ToAge(source.Age),
                CharSet = source.CharSet,
                CodePage = source.CodePage,
                DataVersion = source.DataVersion,
                DataPath = source.DataPath,
                Frequency = source.Frequency,
                Gender = ToGender(source.Gender),
                Language = source.Language,
                LangUid = source.LangUID,
                SubLangUid = source.SubLangUID,
                Name = source.Name,
                Pitch = source.Pitch,
                Speaker = source.Speaker,
                Speed = source.Speed,
                Version = source.Version,
                VerName = source.VerName,
                Synth = ToSynth(source.Synth),
                Type = source.Type,
                DemoText = source.DemoText,
            };
        }

        /// <summary>
        /// Picks a wrapper by the native Kind and confirms the runtime type through As before
        /// downcasting. Viseme, Word, BookMark, TextStart, TextEnd and AudioBuffer get their
        /// specific wrappers; Sentence, Voice and any other kind get the base TtsEventArgs. Null
        /// input returns null, and Tts.ReadBuffer then hands out null.
        /// </summary>
        internal static DranoRix.Windows.ITtsEventArgs FactoryEventArgs(
            BriteNia.MobilityNetComponent.TTSEventArgs source)
        {
            if (source == null)
            {
                return null;
            }
            
            switch (source.Kind)
            {
                case BriteNia.MobilityNetComponent.TTSEventKind.Viseme:
                    return As<BriteNia.MobilityNetComponent.TTSVisemeEventArgs>(instance =>
                    {
                        return new TtsVisemeEventArgs(instance);
                    });
                
                case BriteNia.MobilityNetComponent.TTSEventKind.Word:
                    return As<BriteNia.MobilityNetComponent.TTSWordPositionEventArgs>(instance =>
                    {
                        return new TtsWordPositionEventArgs(instance);
                    });
                
                case BriteNia.MobilityNetComponent.TTSEventKind.BookMark:
                    return As<BriteNia.MobilityNetComponent.TTSBookmarkEventArgs>(instance =>
                    {
                        return new TtsBookmarkEventArgs(instance);
                    });
                
                case BriteNia.MobilityNetComponent.TTSEventKind.TextStart:
                    return As<BriteNia.MobilityNetComponent.TTSTextStartEventArgs>(instance =>
                    {
                        return new TtsTextStartEventArgs(instance);
                    });
                    
                
                case BriteNia.MobilityNetComponent.TTSEventKind.TextEnd:
                    return As<BriteNia.MobilityNetComponent.TTSTextEndEventArgs>(instance =>
                    {
                        return new TtsTextEndEventArgs(instance);
                    });

                case BriteNia.MobilityNetComponent.TTSEventKind.AudioBuffer:
                    return As<BriteNia.MobilityNetComponent.TTSAudioBufferEventArgs>(instance =>
                    {
                        return new TtsAudioBufferEventArgs(instance);
                    });
                
            }
            
            // Reached for kinds without a case; the base wrapper still reports the kind through
            // ToKind, so Sentence and Voice events keep their kind.
            return new TtsEventArgs(source);

            // Wraps source as its kind's event type; an event of another type gets the base wrapper.
            DranoRix.Windows.ITtsEventArgs As<T>(Func<T, DranoRix.Windows.ITtsEventArgs> factory) where T : TTSEventArgs
            {
                // The type pattern guards the cast, so a source whose Kind and runtime type
                // disagree never raises InvalidCastException.
                return source is T instance ? factory(instance) : new TtsEventArgs(source);
            }
        }
    }
    
    /// <summary>
    /// Base wrapper: keeps a reference to the native event and reads from it on each access; Kind
    /// is converted through ToKind on every read rather than cached.
    /// </summary>
    internal class TtsEventArgs : DranoRix.Windows.ITtsEventArgs
    {
        private readonly TTSEventArgs _impl;
                
        public TtsEventArgs(TTSEventArgs source)
        {
            _impl = source;
        }

        public TtsEventKind Kind => TtsTypes.ToKind(_impl.Kind);

        public uint SamplePosition => _impl.SamplePosition;
    }

    /// <summary>
    /// Each subclass keeps a typed reference next to the base's untyped one, so its members read
    /// native properties without casting.
    /// </summary>
    internal class TtsVisemeEventArgs : TtsEventArgs, ITtsVisemeEventArgs
    {
        private readonly TTSVisemeEventArgs _impl;
        
        public TtsVisemeEventArgs(TTSVisemeEventArgs source)
            : base(source)
        {
            _impl = source;
        }

        public uint Viseme => _impl.Viseme;
        
        /// <summary>
        /// Public SamplesLength is backed by the native SampleLength property.
        /// </summary>
        public uint SamplesLength => _impl.SampleLength;
    }

    /// <summary>
    /// Word, Position and Length are read straight from the native word event on each access.
    /// </summary>
    internal class TtsWordPositionEventArgs : TtsEventArgs, ITtsWordPositionEventArgs
    {
        private readonly TTSWordPositionEventArgs _impl;
        
        public TtsWordPositionEventArgs(TTSWordPositionEventArgs source) : base(source)
        {
            _impl = source;
        }

        public string Word => _impl.Word;
        
        public int Position => _impl.Position;
        
        public int Length => _impl.Length;
    }
    
    /// <summary>
    /// Same shape as the word wrapper, reading the native bookmark event.
    /// </summary>
    internal class TtsBookmarkEventArgs : TtsEventArgs, ITtsBookmarkEventArgs
    {
        private readonly TTSBookmarkEventArgs _impl;
        
        public TtsBookmarkEventArgs(TTSBookmarkEventArgs source) : base(source)
        {
            _impl = source;
        }

        public string Bookmark => _impl.Bookmark;
        
        public int Position => _impl.Position;
        
        public int Length => _impl.Length;
    }
    
    /// <summary>
    /// The TextStart and TextEnd wrappers add no members; callers tell them apart by testing
    /// against ITtsTextStartEventArgs or ITtsTextEndEventArgs.
    /// </summary>
    internal class TtsTextStartEventArgs : TtsEventArgs, ITtsTextStartEventArgs
    {
        public TtsTextStartEventArgs(TTSTextStartEventArgs source)
            : base(source)
        {
            
        }

    }

    internal class TtsTextEndEventArgs : TtsEventArgs, ITtsTextEndEventArgs
    {
        public TtsTextEndEventArgs(TTSTextEndEventArgs source)
            : base(source)
        {
            
        }

    }
    
    /// <summary>
    /// Nested events are wrapped through FactoryEventArgs with the same kind rules, so an element
    /// can itself be an audio-buffer wrapper.
    /// </summary>
    internal class TtsAudioBufferEventArgs : TtsEventArgs, ITtsAudioBufferEventArgs
    {
        private readonly TTSAudioBufferEventArgs _impl;
        
        public TtsAudioBufferEventArgs(TTSAudioBufferEventArgs source) : base(source)
        {
            _impl = source;
            // Select followed by ToList runs immediately, so Events is a fixed list; a null native
            // Events list would throw ArgumentNullException here, during construction.
            Events = _impl.Events.Select(TtsTypes.FactoryEventArgs).ToList();
        }
        
        /// <summary>
        /// Returns whatever the native Buffer property returns; the wrapper makes no copy of its
        /// own.
        /// </summary>
        public short[] Buffer => _impl.Buffer;
        
        public IReadOnlyList<ITtsEventArgs> Events { get; }
    }
}
