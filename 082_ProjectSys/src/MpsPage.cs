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
    }
}
