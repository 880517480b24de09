using ProjectSys;

namespace PelteMex.Rubicon.Activities.ActivityBrowser
{
    /// <summary>
    /// Builds the tree of a project's folders and pages.
    /// </summary>
    public interface IActivityTreeNodeBuilder
    {
        ActivityTreeNode BuildTree(MpsProject project, bool includeTags, bool includeThumbnails);
    }
}
