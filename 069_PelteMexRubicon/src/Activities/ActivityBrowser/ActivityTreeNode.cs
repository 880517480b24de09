using System.Collections.Generic;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.ActivityBrowser
{
    /// <summary>
    /// One project, folder or page of an activity as its browser lists them, by record ID.
    /// Folders hold their records as children, in the order the file keeps them. Tags and the
    /// thumbnail (a PNG data URL) are those of a project, when asked for.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityTreeNode
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsFolder { get; set; }
        public string Tags { get; set; }
        public string ThumbnailUrl { get; set; }
        public List<ActivityTreeNode> Children { get; } = new List<ActivityTreeNode>();
    }
}
