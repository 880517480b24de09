/*
 * Defines Save, which includes children unless told otherwise, and Remove, both returning bool.
 */
namespace Snap.Core.DataModel
{
    public interface IPersistable
    {
        bool Save(bool saveChildren = true);
        bool Remove();
    }
}
