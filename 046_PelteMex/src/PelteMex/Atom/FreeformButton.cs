namespace PelteMex.Atom
{
    /// <summary>
    /// A button of free shape, drawn with the freeform tool.
    /// </summary>
    public partial class FreeformButton : Button
    {
        public FreeformButton(MainWindow mainWindow) : base(mainWindow)
        {
        }

        public override string FriendlyObjectName => "Freeform Button";
    }
}
