using System.Collections;
using System.Collections.Generic;
using PelteMex.AseCore.Engine;

namespace ProjectSys
{
    /// <summary>
    /// A running project as its atoms and scripts see it: the project manager and its media.
    /// Enumerating it gives the script contexts running in the project.
    /// </summary>
    public class MpsContext : IEnumerable<AseContext>
    {
        private readonly MpsManager _manager;

        /// <summary>
        /// A context of the project on the script engine. The state argument is not used by this
        /// build's context; the callers pass null.
        /// </summary>
        public MpsContext(MpsManager manager, AseEngine engine = null, object state = null)
        {
            _manager = manager;
        }

        public MpsMediaCacheManager MediaManager => _manager?.MediaManager;

        /// <summary>
        /// The top project of the file; null while none is open.
        /// </summary>
        public MpsProject RootProject => _manager?.RootProject;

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

        /// <summary>
        /// The record of the page with the ID, or null when the project has no such page.
        /// </summary>
        public MpsPage GetPage(int pageId)
        {
            return _manager?.GetRecord(pageId) as MpsPage;
        }

        /// <summary>
        /// The project with the ID, or null when the file has no such project.
        /// </summary>
        public MpsProject GetProject(int projectId)
        {
            return _manager?.GetRecord(projectId) as MpsProject;
        }

        /// <summary>
        /// Stops every running script of the project; none runs in this build (see IsRunning).
        /// </summary>
        public void StopAll()
        {
        }

        /// <summary>
        /// Writes the persistent variables of the project's scripts to the project. Without a
        /// script interpreter the scripts hold no variables, so there is nothing to write.
        /// </summary>
        public void SaveAllPersistentVariables()
        {
        }

        /// <summary>
        /// The script contexts running in the project. No script interpreter is part of this build,
        /// so no script runs (see IsRunning) and there are none.
        /// </summary>
        public IEnumerator<AseContext> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
