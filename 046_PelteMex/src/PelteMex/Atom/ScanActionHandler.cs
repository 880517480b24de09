namespace PelteMex.Atom
{
    /// <summary>
    /// Reports the scan menu action the user picked.
    /// </summary>
    public delegate void ScanActionHandler(InputMethodScanning.ScanAction action);
}
