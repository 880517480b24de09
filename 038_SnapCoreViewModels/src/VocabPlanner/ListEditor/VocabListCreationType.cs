/*
 * How a vocab list is created; None is the zero default.
 */
namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public enum VocabListCreationType
    {
        None,
        Empty,
        LocalImport
    }
}
