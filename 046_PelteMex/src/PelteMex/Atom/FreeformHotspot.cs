namespace PelteMex.Atom
{
    /// <summary>
    /// A freeform area that is selected like a freeform button; it is drawn as one, its outline
    /// filled only where a background colour is set.
    /// </summary>
    public class FreeformHotspot : FreeformButton
    {
        public FreeformHotspot(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public override string FriendlyObjectName => "Freeform Hotspot";
    }
}
