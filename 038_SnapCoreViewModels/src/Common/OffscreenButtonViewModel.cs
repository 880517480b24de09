/*
 * Wraps an offscreen button as an accessibility-selectable item placed at a given screen
 * rectangle. Both its action and its state go through the button handler. A single tap sends the
 * button to the handler. The tap is allowed only when the handler reports the button enabled and
 * the optional extra predicate, if one is given, returns true.
 */
using Briteza.Access;
using System;
using Briteza.Access.BasicAccess;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common
{
    public class OffscreenButtonViewModel : AccessibilitySelectableViewModel, IGazeSelectionAccessibilitySelectable
    {
        protected readonly IOffscreenButtonHandler _buttonHandler;

        public OffscreenButtonViewModel(OffscreenButton button, IOffscreenButtonHandler buttonHandler, BritezaAccessRect screenRect, Func<bool> canExecute)
        {
            _buttonHandler = buttonHandler;
            OffscreenButton = button;
            ScreenRect = screenRect;
            this.SingleTappedCommand = new BritezaCommand(() => _buttonHandler.HandleAccessibleEvent(OffscreenButton), () =>
            {
                // The handler's enabled check comes first. A null canExecute counts as allowed.
                if (!_buttonHandler.IsButtonEnabled(OffscreenButton))
                {
                    return false;
                }
                else if (canExecute != null && !canExecute())
                {
                    return false;
                }
                return true;
            });
        }

        public OffscreenButton OffscreenButton { get; }

        public BritezaAccessRect ScreenRect { get; }

        /// <summary>
        /// Neither a weight-only flag nor a custom dwell time is supplied for these buttons.
        /// </summary>
        public bool? WeightOnly => null;

        public int? CustomDwellTime => null;

        public override bool PauseAccessible => _buttonHandler.IsPauseAccessible(this.OffscreenButton);

        /// <summary>
        /// Highlighting does nothing for offscreen buttons.
        /// </summary>
        public override void AccessibilityHighlight(HighlightInfo highlightInfo) { }
    }
}
