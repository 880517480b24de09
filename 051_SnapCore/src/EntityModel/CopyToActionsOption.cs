/*
 * Chooses whether copied actions replace or add to the target's.
 */
namespace Snap.Core.EntityModel
{
    public enum CopyToActionsOption
    {
        Replace,
        Add
    }
}
