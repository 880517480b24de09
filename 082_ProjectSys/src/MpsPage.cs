using DataManager;

namespace ProjectSys
{
    /// <summary>
    /// The record of one page of a project. The page's atoms are kept in its first stream, as
    /// the page writes them (PelteMex.Atom.Page.Save).
    /// </summary>
    public class MpsPage : DataRecord
    {
        public const int PageObjectTypeID = 1030;

        public MpsPage()
        {
        }

        public MpsPage(string name) : base(name)
        {
        }

        public override int ObjectTypeID => PageObjectTypeID;

        /// <summary>
        /// The first folder (project or plain folder) of the file that holds the page, searching
        /// from the root in the file's order; null when the page is in no file.
        /// </summary>
        public DataFolder FirstParent => FindParent(DataManager?.RootFolder, this);

        /// <summary>
        /// Gives the page the name and writes the store; false when it cannot be written.
        /// </summary>
        public bool Rename(string newName)
        {
            Name = newName;
            return DataManager != null && DataManager.Save();
        }

        /// <summary>
        /// Takes the page out of the folders that hold it, puts it last in the folder and writes the
        /// store; false when there is no folder or the store cannot be written.
        /// </summary>
        public bool MoveTo(DataFolder folder)
        {
            if (folder == null)
                return false;

            DataFolder parent;
            while ((parent = FirstParent) != null)
                parent.Records.Remove(this);
            folder.Add(this);
            return DataManager != null && DataManager.Save();
        }

        private static DataFolder FindParent(DataFolder folder, DataRecord record)
        {
            if (folder == null)
                return null;

            foreach (DataRecord child in folder)
            {
                if (child == record)
                    return folder;
                DataFolder found = FindParent(child as DataFolder, record);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
