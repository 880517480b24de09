namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// The script engine the project contexts run their scripts on. No script interpreter is part
    /// of this build.
    /// </summary>
    public class AseEngine
    {
    }
}
