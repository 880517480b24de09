using System.Collections.Generic;
using PelteMex.AppManager;
using ProjectSys;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Converts an activity file of another format into a project: the boards it holds are listed
    /// by ListBoards, and ConvertActivity reports its progress and at the end the path of the new
    /// project and a warning key (GetWarningKeys gives the keys met). Cancel stops a conversion.
    /// </summary>
    public interface IAtlasPort
    {
        void ConvertActivity(string file, IAppMngr appManager, MpsProject parentProject, ConvertActivityProgressHandler onProgress, ConvertActivityCompletionHandler onComplete);
        List<string> GetWarningKeys();
        List<string> ListBoards(string file);
        void Cancel();
    }
}
