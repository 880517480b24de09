namespace PelteMex.AseAtom
{
    /// <summary>
    /// The app's script engine for atoms. The app makes one and hands it to each project context;
    /// no script interpreter is part of this build.
    /// </summary>
    public class AseAtomEngine : PelteMex.AseCore.Engine.AseEngine
    {
    }
}
