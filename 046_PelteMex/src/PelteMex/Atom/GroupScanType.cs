namespace PelteMex.Atom
{
    /// <summary>
    /// How the scanning input method walks an atom's children: in the standard row/column
    /// pattern, or in the custom order the designer gave them (linear, by ScanOrder).
    /// </summary>
    public enum GroupScanType
    {
        Standard = 0,
        Custom
    }
}
