/*
 * Accessibility item that places a cancel target near the bottom-right corner of the current page
 * and cancels the drag through the main window when selected.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Briteza.Atlas.Types;
using System;
using Common.NetStandard.RubiconInterface;

namespace Briteza.Atlas.Internal.DataModel
{
    /// <summary>
    /// Represents the CANCEL button used to cancel a drag and drop
    /// </summary>
    internal class BritezaAtlasCancelDragAccessibilityItem : BritezaAtlasAccessibilityItem
    {
        public BritezaAtlasCancelDragAccessibilityItem(MainWindow mainWindow)
            : base("BritezaAtlasCancelDragAccessibilityItem", new BritezaAtlasRect(), mainWindow)
        {
            // Without a main window or page, the item keeps the empty rect from the base call and
            // gets no audio cue.
            var page = _mainWindow?.CurrentPage;
            if (page == null)
            {
                return;
            }

            var pageRect = page.ScreenRect;

            // An 80-unit box starting 100 units left of and above the page's bottom-right corner;
            // with Right 1024 and Bottom 768 it starts at (924, 668).
            Bounds = new BritezaAtlasRect (pageRect.Right - 100, pageRect.Bottom - 100, 80, 80);
            AudioCue = TranslationService.Instance.Translate(new TranslatableString("Atlas_cancel"));
        }

        /// <summary>
        /// Both parameters are ignored, and postSelectionAction is never invoked.
        /// </summary>
        public override void AccessibilitySelect(bool animateSelection, Action postSelectionAction = null)
        {
            _mainWindow.OnSelect(OnSelectType.Cancel, null, 0, null);
        }
    }
}
