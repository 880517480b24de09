/*
 * Builds a project file with MpsManager: one page at the root, and a project with two pages and a
 * tags property. It then reopens the file and reads it back through ActivityTreeNodeBuilder. Next
 * it moves the root page into that project through an MpsContext, places it before the first page,
 * and reopens the file read-only to check the new order. The file lives in the temp folder under a
 * unique name and is deleted in finally.
 */
using System;
using System.IO;
using System.Linq;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using ProjectSys;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// An activity as the activity manager lists and reorders it: the projects and pages saved to
    /// a project file come back as the activity's tree, and a page moved into another project
    /// lands at the front of its pages there, in the file.
    /// </summary>
    public class ActivityTreeTests
    {
        [Fact]
        public void SavedActivity_ListsItsPages_AndAMovedPageStaysMoved()
        {
            // Guid format "N" gives 32 hex digits without hyphens, so each run writes its own
            // file.
            string file = Path.Combine(Path.GetTempPath(), "activity " + Guid.NewGuid().ToString("N") + ".bpf");
            try
            {
                var manager = new MpsManager();
                Assert.True(manager.Open(file, FileAccess.ReadWrite));
                int homeId = manager.AddRecord(manager.RootProject, new MpsPage("Home"));
                var unit = new MpsProject("Unit 1");
                int unitId = manager.AddRecord(manager.RootProject, unit);
                manager.AddRecord(unit, new MpsPage("A"));
                manager.AddRecord(unit, new MpsPage("B"));
                unit.Properties[ContentPropertyList.Type.Tags] = "maths";
                // Only the project is saved after its tags are set; the pages went in through
                // AddRecord.
                Assert.True(unit.Save());
                manager.Close();

                var reopened = new MpsManager();
                Assert.True(reopened.Open(file, FileAccess.ReadWrite, copyComponents: true));
                var tree = new ActivityTreeNodeBuilder().BuildTree(reopened.RootProject, includeTags: true, includeThumbnails: true);
                Assert.Equal(new[] { "Home", "Unit 1" }, tree.Children.Select(n => n.Name));
                var unitNode = tree.Children[1];
                Assert.True(unitNode.IsFolder);
                Assert.Equal(unitId, unitNode.Id);
                Assert.Equal("maths", unitNode.Tags);
                // Thumbnails were requested, but the project node still has a null ThumbnailUrl.
                Assert.Null(unitNode.ThumbnailUrl);
                Assert.Equal(new[] { "A", "B" }, unitNode.Children.Select(n => n.Name));

                var context = new MpsContext(reopened);
                var home = context.GetPage(homeId);
                var targetFolder = context.GetProject(unitId);
                // Before the move, the first parent of Home is the root project.
                Assert.Same(reopened.RootProject, home.FirstParent);
                Assert.True(home.MoveTo(targetFolder));
                // With the project's first page as reference and forward: false, Home is placed
                // ahead of A.
                Assert.True(targetFolder.SetOrderOf(home, targetFolder.FirstPage(), forward: false));
                reopened.Close();

                var again = new MpsManager();
                Assert.True(again.Open(file, FileAccess.Read));
                var moved = new ActivityTreeNodeBuilder().BuildTree(again.RootProject, includeTags: false, includeThumbnails: false);
                // Home no longer sits at the root, so the root lists only Unit 1.
                Assert.Equal(new[] { "Unit 1" }, moved.Children.Select(n => n.Name));
                Assert.Equal(new[] { "Home", "A", "B" }, moved.Children[0].Children.Select(n => n.Name));
                // This time the tree is built without tags, so Tags is null even though "maths"
                // was saved.
                Assert.Null(moved.Children[0].Tags);
                again.Close();
            }
            finally
            {
                // Runs whether or not the asserts pass, so no temp file is left behind.
                File.Delete(file);
            }
        }
    }
}
