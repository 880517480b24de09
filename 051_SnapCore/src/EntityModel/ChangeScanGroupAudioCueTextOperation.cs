/*
 * Part of the edit that changes a scan group's audio cue text. TryCombine returns false for any
 * other edit, so no edit is merged into it.
 */
namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        private partial class ChangeScanGroupAudioCueTextOperation : DataModel.IEditOperation
        {
            public bool TryCombine(DataModel.IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
    }
}
