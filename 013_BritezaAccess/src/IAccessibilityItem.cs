/*
 * Base contract for an item in the access model: its bounds, an active or inactive state, a
 * highlight setter, and a cue player whose completion callback defaults to null.
 */
using System;

namespace Briteza.Access
{
    public interface IAccessibilityItem
    {
        BritezaAccessRect AccessibilityBounds { get; }
        AccessibilityState AccessibilityState { get; }

        void AccessibilityHighlight(HighlightInfo highlightInfo);
        void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished = null);
    }
}
