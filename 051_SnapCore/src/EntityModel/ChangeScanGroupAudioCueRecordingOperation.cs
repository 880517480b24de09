/*
 * An undoable edit that replaces a scan group's audio cue recording. The field always holds the
 * recording that is not applied at the moment. Each ExecuteAndInvert swaps that field with the
 * group's recording and raises ScanGroupsUpdated, so repeated calls switch between the new and the
 * old recording. Persist saves the group and then passes the unapplied recording to the page set
 * for removal.
 */
using System;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        private class ChangeScanGroupAudioCueRecordingOperation : DataModel.IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            private Common.IBritezaSound _audioCueRecording;

            public ChangeScanGroupAudioCueRecordingOperation(
                PageLayout pageLayout,
                ScanGroup scanGroup,
                Common.IBritezaSound newRecording,
                string descriptionKey)
            {
                // Validate the arguments
                if (!pageLayout.ScanGroups.Contains(scanGroup)) throw new ArgumentException();

                _pageLayout = pageLayout;
                _audioCueRecording = newRecording;
                _scanGroup = scanGroup;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                var temp = _scanGroup.AudioCueRecording;
                _scanGroup.AudioCueRecording = _audioCueRecording;
                _audioCueRecording = temp;

                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            public void Persist()
            {
                // The group is saved before RemoveAudio is called. At that point the field holds
                // the recording that was swapped out, which is the old one after execute or the
                // new one after undo.
                _scanGroup.Save(true);

                // remove the old audio cue recordings that no longer reference a scan group
                _scanGroup.PageLayout.Page.PageSet.RemoveAudio(_audioCueRecording);
            }

            public bool TryCombine(DataModel.IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
    }
}
