/*
 * Drives a secondary display: exposes presence, mode, current lines, display info, colors and
 * settable brightness, enablement, font and text direction, and accepts async updates for text,
 * speaking text, highlight range and speaking end. The user property is settable, so the
 * controller is bound to a user from outside.
 */
using Snap.Core.Common;
using Briteza.DataStructures;
using Briteza.SecondaryDisplay;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    public interface ISecondaryDisplayController
    {
        bool HasSecondaryDisplay { get; }
        SecondaryDisplayMode Mode { get; }
        IReadOnlyList<string> DisplayLines { get; }
        DisplayInfo DisplayInfo { get; }
        IUser User { get; set; }

        BritezaColor BackgroundColor { get; }

        BritezaColor ForegroundColor { get; }

        float Brightness { get; set; }
        bool Enabled { get; set; }

        /// <summary>
        /// Font family used in text rendering
        /// </summary>
        string FontFamily { get; set; }

        bool GrammarIsRightToLeft { get; set; }

        Task UpdateText(ISecondaryDisplayTokenSequence tokenSequence);

        Task UpdateSpeakingText(ISecondaryDisplayTokenSequence tokenSequence);

        Task SpeakingFinished();
        Task UpdateHighlightTextRange(BritezaRange<int> highlightRange);
    }
}
