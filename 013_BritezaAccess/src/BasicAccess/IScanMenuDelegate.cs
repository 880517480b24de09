/*
 * Callbacks keyed by ScanMenuItem: play its cue with a completion action, highlight it within
 * proposed bounds, and select it.
 */
using System;

namespace Briteza.Access.BasicAccess
{
    public interface IScanMenuDelegate
    {
        void PlayAccessibilityCue(ScanMenuItem menuItem, AccessibilityCueOptions options, Action finished);
        void AccessibilityHighlight(ScanMenuItem menuItem, HighlightInfo highlightInfo, BritezaAccessRect proposedBounds);
        void AccessibilitySelect(ScanMenuItem menuItem);
    }
}
