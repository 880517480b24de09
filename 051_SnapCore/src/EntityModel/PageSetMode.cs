/*
 * Lists page set modes; Use is 0, the default, while None is 5.
 */
namespace Snap.Core.EntityModel
{
    public enum PageSetMode
    {
        Use,
        Edit,
        Search,
        CopyTo,
        VocabPlannerEdit,
        None,
        CopyFrom,
    }
}
