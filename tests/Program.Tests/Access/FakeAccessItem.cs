/*
 * Serves as a page item for the access tests. It keeps every highlight and cue it receives in
 * lists and counts its selections, so tests can read the latest highlight state and how often the
 * item was chosen. Its bounds are a square of the given size at the given top-left corner, 90
 * units by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Access;
using Briteza.Access.BasicAccess;

namespace Program.Tests.Access
{
    /// <summary>
    /// A button on the page: records its highlights, cues and selections. A selection runs its
    /// post-selection action at once, as a button whose commands finish immediately.
    /// </summary>
    internal class FakeAccessItem : IGazeSelectionAccessibilitySelectable, IScanGroupItem
    {
        /// <summary>
        /// A size of 0 gives an empty rectangle, which the gaze tests use for an item they expect
        /// to get no region.
        /// </summary>
        public FakeAccessItem(string name, float left = 0, float top = 0, float size = 90)
        {
            Name = name;
            AccessibilityBounds = new BritezaAccessRect(left, top, size, size);
        }

        public string Name { get; }
        public BritezaAccessRect AccessibilityBounds { get; set; }
        public AccessibilityState AccessibilityState { get; set; }
        public bool CaregiverAccessible => false;
        public bool PauseAccessible { get; set; }
        public int? CustomDwellTime { get; set; }
        public bool? WeightOnly { get; set; }
        public int? CustomScanOrder { get; set; }

        public List<HighlightInfo> Highlights { get; } = new List<HighlightInfo>();
        public List<AccessibilityCueOptions> Cues { get; } = new List<AccessibilityCueOptions>();
        public int Selections { get; private set; }

        /// <summary>
        /// Returns None before any highlight, otherwise the state of the most recent one. Earlier
        /// highlights stay in Highlights for tests that index back.
        /// </summary>
        public HighlightState LastState => Highlights.Count == 0 ? HighlightState.None : Highlights.Last().State;

        public void AccessibilityHighlight(HighlightInfo highlightInfo) => Highlights.Add(highlightInfo);

        /// <summary>
        /// Only the options are recorded; the finished callback is not called.
        /// </summary>
        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished = null) => Cues.Add(options);

        /// <summary>
        /// Counts the selection first, then runs postSelectionAction on the same call. A method's
        /// after-selection step therefore completes before this call returns.
        /// </summary>
        public void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
        {
            Selections++;
            postSelectionAction?.Invoke();
        }

        public override string ToString() => Name;
    }
}
