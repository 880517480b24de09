/*
 * An undoable edit of a scan group's nullable UseAudioCueRecording setting. The field holds the
 * value that is not applied at the moment. Each ExecuteAndInvert swaps it with the group's value
 * and raises ScanGroupsUpdated, so a second call restores the original value. Persist saves the
 * group.
 */
using System;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        private class ChangeScanGroupUseAudioCueRecordingOperation : DataModel.IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            /// <summary>
            /// Null is swapped just like true or false. For example, setting true over an old null
            /// leaves null in this field after the first call.
            /// </summary>
            private bool? _useAudioCueRecording;

            public ChangeScanGroupUseAudioCueRecordingOperation(
                                PageLayout pageLayout,
                                ScanGroup scanGroup,
                                bool? newUseRecording,
                                string descriptionKey)
            {
                // Validate the arguments
                if (!pageLayout.ScanGroups.Contains(scanGroup)) throw new ArgumentException();

                _pageLayout = pageLayout;
                _useAudioCueRecording = newUseRecording;
                _scanGroup = scanGroup;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                var temp = _scanGroup.UseAudioCueRecording;
                _scanGroup.UseAudioCueRecording = _useAudioCueRecording;
                _useAudioCueRecording = temp;

                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            public void Persist()
            {
                _scanGroup.Save(true);
            }

            public bool TryCombine(DataModel.IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
    }
}
