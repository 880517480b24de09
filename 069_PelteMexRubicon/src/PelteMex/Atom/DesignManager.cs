using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// The design preferences shared by the windows in Design mode: the grid and the rulers.
    /// </summary>
    public class DesignManager
    {
        public bool GridVisible { get; set; }

        /// <summary>
        /// The grid spacing in page units.
        /// </summary>
        public int GridSize { get; set; }

        public bool RulersVisible { get; set; }

        public UnitType RulerUnitType { get; set; }
    }
}
