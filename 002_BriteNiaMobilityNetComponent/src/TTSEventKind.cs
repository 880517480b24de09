using System;
using System.ComponentModel;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Types of events
    /// </summary>
    public enum TTSEventKind
    {
        /// <summary>
        /// Only Viseme through TextEnd become events in TTSAudioBufferEventArgs; other kinds are
        /// dropped. The TTSEventFlags bits differ from these values (Bookmark is 4 there, 3 here),
        /// so map between them by name, not by cast.
        /// </summary>
        Other = 0,
        Viseme = 1,
        Word = 2,
        BookMark = 3,
        TextStart = 4,
        TextEnd = 5,
        Sentence = 6,
        Voice = 7,
        AudioBuffer = 8
    }

    /// <summary>
    /// Allowed callbacks
    /// </summary>
    [Flags]
    public enum TTSEventFlags
    {
        /// <summary>
        /// Allow Viseme information
        /// </summary>
        [Description("Allow Viseme information")]
        Viseme = 1,
        /// <summary>
        /// Allow Word position information
        /// </summary>
        [Description("Allow Word position information")]
        Word = 2,
        /// <summary>
        /// Allow Bookmark information
        /// </summary>
        [Description("Allow Bookmark information")]
        Bookmark = 4,
        /// <summary>
        /// Sent when text starts. It's not advised to disable it
        /// </summary>
        [Description("Sent when text starts. It's not advised to disable it")]
        TextStart = 8,
        /// <summary>
        /// Sent when text stops. It's not advised to disable it
        /// </summary>
        [Description("Sent when text stops. It's not advised to disable it")]
        TextEnd = 16,
        /// <summary>
        /// When a voice changes. Not implemented
        /// </summary>
        [Description("When a voice changes. Not implemented")]
        Voice = 32
    }

}
