using PelteMex.AppManager;

namespace PelteMex.AseAtom
{
    /// <summary>
    /// The app's script engine for atoms. The app makes one and hands it to each project context;
    /// no script interpreter is part of this build.
    /// </summary>
    public class AseAtomEngine : PelteMex.AseCore.Engine.AseEngine
    {
        public AseAtomEngine()
        {
        }

        /// <summary>
        /// Made for the app that runs the scripts; with no interpreter in this build the app is not
        /// kept (the app manager passes null).
        /// </summary>
        public AseAtomEngine(IAppMngr appMngr)
            : this()
        {
        }
    }
}
