namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// What takes the text typed on the on-screen keyboard.
    /// </summary>
    public interface IOnScreenKeyboardInputReceiver
    {
    }
}
