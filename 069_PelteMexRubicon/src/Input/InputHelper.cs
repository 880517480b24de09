/*
 * Implements the screen-model highlight and hotkey helper interfaces by turning each request into
 * a command for a commander held in a static property. Because the commanders are static, every
 * instance shares them, and they must be assigned before use. Until then each method returns false
 * and sends nothing. A true result only means a command was handed to SendCommandAsync, which is
 * not awaited; it does not mean the highlight or hotkey change has taken effect.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    class InputHelper : IScreenModelHelper, IHotkeyHelper
    {
        #region public properties

        /// <summary>
        /// Shared by all instances. While it is null, every highlight and pending-selection method
        /// returns false.
        /// </summary>
        public static IAtomCommander AtomCommander { get; set; }

        /// <summary>
        /// Shared by all instances. While it is null, SetHotkey returns false.
        /// </summary>
        public static IInputCommander InputCommander { get; set; }

        #endregion

        #region IScreenModelHelper members
        /// <summary>
        /// Identifies the target by the item's ExternalId. The Atom overload below uses UniqueId
        /// instead.
        /// </summary>
        public bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
        {
            if (AtomCommander == null)
                return false;

            HighlightCommand highlight = new HighlightCommand(item.ExternalId, highlightOn, highlightColor, highlightStyle, isZoomed);
            AtomCommander.SendCommandAsync(highlight);
            return true;
        }

        public bool HighlightAtom(Atom.Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
        {
            if (AtomCommander == null)
                return false;

            HighlightCommand highlight = new HighlightCommand(item.UniqueId, highlightOn, highlightColor, highlightStyle, isZoomed);
            AtomCommander.SendCommandAsync(highlight);
            return true;
        }

        /// <summary>
        /// Wraps the single rectangle in a one-element array so both overloads take the same path.
        /// </summary>
        public bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious)
        {
            return HighlightArbitraryScreenArea(new Rectangle[] { area }, highlightColor, removePrevious);
        }

        /// <summary>
        /// Adjusts each rectangle and sends all of them in a single command.
        /// </summary>
        public bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious)
        {
            if (AtomCommander == null)
                return false;

            ArbitraryHighlightsCommand highlightsCommand = null;
            // A null array is passed through as null rectangles along with removePrevious, instead
            // of being rejected.
            if (areas == null)
                highlightsCommand = new ArbitraryHighlightsCommand(null, highlightColor, removePrevious);
            else
            {
                //The border of the highlight rect is to draw the highlight in the middle of the 
                //target window. Decreasing the size of the highlight and drawing it over the window
                //edges guarantees the highlight will be completely drawn.
                const int BORDER = 2;
                // Each rectangle is moved in by BORDER on every side. For example, a 100x50 area
                // at (10,20) becomes 96x46 at (12,22).
                AtomRect[] rects = new AtomRect[areas.Length];
                for (int i = 0; i < areas.Length; ++i)
                {
                    AtomRect rect = new AtomRect(areas[i]);
                    rect.Height -= BORDER * 2;
                    rect.Width -= BORDER * 2;
                    rect.X += BORDER;
                    rect.Y += BORDER;
                    rects[i] = rect;
                }

                highlightsCommand = new ArbitraryHighlightsCommand(rects, highlightColor, removePrevious);
            }

            AtomCommander.SendCommandAsync(highlightsCommand);
            return true;
        }

        /// <summary>
        /// The percentage is passed to the command unchanged; no range is checked here.
        /// </summary>
        public bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor)
        {
            if (AtomCommander == null)
                return false;

            PendingSelectionCommand pendingHighlight = new PendingSelectionCommand(item.ExternalId, percentage, highlightColor);
            AtomCommander.SendCommandAsync(pendingHighlight);
            return true;
        }
        #endregion 

        /// <summary>
        /// Forwards the key and switch to the input commander without checking them.
        /// </summary>
        public bool SetHotkey(string key, HotkeySwitch hotkeySwitch)
        {
            if (InputCommander == null)
                return false;

            InputCommander.ChangeHotKey(key, hotkeySwitch);
            return true;
        }

    }
}
