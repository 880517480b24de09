namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// What interrupted a script context; None when nothing did.
    /// </summary>
    public enum AseInterruptType
    {
        None
    }
}
