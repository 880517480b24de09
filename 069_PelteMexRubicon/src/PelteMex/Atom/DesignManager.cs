using System.Collections.Generic;
using PelteMex.AppManager;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// The design preferences shared by the windows in Design mode: the grid and the rulers, the
    /// tools and the clipboard of copied atoms.
    /// </summary>
    public partial class DesignManager
    {
        /// <summary>
        /// How far, in page units, a paste onto the page it was copied from is moved from the
        /// original when the grid does not snap; each further paste moves it as far again.
        /// </summary>
        public const int CopyPasteOffset = 10;

        public DesignManager()
        {
            ToolList.Add(new DesignTool(DesignToolType.Selector, DesignOpType.Selection, true));
            ToolList.Add(new DesignTool(DesignToolType.DynamicSelector, DesignOpType.DynamicSelection, true));
            ToolList.Add(new DesignTool(DesignToolType.RectArray, DesignOpType.RectArray, false));
            ToolList.Add(new DesignTool(DesignToolType.CircArray, DesignOpType.CircArray, false));
            ToolList.Add(new DesignTool(DesignToolType.Zoom, DesignOpType.Zoom, false));
            ToolList.Add(new DesignTool(DesignToolType.Pan, DesignOpType.Pan, false));
            ToolList.Add(new DesignTool(DesignToolType.ScanOrder, DesignOpType.ScanOrder, false));
        }

        public DesignToolList ToolList { get; } = new DesignToolList();

        /// <summary>
        /// The tool finished ops return to.
        /// </summary>
        public DesignToolType DefaultTool { get; set; } = DesignToolType.Selector;

        /// <summary>
        /// When set, picking a default tool makes it the DefaultTool.
        /// </summary>
        public bool RevertToSelectorTool { get; set; }

        public SelectionType SelectionType { get; set; }

        /// <summary>
        /// When set, moved and pasted atoms snap to the grid.
        /// </summary>
        public bool GridSnap { get; set; }

        /// <summary>
        /// Clones of the atoms last cut or copied.
        /// </summary>
        public List<ClipboardItem> ClipboardList { get; } = new List<ClipboardItem>();

        /// <summary>
        /// The style last copied with Copy Style; null before one is.
        /// </summary>
        public FontDescr ClipboardStyle { get; set; }

        public void ClipboardClear()
        {
            ClipboardList.Clear();
        }

        public bool ClipboardCanPaste()
        {
            return ClipboardList.Count > 0;
        }

        public bool GridVisible { get; set; }

        /// <summary>
        /// The grid spacing in page units.
        /// </summary>
        public int GridSize { get; set; }

        public bool RulersVisible { get; set; }

        public UnitType RulerUnitType { get; set; }
    }
}
