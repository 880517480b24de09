/*
 * Turns the engine's event records into typed EventArgs for listeners. TTSAudioBufferEventArgs is
 * the entry point: it takes a block of samples, the records for that block and the block's
 * starting sample. It stamps each record with that start, keeps only the kinds enabled in
 * tts.AllowedEvents, and builds the matching subclass for each. Every event's SamplePosition is
 * the record's Offset plus the block start, measured from the same origin as bufferposition.
 */
using System;
using System.Collections.Generic;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Base class for all TTS events
    /// </summary>
    public class TTSEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies the subclass; each constructor sets it.
        /// </summary>
        public TTSEventKind Kind { get; internal set; }
        /// <summary>
        /// For example, an Offset of 120 within a block starting at 44100 gives 44220.
        /// </summary>
        public uint SamplePosition { get; internal set; }
    }
    public class TTSTextStartEventArgs : TTSEventArgs
    {
        public TTSTextStartEventArgs(TTS tts, WP wp) : base()
        {
            Kind = TTSEventKind.TextStart;
            SamplePosition = (uint)(wp.Offset + wp.BufferStart);
        }
    }
    public class TTSTextEndEventArgs : TTSEventArgs
    {
        public TTSTextEndEventArgs(TTS tts, WP wp) : base()
        {
            Kind = TTSEventKind.TextEnd;
            SamplePosition = (uint)(wp.Offset + wp.BufferStart);
        }
    }
    /// <summary>
    /// Viseme information, appropriate to animate a talking face
    /// </summary>
    public class TTSVisemeEventArgs : TTSEventArgs
    {
        public TTSVisemeEventArgs(TTS tts, WP wp) : base()
        {
            Kind = TTSEventKind.Viseme;
            SamplePosition = (uint)(wp.Offset + wp.BufferStart);
            SampleLength = (uint)wp.Length;
            Viseme = (uint)wp.Value;
        }
        public uint SampleLength { get; internal set; }
        /// <summary>
        /// Viseme
        /// </summary>
        public uint Viseme { get; internal set; }
    }
    /// <summary>
    /// Word
    /// </summary>
    public class TTSWordPositionEventArgs : TTSEventArgs
    {
        public TTSWordPositionEventArgs(TTS tts, WP wp) : base()
        {
            Kind = TTSEventKind.Word;
            // Position and Length come from tts.GetOriginalPosition applied to the record's
            // values, not from the raw record.
            var o = tts.GetOriginalPosition(wp.Position, wp.Length);
            Position = o.Item1;
            Length = o.Item2;
            SamplePosition = (uint)(wp.Offset + wp.BufferStart);
            // A null word string becomes empty, so Word is never null.
            Word = wp.Param == null ? "" : wp.Param;
        }
        public int Position { get; internal set; }
        public int Length { get; internal set; }
        public string Word { get; internal set; } = "";
    }
    /// <summary>
    /// Event on \bm=
    /// </summary>
    public class TTSBookmarkEventArgs : TTSEventArgs
    {
        public TTSBookmarkEventArgs(TTS tts, WP wp) : base()
        {
            Kind = TTSEventKind.BookMark;
            // As with Word, a null parameter becomes an empty string.
            Bookmark = wp.Param == null ? "" : wp.Param;
            var o = tts.GetOriginalPosition(wp.Position, wp.Length);
            Position = o.Item1;
            Length = o.Item2;
            
            SamplePosition = (uint)(wp.Offset + wp.BufferStart);
        }
        public int Position { get; internal set; }
        public int Length { get; internal set; }
        public string Bookmark { get; internal set; } = "";
    }

    public class TTSAudioBufferEventArgs : TTSEventArgs
    {
        public TTSAudioBufferEventArgs(TTS tts,short[] buffer, List<WP> wps, uint bufferposition)
        {
            Kind = TTSEventKind.AudioBuffer;
            // Copies the samples, so the caller can reuse its own buffer after this event is
            // built.
            Buffer = new short[buffer.Length];
            buffer.CopyTo(Buffer, 0);
            Events = new List<TTSEventArgs>();
            foreach (var wp in wps)
            {
                // Changes the caller's records by overwriting BufferStart on each one. The
                // SamplePosition of every event built below depends on this value.
                wp.BufferStart = (int)bufferposition;
                TTSEventArgs? o = null;
                // Kinds with no case here (Other, Sentence, Voice, AudioBuffer), and kinds whose
                // flag is off, produce nothing. Events may therefore be empty; kept events stay in
                // input order.
                switch (wp.Type)
                {
                    case TTSEventKind.Viseme:
                        if (tts.AllowedEvents.HasFlag(TTSEventFlags.Viseme))
                        {
                            o = new TTSVisemeEventArgs(tts, wp);
                        }
                        break;
                    case TTSEventKind.Word:
                        if (tts.AllowedEvents.HasFlag(TTSEventFlags.Word))
                        {
                            o = new TTSWordPositionEventArgs(tts, wp);
                        }
                        break;
                    case TTSEventKind.BookMark:
                        if (tts.AllowedEvents.HasFlag(TTSEventFlags.Bookmark))
                        {
                            o = new TTSBookmarkEventArgs(tts, wp);
                        }
                        break;
                    case TTSEventKind.TextStart:
                        if (tts.AllowedEvents.HasFlag(TTSEventFlags.TextStart))
                        {
                            o = new TTSTextStartEventArgs(tts, wp);
                        }
                        break;
                    case TTSEventKind.TextEnd:
                        if (tts.AllowedEvents.HasFlag(TTSEventFlags.TextEnd))
                        {
                            o = new TTSTextEndEventArgs(tts, wp);
                        }
                        break;
                }
                if(o != null)
                        Events.Add(o);

            }
            SamplePosition = bufferposition;
        }
        public short[] Buffer { get; internal set; }
        public List<TTSEventArgs> Events { get; internal set; } 
    }
}
