namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// What one update step of the script engine left: Continue when more steps wait to run now.
    /// </summary>
    public enum AseUpdateResult
    {
        Continue,
        Done
    }
}
