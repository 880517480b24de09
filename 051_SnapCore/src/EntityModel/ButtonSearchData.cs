/*
 * Holds the flat data of one button found by a search, plus the id, name and serialized symbol
 * person colors of the page that owns it, as plain settable properties with no behavior.
 */
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Flat data for a button found by a search, together with its owner page
    /// </summary>
    public class ButtonSearchData
    {
        public int ButtonId { get; set; }

        public BritezaColor BorderColor { get; set; }

        public string Label { get; set; }

        public float BorderWidth { get; set; }

        public ButtonCommandFlags CommandFlags { get; set; }

        public int PageSetImageId { get; set; }

        public int LibrarySymbolId { get; set; }

        public int SymbolColorDataId { get; set; }

        /// <summary>
        /// Nullable, so a result may carry no layout.
        /// </summary>
        public SmartSymLayout? ButtonLayout { get; set; }

        public int ElementReferenceId { get; set; }

        public BritezaColor BackgroundColor { get; set; }

        public BritezaColor LabelColor { get; set; }

        /// <summary>
        /// Identifies the owning page, not the button.
        /// </summary>
        public int PageId { get; set; }

        public string PageName { get; set; }

        public string PageSerializedSymbolPersonColors { get; set; }
    }
}
