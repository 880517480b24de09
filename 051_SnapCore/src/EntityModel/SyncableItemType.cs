/*
 * Lists six syncable item kinds, with SnapPageSet first at 0.
 */
namespace Snap.Core.EntityModel
{
    public enum SyncableItemType
    {
        SnapPageSet,
        Page,
        PageSetProperties,
        ButtonUsageBlock,
        Whiteboard,
        VocabList,
    }
}
