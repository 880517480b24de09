/*
 * Defines one undoable edit that executes and inverts itself, persists, and tries merging with
 * another.
 */
namespace Snap.Core.DataModel
{
    public interface IEditOperation
    {
        string DescriptionKey { get; }
        void ExecuteAndInvert();
        void Persist();
        bool TryCombine(IEditOperation op, bool simulate = false);
    }
}
