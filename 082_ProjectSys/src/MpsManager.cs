using System.IO;
using DataManager;

namespace ProjectSys
{
    /// <summary>
    /// An open project file: its pages and the media it embeds. The store's root is the root
    /// project; pages lie in projects and plain folders, media records in the root project.
    /// </summary>
    public class MpsManager : DataManager.DataManager
    {
        public MpsManager()
        {
            MediaManager = new MpsMediaCacheManager(this);
        }

        public MpsMediaCacheManager MediaManager { get; }

        /// <summary>
        /// The top project of the file; null while no file is open.
        /// </summary>
        public MpsProject RootProject => RootFolder as MpsProject;

        /// <summary>
        /// Opens the project file as DataManager.Open does. copyComponents asks for the shared
        /// components the file uses to be copied in for editing; this build's files keep all they
        /// use within themselves, so there is nothing to copy.
        /// </summary>
        public bool Open(string fileName, FileAccess access, bool copyComponents)
        {
            return Open(fileName, access);
        }

        /// <summary>
        /// The first page in the order the file holds them, searching folders where they occur.
        /// Plain folders are always searched, sub-projects only when recurse is set. Null when
        /// there is none.
        /// </summary>
        public MpsPage FindFirstPage(bool recurse)
        {
            return FindFirstPage(RootProject, recurse);
        }

        /// <summary>
        /// The number of pages in the file, those of sub-projects included.
        /// </summary>
        public int GetTotalNumPages()
        {
            return CountPages(RootProject);
        }

        protected override DataRecord CreateRecord(int objectType)
        {
            switch (objectType)
            {
                case MpsProject.ProjectObjectTypeID:
                    return new MpsProject();

                case MpsPage.PageObjectTypeID:
                    return new MpsPage();

                case MediaDataRecord.MediaObjectTypeID:
                    return new MediaDataRecord();

                default:
                    return base.CreateRecord(objectType);
            }
        }

        protected override DataFolder CreateRootFolder(string name)
        {
            return new MpsProject(name);
        }

        private static MpsPage FindFirstPage(DataFolder folder, bool recurse)
        {
            if (folder == null)
                return null;

            foreach (DataRecord record in folder)
            {
                if (record is MpsPage page)
                    return page;

                if (record.ObjectTypeID == DataFolder.FolderObjectTypeID || (recurse && record is MpsProject))
                {
                    MpsPage found = FindFirstPage((DataFolder)record, recurse);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        private static int CountPages(DataFolder folder)
        {
            if (folder == null)
                return 0;

            int count = 0;
            foreach (DataRecord record in folder)
            {
                if (record is MpsPage)
                    count++;
                else if (record is DataFolder subFolder)
                    count += CountPages(subFolder);
            }
            return count;
        }
    }
}
