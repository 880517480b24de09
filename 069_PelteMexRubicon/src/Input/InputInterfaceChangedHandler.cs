namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Raised when another input interface takes the input (or the app's own takes it back).
    /// </summary>
    public delegate void InputInterfaceChangedHandler();
}
