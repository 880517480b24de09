using DataManager;
using PelteMex.Rubicon.Images;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.ActivityBrowser
{
    /// <summary>
    /// Builds the tree from the records of the project file: a node for the project, and below it
    /// one for each of its pages, folders and sub-projects. Records that are neither page nor
    /// folder are left out.
    /// </summary>
    public class ActivityTreeNodeBuilder : IActivityTreeNodeBuilder
    {
        public ActivityTreeNode BuildTree(MpsProject project, bool includeTags, bool includeThumbnails)
        {
            return project == null ? null : BuildNode(project, includeTags, includeThumbnails);
        }

        private static ActivityTreeNode BuildNode(DataRecord record, bool includeTags, bool includeThumbnails)
        {
            var node = new ActivityTreeNode { Id = record.RecordID, Name = record.Name, IsFolder = record is DataFolder };

            if (record is MpsProject project)
            {
                if (includeTags)
                    node.Tags = project.Properties[ContentPropertyList.Type.Tags];
                if (includeThumbnails)
                    node.ThumbnailUrl = project.LoadThumbnailRaw().ToImageDataUrl();
            }

            if (record is DataFolder folder)
            {
                foreach (DataRecord child in folder)
                {
                    if (child is MpsPage || child is DataFolder)
                        node.Children.Add(BuildNode(child, includeTags, includeThumbnails));
                }
            }

            return node;
        }
    }
}
