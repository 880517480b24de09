using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The device context one atom is drawn through, apart from its main window: text is measured
    /// through the given service.
    /// </summary>
    public class AtomDrawDC : AtomDC
    {
        public AtomDrawDC(Atom.Atom owner, ITextMeasurementService textMeasurementService) : base(textMeasurementService)
        {
            Owner = owner;
        }

        /// <summary>
        /// The atom drawn.
        /// </summary>
        public Atom.Atom Owner { get; }
    }
}
