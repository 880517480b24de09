using System.Collections.Generic;

namespace Common.NetStandard
{
    /// <summary>
    /// The full names of files opened lately, the most recent first.
    /// </summary>
    public class RecentFileList : List<string>
    {
    }
}
