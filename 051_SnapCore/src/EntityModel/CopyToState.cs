/*
 * Marks whether a copy-to target is still pending or already copied.
 */
namespace Snap.Core.EntityModel
{
    public enum CopyToState
    {
        ReadyToCopy,
        Copied
    }
}
