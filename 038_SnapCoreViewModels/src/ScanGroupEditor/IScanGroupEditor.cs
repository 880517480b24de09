/*
 * Editing contract for scan groups that exposes the groups as a read-only observable collection,
 * along with the current group, the current tool and a labels view model. Groups change only
 * through its methods, which select, create, delete or recolor a group and edit its stay-in flag,
 * audio cue and grid positions.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Snap.Core.ViewModels.ScanGroupEditor
{
    public interface IScanGroupEditor
    {
        CultureInfo ScanGroupLocalizationCulture { get; }

        ReadOnlyObservableCollection<ScanGroup> ScanGroups { get; }

        ScanGroup CurrentGroup { get; }

        ScanGroupEditorTool CurrentTool { get; }
        ScanGroupEditorToolsLabelViewModel ToolsLabelViewModel { get; }

        void SelectGroup(ScanGroup groupToSelect);

        void SelectTool(ScanGroupEditorTool toolToSelect);

        void CreateGroup(BritezaColor color);

        void DeleteGroup(ScanGroup groupToDelete);

        void ChangeGroupColor(ScanGroup group, BritezaColor newColor);

        void ToggleStayInGroup(ScanGroup group);

        void ChangeGroupAudioCueText(ScanGroup group, string newAudioCueText);

        void ChangeGroupAudioCueSound(ScanGroup group, IBritezaSound newAudioCueRecording);

        /// <summary>
        /// The flag is nullable, so null is a third state distinct from true and false.
        /// </summary>
        void ChangeGroupUseAudioCueRecording(ScanGroup group, bool? useAudioCueRecording);

        void AddGridPosition(ScanGroup group, GridPosition gridPosition);

        void RemoveGridPosition(ScanGroup group, GridPosition gridPosition);
    }
}
