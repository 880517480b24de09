/*
 * Implements IAtlasPort for platforms without activity conversion. Each of its four members throws
 * NotImplementedException with a message naming the method called, so any use fails at once rather
 * than doing nothing quietly.
 */
using System;
using System.Collections.Generic;
using PelteMex.AppManager;
using ProjectSys;

namespace PelteMex.Rubicon.Rubicon
{
    public class NullAtlasPort : IAtlasPort
    {
        public void ConvertActivity(string file, IAppMngr appManager, MpsProject parentProject, ConvertActivityProgressHandler onProgress, ConvertActivityCompletionHandler onComplete)
        {
            throw new NotImplementedException("AtlasPort.ConvertActivity() was called on a platform that does not support activity conversion.");
        }

        public List<string> GetWarningKeys()
        {
            throw new NotImplementedException("AtlasPort.GetWarningKeys() was called on a platform that does not support activity conversion.");
        }

        public List<String> ListBoards(string file)
        {
            throw new NotImplementedException("AtlasPort.ListBoards() was called on a platform that does not support activity conversion.");
        }

        /// <summary>
        /// Cancel throws as well, so a caller cannot treat it as a harmless no-op on such a
        /// platform.
        /// </summary>
        public void Cancel()
        {
            throw new NotImplementedException("AtlasPort.Cancel() was called on a platform that does not support activity conversion.");
        }
    }
}
