using System;
using Briteza.Access;
using Snap.Core.Common;

namespace Snap.Core
{
    /// <summary>
    /// Plays the sounds that guide access method users: boundary feedback, spoken or recorded
    /// cues, and the selection sound.
    /// </summary>
    public interface IAccessibilityCueService : IBritezaAccessibilityCueService
    {
        void PlayAccessibilitySelectionSound();

        /// <summary>
        /// Plays the cues the options ask for; <paramref name="finished"/> runs when they are done.
        /// </summary>
        void PlayAccessibilityCue(AccessibilityCueOptions options, Func<bool> isNavigationItem, string audioCue,
            IBritezaData audioCueRecording, string audioCueLanguage, Action finished);

        void PlayAccessibilityCue(string audioCue, IBritezaData audioCueRecording, string audioCueLanguage, Action finished);

        void StopAccessibilityCue();
    }
}
