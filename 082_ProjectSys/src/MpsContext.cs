using PelteMex.AseCore.Engine;

namespace ProjectSys
{
    /// <summary>
    /// A running project as its atoms and scripts see it: the project manager and its media.
    /// </summary>
    public class MpsContext
    {
        private readonly MpsManager _manager;

        public MpsContext(MpsManager manager)
        {
            _manager = manager;
        }

        public MpsMediaCacheManager MediaManager => _manager?.MediaManager;

        /// <summary>
        /// Whether a script of the project is running. No script interpreter is part of this build
        /// (PelteMex.AseAtom.AseAtomEngine is a stand-in), so none ever is.
        /// </summary>
        public bool IsRunning => false;

        /// <summary>
        /// Runs one step of the project's scripts: Continue while more steps wait to run now.
        /// </summary>
        public AseUpdateResult Update()
        {
            return AseUpdateResult.Done;
        }
    }
}
