#region

using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;

#endregion

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Represents a logical group of <see cref="GridElementViewModel"/> acting as a
    /// <see cref="IAccessibilityGroup"/> and <see cref="IScanGroup"/> for
    /// <see cref="ScanGroup"/> implementation in <see cref="GridViewModel"/>.
    /// </summary>
    public class GridElementScanGroup : IAccessibilityGroup, IScanGroup
    {
        /// <summary>
        /// The recording of this audio cue.
        /// </summary>
        private readonly IBritezaSound _audioCueRecording;

        /// <summary>
        /// The audio cue text of this scan group.
        /// </summary>
        private readonly string _audioCueText;

        /// <summary>
        /// Children <see cref="IAccessibilityItem" />.
        /// </summary>
        private readonly IReadOnlyList<IAccessibilityItem> _items;

        /// <summary>
        /// Item order matters: with an implicit highlight only the first item gets the full
        /// highlight info.
        /// </summary>
        public GridElementScanGroup(IReadOnlyList<IAccessibilityItem> items, int? customScanOrder, bool stayInside, string audioCueText, IBritezaSound audioCueRecording, bool? useAudioCueRecording, bool passthrough)
        {
            _items = items;
            CustomScanOrder = customScanOrder;
            StayInside = stayInside;
            _audioCueText = audioCueText;
            // The recording is kept only when useAudioCueRecording is true and a recording is
            // given. A null flag, a false flag, or no recording all store null.
            _audioCueRecording = useAudioCueRecording.HasValue && useAudioCueRecording.Value && audioCueRecording != null ? audioCueRecording : null;
            Passthrough = passthrough;

            // Bounds start empty. The first child's bounds are taken as they are and later ones
            // are merged. With no items the group's bounds stay empty.
            var accessibilityBounds = new BritezaAccessRect();
            foreach (IAccessibilityItem child in items)
            {
                accessibilityBounds = accessibilityBounds.IsEmpty ? child.AccessibilityBounds : RectUnion(accessibilityBounds, child.AccessibilityBounds);
            }

            AccessibilityBounds = accessibilityBounds;
        }

        /// <summary>
        /// Gets the <see cref="BritezaAccessRect" /> for this <see cref="GridElementScanGroup" />.
        /// </summary>
        public BritezaAccessRect AccessibilityBounds { get; }

        /// <summary>
        /// Gets the <see cref="AccessibilityState" /> for this <see cref="ScanGroup" />.
        /// i.e. Visible/Hidden/Active/None.
        /// </summary>
        public AccessibilityState AccessibilityState => AccessibilityState.Active;

        /// <summary>
        /// Causes this <see cref="IAccessibilityItem" /> to become highlighted for the given <see cref="highlightInfo" />.
        /// </summary>
        /// <param name="highlightInfo"><see cref="HighlightInfo" />.</param>
        public void AccessibilityHighlight(HighlightInfo highlightInfo)
        {
            // Only the first child keeps the Implicit and Passthrough flags. The others get the
            // same state with both flags cleared and a null third argument, so the implicit
            // behaviour happens once per group.
            if (highlightInfo.Options.HasFlag(HighlightOptions.GroupHighlight))
            {
                for (var i = 0; i < _items.Count; i++)
                {
                    _items[i].AccessibilityHighlight(i == 0 ? highlightInfo : new HighlightInfo(highlightInfo.State, highlightInfo.Options & ~(HighlightOptions.GroupHighlight | HighlightOptions.Featured), null));
                }
            }
            else
            {
                foreach (IAccessibilityItem child in _items)
                {
                    child.AccessibilityHighlight(highlightInfo);
                }
            }
        }

        /// <summary>
        /// Builds a flat ordered list of <see cref="IAccessibilityItem" /> of this
        /// <see cref="GridElementScanGroup" />.
        /// </summary>
        /// <param name="model">The <see cref="List{IAccessibilityItem}" /> to be appended.</param>
        /// <param name="grouped">
        /// Whether the calls for this call originated from the parent of this
        /// <see cref="IAccessibilityItem" />.
        /// </param>
        public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            // Children are appended flat in order. The group itself is not added, and nested
            // children are not expanded.
            foreach (IAccessibilityItem child in _items)
            {
                model.Add(child);
            }
        }

        /// <summary>
        /// Plays the audio cue of this <see cref="GridElementScanGroup"/>.
        /// </summary>
        /// <param name="options">Accessibility cue options.</param>
        /// <param name="finished">The <see cref="T:System.Action" /> finished callback should be finished</param>
        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
        {
            // The cue text and recording fixed at construction are passed on. finished is
            // forwarded so the caller learns when the cue ends.
            CoreIoc.Provider.Resolve<IAccessibilityCueService>().PlayAccessibilityCue(options, () => false, _audioCueText, _audioCueRecording, null, finished);
        }

        /// <summary>
        /// Gets whether this <see cref="GridElementScanGroup"/> stays.
        /// </summary>
        public bool StayInside { get; }

        /// <summary>
        /// Gets whether this <see cref="GridElementScanGroup"/> has allows the scan to either pause or forward immediately.
        /// </summary>
        public bool Passthrough { get; }

        /// <summary>
        /// Gets the customscan order for this scan group.
        /// </summary>
        public int? CustomScanOrder { get; }

        /// <summary>
        /// Smallest rectangle covering both. For example, (0,0,10,10) and (20,5,10,10) give left 0,
        /// top 0, right 30, bottom 15, which is (0,0,30,15).
        /// </summary>
        private static BritezaAccessRect RectUnion(BritezaAccessRect a, BritezaAccessRect b)
        {
            var left = Math.Min(a.Left, b.Left);
            var right = Math.Max(a.Left + a.Width, b.Left + b.Width);
            var top = Math.Min(a.Top, b.Top);
            var bottom = Math.Max(a.Top + a.Height, b.Top + b.Height);
            return new BritezaAccessRect(left, top, right - left, bottom - top);
        }
    }
}
