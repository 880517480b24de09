/*
 * Round-trips project files through MpsManager. The first test opens a page by record id through a
 * MainWindow, adds a button holding a label, and saves the page. It then closes the manager,
 * reopens the file read-only in a new manager, and checks the atom tree. The second test embeds a
 * small media file, saves the root project, and reads the bytes back through the reference name.
 * Each test writes to uniquely named temp files and deletes them in finally, even when an assert
 * fails.
 */
using System;
using System.Drawing;
using System.IO;
using PelteMex.Atom;
using ProjectSys;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// A project file as the Atlas player and designer use it: a page of atoms saved through the
    /// project manager opens again, in a new manager, with those atoms.
    /// </summary>
    public class ProjectFileTests
    {
        [Fact]
        public void SavedPageOfAtoms_OpensAgainWithThoseAtoms()
        {
            // The "N" format gives the Guid as 32 hex digits without dashes, so every run writes a
            // file of its own.
            string file = Path.Combine(Path.GetTempPath(), "atlas engine " + Guid.NewGuid().ToString("N") + ".bpf");
            try
            {
                var manager = new MpsManager();
                // Open must succeed on a path that does not exist yet.
                Assert.True(manager.Open(file, FileAccess.ReadWrite));
                // The returned record id is the key used later to open the page, and it must
                // survive saving and reopening.
                int pageId = manager.AddRecord(manager.RootProject, new MpsPage("Home"));

                // The window is built with no host, and it reaches the project only through
                // ProjectContext.
                var window = new MainWindow(null, null) { ProjectContext = new MpsContext(manager) };
                var page = window.PageOpen(pageId);
                var button = new Button(window) { Name = "hello", UniqueId = "b1", BoundingBox = new Rectangle(10, 20, 100, 50) };
                page.AddChild(button);
                button.AddChild(new Label(window) { Name = "caption", UniqueId = "l1", BoundingBox = new Rectangle(2, 3, 90, 20) });
                page.IsDirty = true;
                // Save must succeed, and the next assert shows that it clears IsDirty.
                Assert.True(page.Save());
                Assert.False(page.IsDirty);
                // The first manager is closed before the second one opens the file, so the
                // reopened data comes from disk.
                manager.Close();

                var reopened = new MpsManager();
                Assert.True(reopened.Open(file, FileAccess.Read));
                Assert.Equal(1, reopened.GetTotalNumPages());
                var firstPage = reopened.FindFirstPage(true);
                Assert.Equal(pageId, firstPage.RecordID);

                var window2 = new MainWindow(null, null) { ProjectContext = new MpsContext(reopened) };
                var opened = window2.PageOpen(firstPage.RecordID);
                // PageOpen also makes the returned page the window's CurrentPage.
                Assert.Same(opened, window2.CurrentPage);
                // Assert.Single requires exactly one child, and IsType requires it to be a Button
                // rather than a subclass.
                var openedButton = Assert.IsType<Button>(Assert.Single(opened.Children));
                Assert.Equal("hello", openedButton.Name);
                Assert.Equal("b1", openedButton.UniqueId);
                Assert.Equal(new Rectangle(10, 20, 100, 50), openedButton.BoundingBox);
                var openedLabel = Assert.IsType<Label>(Assert.Single(openedButton.Children));
                Assert.Equal("caption", openedLabel.Name);
                Assert.Equal(new Rectangle(2, 3, 90, 20), openedLabel.BoundingBox);
                reopened.Close();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EmbeddedMedia_SavedAndReopened_GivesItsDataBackByReferenceName()
        {
            string id = Guid.NewGuid().ToString("N");
            string file = Path.Combine(Path.GetTempPath(), "atlas engine " + id + ".bpf");
            string media = Path.Combine(Path.GetTempPath(), "chime " + id + ".wav");
            try
            {
                File.WriteAllBytes(media, new byte[] { 1, 2, 3, 4 });
                var manager = new MpsManager();
                Assert.True(manager.Open(file, FileAccess.ReadWrite));
                manager.AddRecord(manager.RootProject, new MpsPage("Home"));
                // CreateEmbeddedLink returns the reference name that is the only handle used to
                // find the media after reopening.
                string refName = manager.MediaManager.CreateEmbeddedLink(media, null, EmbeddingLinkCreateOptions.None);
                // The embedded link is persisted by saving the root project; no page is opened or
                // saved here.
                Assert.True(manager.RootProject.Save());
                manager.Close();

                var reopened = new MpsManager();
                Assert.True(reopened.Open(file, FileAccess.Read));
                // GetRecordByRefName gives back the stored file name, which is the source's name
                // without its temp directory.
                Assert.NotNull(reopened.MediaManager.GetRecordByRefName(refName, out string fileName));
                Assert.Equal("chime " + id + ".wav", fileName);
                // The media data is read by that file name and must equal the four bytes written
                // above.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, reopened.MediaManager.GetMediaData(fileName));
                Assert.Equal(1, reopened.GetTotalNumPages());
                Assert.Equal("Home", reopened.FindFirstPage(true).Name);
                reopened.Close();
            }
            finally
            {
                File.Delete(file);
                File.Delete(media);
            }
        }
    }
}
