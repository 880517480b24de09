using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using MvvmCross.Binding.Extensions;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.ScanGroupEditor;

/// <summary>
///     Provides the view model for creating and editing scan groups.
/// </summary>
public sealed class ScanGroupEditorViewModel : SnapViewModelBase, IScanGroupEditor, IDisposable
{
    /// <summary>
    ///     Provides the page layout binding description.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorViewModel, PageLayout>
        PageLayoutBindingDescription = new()
        {
            { vm => vm.ScanGroups, m => m.ScanGroups }
        };

    /// <summary>
    ///     Stores the page layout binding context.
    /// </summary>
    private SimpleOneWayBindingContext<ScanGroupEditorViewModel, PageLayout> _pageLayoutBinding;

    /// <summary>
    ///     Stores the scan group editor editing context.
    /// </summary>
    private IEditingContext _scanGroupEditingContext;

    /// <summary>
    ///     Stores the scan group editor tools label view model.
    /// </summary>
    private ScanGroupEditorToolsLabelViewModel _toolsLabelViewModel;

    /// <summary>
    ///     Stores the scan groups.
    /// </summary>
    private ReadOnlyObservableCollection<ScanGroup> _scanGroups;

    /// <summary>
    ///     Stores the current group.
    /// </summary>
    private ScanGroup _currentGroup;

    /// <summary>
    ///     Stores the current tool.
    /// </summary>
    private ScanGroupEditorTool _currentTool;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ScanGroupEditorViewModel" /> class.
    /// </summary>
    /// <param name="pageSetViewModel">View model page set to edit.</param>
    /// <param name="layout">The snap layout manager.</param>
    /// <param name="onDoneAction">Provides the action to perform when done.</param>
    public ScanGroupEditorViewModel(PageSetViewModel pageSetViewModel, ISnapLayout layout, Action onDoneAction)
    {
        PageSetViewModel = pageSetViewModel;
        // The page layout is captured once from the current page. A missing link anywhere in the
        // chain throws ArgumentNullException.
        PageLayout = PageSetViewModel?.PagesViewModel?.CurrentPageViewModel?.PageLayout;
        SnapLayout = layout;

        if (PageLayout == null)
        {
            throw new ArgumentNullException(nameof(pageSetViewModel),
                "pageSetViewModel must contain a valid CurrentPageViewModel with a PageLayout");
        }

        if (SnapLayout == null)
        {
            throw new ArgumentNullException(nameof(layout));
        }

        // Every edit method below adds its operation to this context, so each change is recorded
        // as an undoable edit.
        ScanGroupEditingContext = new EditingContext(100, 100);

        // This binding keeps ScanGroups in step with the page layout. It is created before the
        // child view models so they find the collection already set when they bind to this editor.
        _pageLayoutBinding = new SimpleOneWayBindingContext<ScanGroupEditorViewModel, PageLayout>(this,
            PageLayout,
            PageLayoutBindingDescription);

        ScanGroupEditorPageSetViewModel =
            new ScanGroupEditorPageSetViewModel(this, SnapLayout, PageSetViewModel);
        PropertiesViewModel = new ScanGroupEditorPropertiesViewModel(this);
        // The lambda reads ToolsViewModel only when the toggle command runs, after this
        // constructor has assigned it. With no panel it opens one, otherwise it closes it.
        ToolsViewModel = new ScanGroupEditorToolsViewModel(this, PageSetViewModel, () =>
        {
            if (ToolsLabelViewModel == null)
            {
                ToolsLabelViewModel = new ScanGroupEditorToolsLabelViewModel(ToolsViewModel);
            }
            else
            {
                HideToolsLabelPanel();
            }
        });
        // The top bar is created last and only binds to CurrentGroup and ScanGroups.
        TopBarViewModel = new ScanGroupEditorTopBarViewModel(this, onDoneAction);
    }

    /// <summary>
    ///     Gets the page set view model that includes the edited page layout.
    /// </summary>
    public PageSetViewModel PageSetViewModel { get; }

    /// <summary>
    ///     Provides the scan group editor for editing scan groups in the page grid
    /// </summary>
    public ScanGroupEditorPageSetViewModel ScanGroupEditorPageSetViewModel { get; }

    /// <summary>
    ///     Provides the properties view model for this scan group editor.
    /// </summary>
    public ScanGroupEditorPropertiesViewModel PropertiesViewModel { get; }

    /// <summary>
    ///     Provides the tools view model for this scan group editor.
    /// </summary>
    public ScanGroupEditorToolsViewModel ToolsViewModel { get; }

    /// <summary>
    ///     Provides the top bar view model for this scan group editor.
    /// </summary>
    public ScanGroupEditorTopBarViewModel TopBarViewModel { get; }

    /// <summary>
    ///     Gets the layout manager for this scan group editor.
    /// </summary>
    public ISnapLayout SnapLayout { get; }

    /// <summary>
    ///     Gets the page layout containing the scan groups.
    /// </summary>
    public PageLayout PageLayout { get; }

    #region Data Bindings

    /// <summary>
    ///     Gets or sets the scan group editting context.
    /// </summary>
    public IEditingContext ScanGroupEditingContext
    {
        get => _scanGroupEditingContext;
        private set
        {
            if (Equals(_scanGroupEditingContext, value))
            {
                return;
            }

            _scanGroupEditingContext = value;
            RaisePropertyChanged(() => ScanGroupEditingContext);
        }
    }

    /// <summary>
    ///     Gets or sets the tools label view model.
    /// </summary>
    public ScanGroupEditorToolsLabelViewModel ToolsLabelViewModel
    {
        get => _toolsLabelViewModel;
        private set
        {
            if (Equals(_toolsLabelViewModel, value))
            {
                return;
            }

            _toolsLabelViewModel = value;
            RaisePropertyChanged(() => ToolsLabelViewModel);
        }
    }

    /// <summary>
    ///     Gets the localization culture.
    /// </summary>
    public CultureInfo ScanGroupLocalizationCulture => PageLayout?.Page?.LanguageModel?.CultureInfo;

    #endregion

    #region IScanGroupEditor

    /// <summary>
    ///     Gets the scan groups model.
    /// </summary>
    public ReadOnlyObservableCollection<ScanGroup> ScanGroups
    {
        get => _scanGroups;
        set
        {
            if (Equals(_scanGroups, value))
            {
                return;
            }

            _scanGroups = value;
            RaisePropertyChanged(() => ScanGroups);
        }
    }

    /// <summary>
    ///     Gets the current group.
    /// </summary>
    public ScanGroup CurrentGroup
    {
        get => _currentGroup;
        private set
        {
            if (Equals(_currentGroup, value))
            {
                return;
            }

            _currentGroup = value;
            RaisePropertyChanged(() => CurrentGroup);
        }
    }

    /// <summary>
    ///     Gets the current tool.
    /// </summary>
    public ScanGroupEditorTool CurrentTool
    {
        get => _currentTool;
        private set
        {
            if (_currentTool == value)
            {
                return;
            }

            _currentTool = value;
            RaisePropertyChanged(() => CurrentTool);
        }
    }

    /// <summary>
    ///     Selects a scan group.
    /// </summary>
    /// <param name="groupToSelect">Provides the group to select.</param>
    public void SelectGroup(ScanGroup groupToSelect)
    {
        CurrentGroup = groupToSelect;
    }

    /// <summary>
    ///     Selects a scan group editor tool.
    /// </summary>
    /// <param name="toolToSelect">Provides the tool to select.</param>
    public void SelectTool(ScanGroupEditorTool toolToSelect)
    {
        CurrentTool = toolToSelect;
    }

    /// <summary>
    ///     Creates a new scan group with the specified color.
    /// </summary>
    /// <param name="color">Specifies the color to associate with the scan group.</param>
    public void CreateGroup(BritezaColor color)
    {
        IEditOperation addScanGroupOperation =
            PageLayout.FactoryAddScanGroupOperation(color, "PageLayoutAddScanGroupDescription");
        ScanGroupEditingContext.AddOperation(addScanGroupOperation, PageLayout.Page);

        // This assumes the add operation has already appended the new group to ScanGroups through
        // the page layout binding.
        SelectGroup(ScanGroups.Last());
    }

    /// <summary>
    ///     Deletes the specified group.
    /// </summary>
    /// <param name="groupToDelete">Specifies the group to delete.</param>
    public void DeleteGroup(ScanGroup groupToDelete)
    {
        // The position is taken before deletion, because afterwards the group is no longer in the
        // collection.
        int selectIndex = ScanGroups.GetPosition(groupToDelete);

        IEditOperation deleteScanGroupOperation =
            PageLayout.FactoryDeleteScanGroupOperation(groupToDelete, "PageLayoutDeleteScanGroupDescription");
        ScanGroupEditingContext.AddOperation(deleteScanGroupOperation, PageLayout.Page);

        // Reading the collection after the operation relies on the deletion already showing in
        // ScanGroups. If the deleted group was last, the selection moves back one. Example: with 3
        // groups, deleting index 2 leaves 2 groups, so index 1 is selected. Deleting index 1 also
        // selects index 1, which is now the former third group.
        if (ScanGroups.Count < selectIndex + 1)
        {
            --selectIndex;
        }

        // Deleting the only group gives index -1, so null is selected and the tools switch to
        // None.
        SelectGroup(ScanGroups.ElementAtOrDefault(selectIndex));
    }

    /// <summary>
    ///     Assigns the specified color to the provided scan group.
    /// </summary>
    /// <param name="group">Specifies the scan group to change the color of.</param>
    /// <param name="newColor">Provides the new color.</param>
    public void ChangeGroupColor(ScanGroup group, BritezaColor newColor)
    {
        IEditOperation changeScanGroupColorOperation =
            PageLayout.FactoryChangeScanGroupColorOperation(group,
                                                            newColor,
                                                            "PageSetChangeScanGroupColorOperationDescription");
        ScanGroupEditingContext.AddOperation(changeScanGroupColorOperation, PageLayout.Page);
    }

    /// <summary>
    ///     Toggles whether the provided group will stay in the group or not.
    /// </summary>
    /// <param name="group">Specifies the scan group to change the setting of.</param>
    public void ToggleStayInGroup(ScanGroup group)
    {
        // No value is passed. The operation itself flips the current setting.
        IEditOperation toggleStayInScanGroupOperation =
            PageLayout.FactoryToggleStayInScanGroupOperation(group,
                                                             "PageLayoutToggleStayInScanGroupDescription");
        ScanGroupEditingContext.AddOperation(toggleStayInScanGroupOperation, PageLayout.Page);
    }

    /// <summary>
    ///     Changes the group audio cue text to the provided new string.
    /// </summary>
    /// <param name="group">Specifies the scan group to change the text of.</param>
    /// <param name="newAudioCueText">Specifies the new text to use for the audio cue.</param>
    public void ChangeGroupAudioCueText(ScanGroup group, string newAudioCueText)
    {
        IEditOperation changeAudioCueTextOperation =
            PageLayout.FactoryChangeScanGroupAudioCueTextOperation(group,
                                                                   newAudioCueText,
                                                                   "PageLayoutChangeScanGroupAudioCueTextDescription");
        ScanGroupEditingContext.AddOperation(changeAudioCueTextOperation, PageLayout.Page);
    }

    /// <summary>
    ///     Changes the group audio cue recording to the provided new recording.
    /// </summary>
    /// <param name="group">Specifies the scan group to change the recording of.</param>
    /// <param name="newAudioCueRecording">Specifies the new recorded sound for the audio cue.</param>
    public void ChangeGroupAudioCueSound(ScanGroup group, IBritezaSound newAudioCueRecording)
    {
        IEditOperation changeAudioCueRecordingOperation =
            PageLayout.FactoryChangeScanGroupAudioCueRecordingOperation(group,
                                                                        newAudioCueRecording,
                                                                        "PageLayoutChangeScanGroupAudioCueRecordingDescription");
        ScanGroupEditingContext.AddOperation(changeAudioCueRecordingOperation, PageLayout.Page);
    }

    /// <summary>
    ///     Changes whether the group uses the audio cue recording to the provided new value.
    /// </summary>
    /// <param name="group">Specifies the scan group to change the setting of.</param>
    /// <param name="newUseAudioCueRecording">Provides the new value that indicates whether or not the recording should be used.</param>
    public void ChangeGroupUseAudioCueRecording(ScanGroup group, bool? newUseAudioCueRecording)
    {
        // A null value is passed on unchanged to the operation.
        IEditOperation changeUseAudioCueRecordingOperation =
            PageLayout.FactoryChangeScanGroupUseAudioCueRecordingOperation(group,
                                                                           newUseAudioCueRecording,
                                                                           "PageLayoutChangeScanGroupUseAudioCueRecordingDescription");
        ScanGroupEditingContext.AddOperation(changeUseAudioCueRecordingOperation, PageLayout.Page);
    }

    /// <summary>
    ///     Adds the specified grid position to the specified group.
    /// </summary>
    /// <param name="group">Specifies the group to add the grid position to.</param>
    /// <param name="gridPosition">Specifies the position to add to the scan group.</param>
    public void AddGridPosition(ScanGroup group, GridPosition gridPosition)
    {
        IEditOperation addToScanGroupOperation =
            PageLayout.FactoryAddToScanGroupOperation(group,
                                                      gridPosition,
                                                      "PageLayoutAddToScanGroupDescription");
        ScanGroupEditingContext.AddOperation(addToScanGroupOperation, PageLayout.Page);
    }

    /// <summary>
    ///     Removes the specified gird position from the specified group.
    /// </summary>
    /// <param name="group">Specifies the scan group that includes the specified grid position.</param>
    /// <param name="gridPosition">Specifies the grid position to remove.</param>
    public void RemoveGridPosition(ScanGroup group, GridPosition gridPosition)
    {
        IEditOperation removeFromScanGroupOperation =
            PageLayout.FactoryRemoveFromScanGroupOperation(group,
                                                           gridPosition,
                                                           "PageLayoutRemoveFromScanGroupDescription");
        ScanGroupEditingContext.AddOperation(removeFromScanGroupOperation, PageLayout.Page);
    }

    #endregion

    /// <summary>
    ///     Hides the tools label panel.
    /// </summary>
    public void HideToolsLabelPanel()
    {
        // Null means the panel is closed. The tools view model switches its button back to the
        // open image.
        ToolsLabelViewModel = null;
    }

    #region IDisposable Support

    /// <summary>
    ///     Disposes of the scan group editor view model.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Provides a method for disposing of managed and unmanaged resources.
    /// </summary>
    /// <param name="disposing">
    ///     If true, managed resources will be explicitly disposed, else only unmanaged resources will be
    ///     disposed.
    /// </param>
    private void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        // Only the page layout binding is released here. The child view models are not disposed by
        // this method.
        _pageLayoutBinding?.Dispose();
        _pageLayoutBinding = null;
    }

    #endregion
}
