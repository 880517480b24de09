using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Newtonsoft.Json;
using PropertyChanged;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Locale;

namespace Snap.Core.EntityModel
{
    #region Ignore Fody warnings

#pragma warning disable CSE0003

    #endregion

    /// <summary>
    /// Represents a group of scannable rects in a page layout
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ScanGroup : IPersistable
    {
        /// <summary>
        /// The id of this scan group
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// The scan group name. This is exposed to the end user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// What order in the scan list this scan group should appear.
        /// </summary>
        public int ScanOrder { get; set; }

        /// <summary>
        /// Specifies whether the scan should stay within a group after the last rect
        /// is hit, or if it should wrap around to the first group. E.g. if selection stays 
        /// inside the group then when the user hits the last rect in one group it will start scanning again from the 
        /// first rect in the same group - it will not progress to the next group.
        /// </summary>
        public bool StayInside { get; set; }

        /// <summary>
        /// (optional) A color associated with the ScanGroup
        /// </summary>
        public BritezaColor Color { get; set; }

        /// <summary>
        /// (optional) A text message or ssml (if supported by the text-to-speech system) that indicates 
        /// what this group is audibly (TTS)
        /// </summary>
        public string AudioCue { get; set; }

        /// <summary>
        /// (optional) A value that specifies whether or not to use the Audio Cue Recording, which in turn takes
        /// priority of the AudioCue value over the Text To Speech. Will play audio from <see cref="AudioCueRecording"/>
        /// when an audio cue is required.  If set to false or null and the AudioCue value is empty, will generate TTS from the
        /// GridPositions values i.e. Butotn 1, Button 2. Null is "Default" and will defer to the value of
        /// <see cref="EntityModel.PageLayout.UseAudioCueRecording"/>.
        /// </summary>
        public bool? UseAudioCueRecording { get; set; }

        /// <summary>
        /// Only one of this string and _gridPositions is current at a time: setting either one
        /// nulls the other, and the getter reads whichever is live.
        /// </summary>
        private string _serializedGridPositions;

        /// <summary>
        /// The grid positions associated with this scan group in serialized format. When changes to the SerializedGridPositions are
        /// detected, the GridPositions collection will become invalidated and reloaded.
        /// </summary>
        public string SerializedGridPositions
        {
            get
            {
                // Once GridPositions has been loaded, this re-serializes the live collection, so
                // edits made to its items reach the database on the next save.
                return GetSerializedGridPositions();
            }
            private set
            {
                // Ordinal equality skips the reset, so writing back the same text keeps an already
                // loaded GridPositions collection and any edits made to it.
                if (string.Equals(_serializedGridPositions, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetSerializedGridPositions(value);
            }
        }

        /// <summary>
        /// Id of the SoundRecording for the audio cue (if any)
        /// </summary>
        [Indexed]
        public int AudioCueRecordingId { get; set; }

        private IBritezaSound _audioCueRecording;

        /// <summary>
        /// A copy of a recording made by this user, played instead of an AudioCue if the 
        /// PageLayout.UseAudioCueRecording is true (for more information see 
        /// <see cref="UseAudioCueRecording"/> which further clarifies how this relates to 
        /// <see cref="PageLayout.UseAudioCueRecording"/>). If set, requires <see cref="AudioCueSoundMetadata"/> to also
        /// be set.
        /// </summary>
        [Ignore]
        public IBritezaSound AudioCueRecording
        {
            get
            {
                // The result is cached only when it is non-null. While the layout, page or page
                // set is missing, this returns null and tries again on the next read.
                return _audioCueRecording ?? (_audioCueRecording = PageLayout?.Page?.PageSet?.GetAudio(AudioCueRecordingId, AudioCueSoundMetadata));
            }
            set
            {
                if (Equals(_audioCueRecording, value))
                {
                    return;
                }

                // A newly assigned recording has no stored row yet, so the old id is cleared and
                // DoSave stores the recording and takes the new id.
                AudioCueRecordingId = 0;

                _audioCueRecording = value;

                // Metadata always follows the recording, and assigning null also clears the
                // serialized metadata column.
                AudioCueSoundMetadata = value?.Metadata;
            }
        }

        private SoundMetadata _audioCueSoundMetadata;

        /// <summary>
        /// Not a column. It is stored as JSON in SerializedAudioCueSoundMetadata.
        /// </summary>
        [Ignore]
        public SoundMetadata AudioCueSoundMetadata
        {
            get
            {
                // The field stays null after a failed or empty parse, so each read tries to
                // deserialize again.
                if (_audioCueSoundMetadata == null)
                {
                    // Inflating the metadata will fail if its invalid, ignore exceptions and return null if that's the case
                    try
                    {
                        if (!string.IsNullOrEmpty(SerializedAudioCueSoundMetadata))
                        {
                            _audioCueSoundMetadata = JsonConvert.DeserializeObject<SoundMetadata>(SerializedAudioCueSoundMetadata);
                        }
                    }
                    catch { }
                }

                return _audioCueSoundMetadata;
            }

            private set
            {
                if (object.Equals(_audioCueSoundMetadata, value))
                {
                    return;
                }

                _audioCueSoundMetadata = value;
                SerializedAudioCueSoundMetadata = _audioCueSoundMetadata != null ? JsonConvert.SerializeObject(_audioCueSoundMetadata) : null;
            }
        }

        public string SerializedAudioCueSoundMetadata { get; private set; }

        [ForeignKey(typeof(PageLayout))]
        public int PageLayoutId { get; private set; }

        [ManyToOne]
        public PageLayout PageLayout { get; private set; }

        private ObservableCollection<GridPosition> _gridPositions;

        [Ignore]
        public ObservableCollection<GridPosition> GridPositions
        {
            get
            {
                // No stored text gives an empty collection, which is then kept and re-serialized
                // on the next read.
                return _gridPositions ??
                       (_gridPositions = _serializedGridPositions == null
                           ? new ObservableCollection<GridPosition>()
                           : DeserializeGridPositions(_serializedGridPositions));
            }
            private set
            {
                if (object.Equals(_gridPositions, value))
                {
                    return;
                }

                _gridPositions = value;
                // Dropping the stash makes SerializedGridPositions rebuild from this collection on
                // its next read.
                _serializedGridPositions = null;
            }
        }

        public bool Save(bool bSaveChildren = true)
        {
            return PageLayout.Page?.PerformSaveTransaction(() => DoSave(bSaveChildren)) ?? false;
        }

        public bool Remove()
        {
            // A group that was never stored (Id 0) counts as removed without touching the
            // database.
            return Id == 0 || (PageLayout.Page?.PerformSaveTransaction(DoRemove) ?? false);
        }

        private bool DoSave(bool bSaveChildren)
        {
            // While the layout has no id, this group is not inserted here, and the result is the
            // layout's Save.
            if (PageLayout.Id == 0)
            {
                // Save the page layout first to get an ID (and to ensure the audio is saved)
                return PageLayout.Save();
            }

            PageLayoutId = PageLayout.Id;

            // Only a recording held in memory is saved. If it was never loaded,
            // AudioCueRecordingId stays as it is.
            if (_audioCueRecording != null)
            {
                var soundRecording = PageLayout.Page?.PageSet.SaveAudio(_audioCueRecording);
                if (soundRecording == null)
                {
                    return false;
                }

                _audioCueRecording = soundRecording;
                AudioCueRecordingId = soundRecording.Id;
            }

            if (Id == 0)
            {
                // An insert that reports zero rows is treated as a failed save.
                if (PageLayout.Page.PageSet.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                if (PageLayout.Page.PageSet.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }

            return true;
        }

        private bool DoRemove()
        {
            if (PageLayout.Page.PageSet.Execute(db => db.Delete(this) == 0))
            {
                return false;
            }

            // Id is cleared straight after the delete, so a later Save inserts a fresh row even if
            // removing the audio below fails.
            Id = 0;

            // Reading AudioCueRecording here may load it through PageLayout, which is why the ids
            // are only cleared afterwards.
            if (AudioCueRecordingId != 0 && !PageLayout.Page.PageSet.RemoveAudio(AudioCueRecording))
            {
                return false;
            }

            PageLayoutId = 0;
            AudioCueRecordingId = 0;

            return true;
        }

        /// <summary>
        /// Data deserialization and other database-related operations require a generic entity factory method.
        /// </summary>
        /// <returns>Newly instantiated ScanGroup</returns>
        public static ScanGroup Factory()
        {
            return new ScanGroup();
        }

        public void __InternalDeepCopy(ScanGroup toScanGroup, PageSet toPageSet = null)
        {
            CopyMonitor.PerformCopy(this, toScanGroup, context =>
            {
                context.Copy(nameof(Name));
                context.Copy(nameof(StayInside));
                context.Copy(nameof(ScanOrder));
                // A new colour is built from ARGB so the copy does not share the source's colour
                // instance.
                context.Set(nameof(Color), Color != null ? new BritezaColor(Color.ARGB) : null);

                context.Copy(nameof(AudioCue));
                // The copy gets its own recording, which DoSave stores later. The source's id and
                // metadata are not copied below because they describe the source's recording.
                context.Set(nameof(AudioCueRecording), AudioCueRecording?.DeepCopy());

                context.Copy(nameof(UseAudioCueRecording));

                context.DontCopy(nameof(AudioCueRecordingId));
                context.DontCopy(nameof(AudioCueSoundMetadata));
                context.DontCopy(nameof(SerializedAudioCueSoundMetadata));

                // The copy is a new row with no layout. The owner attaches it through
                // __InternalSetPageLayout.
                context.DontCopy(nameof(Id));

                context.DontCopy(nameof(PageLayout));
                context.DontCopy(nameof(PageLayoutId));

                // Positions travel as serialized text, read from the source's live collection, so
                // the copy builds its own GridPositions instead of sharing items.
                context.Copy(nameof(SerializedGridPositions));
                context.DontCopy(nameof(GridPositions));
            });
        }

        public void __InternalSetPageLayout(PageLayout pageLayout)
        {
            PageLayout = pageLayout;
        }

        public ScanGroup DeepCopy(PageSet toPageSet = null)
        {
            var scanGroup = new ScanGroup();
            __InternalDeepCopy(scanGroup, toPageSet);

            return scanGroup;
        }

        /// <summary>
        /// Returns the AudioCue for this ScanGroup.
        /// </summary>
        /// <param name="index">The index of the group</param>
        /// <param name="localizationCulture">The localization culture</param>
        /// <returns></returns>
        public string GetAudioCue(int index, CultureInfo localizationCulture)
        {
            // Fallback to the group display name if empty
            return string.IsNullOrEmpty(AudioCue) 
                // return localized format string. e.g. "Pair 1"
                ? GetDisplayText(index, localizationCulture) 
                : AudioCue;
        }

        /// <summary>
        /// Returns a text string that represents the group. Used when no AudioCue is provided
        /// </summary>
        /// <param name="groupIndex">The 0-index of the group</param>
        /// <param name="localizationCulture">The localization culture</param>
        /// <returns></returns>
        public string GetDisplayText(int groupIndex, CultureInfo localizationCulture = null)
        {
            // Use neutral culture if none is provided
            localizationCulture = localizationCulture ?? Strings.Culture;

            // Format: Pair {0}
            return
                string.Format(Localizer.Instance.Localize("ScanGroupNameFormat", localizationCulture),
                    groupIndex + 1);
        }

        /// <summary>
        /// Returns the serialized form of the <see cref="GridPositions"/> collection if it has been loaded,
        /// otherwise the stashed <see cref="SerializedGridPositions"/>.
        /// </summary>
        private string GetSerializedGridPositions()
        {
            if (_gridPositions == null)
            {
                return _serializedGridPositions;
            }

            return SerializeGridPositions(_gridPositions);
        }

        /// <summary>
        /// Stashes the serialized grid positions provided in SerializedGridPositions property
        /// </summary>
        /// <param name="serializedGridPositions"></param>
        private void SetSerializedGridPositions(string serializedGridPositions)
        {
            _serializedGridPositions = serializedGridPositions;
            _gridPositions = null;
        }

        private static ObservableCollection<GridPosition> DeserializeGridPositions(string gridPositions)
        {
            return JsonConvert.DeserializeObject<ObservableCollection<GridPosition>>(gridPositions);
        }

        private static string SerializeGridPositions(IReadOnlyCollection<GridPosition> gridPositions)
        {
            return gridPositions == null ? null : JsonConvert.SerializeObject(gridPositions);
        }

        /// <summary>
        /// Validates whether audio cue recording is usable.
        /// </summary>
        [Ignore]
        public bool IsAudioCueRecordingUsable => UseAudioCueRecording == true && AudioCueRecording != null;
    }
}
