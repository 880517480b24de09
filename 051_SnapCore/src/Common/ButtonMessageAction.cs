namespace Snap.Core.Common
{
    /// <summary>
    /// What a button does with its message: the automatic choice, or speak it.
    /// </summary>
    public enum ButtonMessageAction
    {
        Automatic,
        Speak
    }
}
