/*
 * Accessibility wrapper around one on-screen element. When the tag is an Atom, the constructor
 * takes the audio cue and main window from it. Highlighting records the new highlight info, raises
 * a script event when the highlight state changes, and repaints the affected area. Selection
 * simulates a left-button click on the atom. Without an Atom tag these effects are skipped, though
 * HighlightInfo is still stored.
 */
using System;
using PelteMex.Atom;
using Briteza.Atlas.Internal.Extensions;

namespace Briteza.Atlas.Types
{
    public class BritezaAtlasAccessibilityItem
    {
        /// <summary>
        /// Null when the tag is not an Atom; every atom-dependent call checks for this.
        /// </summary>
        private readonly Atom _targetAtom;
        protected readonly MainWindow _mainWindow;

        public BritezaAtlasAccessibilityItem(string identifier, BritezaAtlasRect bounds, object tag)
        {
            Identifier = identifier;
            Bounds = bounds;
            Tag = tag;
            _targetAtom = tag as Atom;
            AudioCue = _targetAtom?.AudioCue;
            _mainWindow = _targetAtom?.MainWindow;
        }

        /// <summary>
        /// Never assigned, so it always holds the enum's default value.
        /// </summary>
        public BritezaAtlasAccessibilityState AccessibilityState { get; }
        public string Identifier { get; }
        public BritezaAtlasRect Bounds { get; protected set; }
        public string AudioCue { get; protected set; }
        public object Tag { get; }
        public bool CaregiverAccessible => false;
        public bool PauseAccessible => false;
        public BritezaAtlasAccessHighlightInfo HighlightInfo { get; private set; }
        public BritezaAtlasPoint? LastHitPoint { get; set; }
        
        public void AccessibilityHighlight(BritezaAtlasAccessHighlightInfo highlightInfo)
        {
            // The old state must be read before the assignment so that a change can be detected;
            // repeating the same state raises no event.
            var oldState = HighlightInfo.State;
            HighlightInfo = highlightInfo;
            if (highlightInfo.State != oldState)
            {
                _targetAtom?.HandleEvent(ScriptEventType.HighlightStateChanged,
                new EventObjectSetting[]
                {
                    new EventObjectSetting(EventObjectType.EventSender, _targetAtom),
                    new EventObjectSetting(EventObjectType.Cancel, false),
                    new EventObjectSetting(EventObjectType.IsBuddyChange, highlightInfo.State == BritezaAtlasAccessHighlightState.Primary)
                    });
            }
            
            // CanZoom reads the HighlightInfo assigned above, so the new zoom settings decide the
            // repaint area: the calculator's zoomed bounds when zoom applies, otherwise the plain
            // item bounds.
            var boundsToInvalidate = Bounds;
            if (CanZoom && _mainWindow != null)
            {
                boundsToInvalidate = highlightInfo.SafeZoomBoundsCalculator.Invoke(_mainWindow.BoundingBox.ToBritezaAtlasRect(), Bounds, out _);
            }
            _mainWindow?.Invalidate(boundsToInvalidate.ToSystemDrawingRect());
        }

        public virtual void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
        {
            // Requires both the atom and a window host; otherwise nothing happens.
            if (_targetAtom == null || _mainWindow?.MainWindowHost == null) { return; }

            _mainWindow.MainWindowHost.ResetInputMethod();

            // Prefer the last hit point, in case the item is too large and the
            // middle of the bounds is thus outside its interaction bounds.
            var x = (int)(Bounds.Left + (Bounds.Width / 2));
            // The centre is truncated to int. For example, Left 10 and Width 101 give 10 + 50.5 =
            // 60.5, so x = 60.
            var y = (int)(Bounds.Top + (Bounds.Height / 2));
            if (LastHitPoint.HasValue)
            {
                x = LastHitPoint.Value.X;
                y = LastHitPoint.Value.Y;
            }
            var eventArgs = new PelteMex.AtlasCore.Base.Input.MouseEventArgs(PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 1, x, y, 0);
            // A Started and then an Ended select are sent with the same synthetic single left
            // click, so they form one complete tap.
            _mainWindow.OnSelect(OnSelectType.Started, _targetAtom, 0, eventArgs);
            _mainWindow.OnSelect(OnSelectType.Ended, _targetAtom, 0, eventArgs);
        }

        /// <summary>
        /// True only when zoom is possible, the Featured option is set, and the target is not a
        /// Video atom.
        /// </summary>
        public bool DoZoom
        {
            get
            {
                if (CanZoom)
                {
                    if (HighlightInfo.Options.HasFlag(BritezaAtlasAccessHighlightOptions.Featured))
                    {
                        return !IsVideo();
                    }
                }

                return false;
            }
        }

        private bool CanZoom => HighlightInfo.SafeZoomBoundsCalculator != null && HighlightInfo.ZoomEnabled;
        private bool IsVideo() => _targetAtom is Video;
    }
}
