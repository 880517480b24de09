using System;
using System.Collections.Generic;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.ScanGroupEditor;

/// <summary>
///     Provides the tools view model for the scan group editor activity.
/// </summary>
public sealed class ScanGroupEditorToolsViewModel : SnapViewModelBase, IDisposable
{
    /// <summary>
    ///     Provides the binding description between this and the <see cref="IScanGroupEditor" /> model.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorToolsViewModel, IScanGroupEditor>
        ScanGroupEditorBindingDescription = new()
        {
            { vm => vm.CurrentGroup, m => m.CurrentGroup },
            { vm => vm.CurrentTool, m => m.CurrentTool },
            { vm => vm.ScanGroups, m => m.ScanGroups },
            { vm => vm.ToolsLabelViewModel, m => m.ToolsLabelViewModel }
        };

    /// <summary>
    ///     Provides the binding description between this and the <see cref="GridViewModel" /> model.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorToolsViewModel, GridViewModel>
        GridViewModelBindingDescription = new()
        {
            { vm => vm.VisibleScreen, m => m.VisibleScreen },
            { vm => vm.VisibleScreens, m => m.VisibleScreens }
        };

    /// <summary>
    ///     Stores a reference to the close labels panel image.
    /// </summary>
    private readonly IBritezaImage _closeLabelsImage;

    /// <summary>
    ///     Maintains a list of active command view models.
    /// </summary>
    private readonly CommandDictionary _commands;

    /// <summary>
    ///     Provides a reference to the active page grid view model.
    /// </summary>
    private readonly GridViewModel _gridViewModel;

    /// <summary>
    ///     Stores a reference to the open labels panel image.
    /// </summary>
    private readonly IBritezaImage _openLabelsImage;

    /// <summary>
    ///     Provides a reference to the owning scan group editor viewModel reference.
    /// </summary>
    private readonly IScanGroupEditor _scanGroupEditor;

    /// <summary>
    ///     Stores the currently active group.
    /// </summary>
    private ScanGroup _currentGroup;

    /// <summary>
    ///     Stores the active binding context for the grid view model.
    /// </summary>
    private SimpleOneWayBindingContext<ScanGroupEditorToolsViewModel, GridViewModel> _gridViewModelBinding;

    /// <summary>
    ///     Stores the active binding context for the scan group editor reference.
    /// </summary>
    private SimpleOneWayBindingContext<ScanGroupEditorToolsViewModel, IScanGroupEditor> _scanGroupEditorBinding;

    /// <summary>
    ///     Stores the labels panel view model.
    /// </summary>
    private ScanGroupEditorToolsLabelViewModel _toolsLabelViewModel;

    /// <summary>
    ///     Stores the currently active tool.
    /// </summary>
    private ScanGroupEditorTool _currentTool;

    /// <summary>
    ///     Stores the available groups.
    /// </summary>
    private IReadOnlyCollection<ScanGroup> _scanGroups;

    /// <summary>
    ///     Stores the current screen index.
    /// </summary>
    private int _visibleScreen;

    /// <summary>
    ///     Stores the number of screens available for the current group.
    /// </summary>
    private int _visibleScreens;

    /// <summary>
    ///     Stores the image of the toggle labels button, based on <see cref="ToolsLabelViewModel" />.
    /// </summary>
    private IBritezaImage _toggleLabelsButtonImage;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ScanGroupEditorToolsViewModel" /> class.
    /// </summary>
    /// <param name="scanGroupEditor">Provides the scan group editor reference.</param>
    /// <param name="pageSetViewModel">Provides the page set view model.</param>
    /// <param name="toggleLabelsAction">Provides the method to call in order to toggle the labels panel.</param>
    public ScanGroupEditorToolsViewModel(IScanGroupEditor scanGroupEditor, PageSetViewModel pageSetViewModel,
                                         Action toggleLabelsAction)
    {
        // Stored before the bindings are created, because the CurrentGroup setter calls back into
        // this editor.
        _scanGroupEditor = scanGroupEditor;

        // The grid view model is taken once from the page that is current at construction. Later
        // page changes are not followed. A missing page set, pages view model or current page
        // throws ArgumentException.
        if (pageSetViewModel?.PagesViewModel?.CurrentPageViewModel is not PageViewModel pageViewModel)
        {
            throw new ArgumentException("pageSetViewModel must contain a valid PageViewModel", nameof(pageSetViewModel));
        }

        _gridViewModel = pageViewModel.GridViewModel;
        _commands = new CommandDictionary();

        // The labels panel state is owned by the caller's action. This class only reflects it
        // through ToolsLabelViewModel.
        ToggleLabelsCommand = new MvxCommand(toggleLabelsAction);

        IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        DrawImageSelected = resourceService.GetImage("draw_teal.emf");
        DrawImageUnselected = resourceService.GetImage("draw.emf");
        EraseImageSelected = resourceService.GetImage("erase_teal.emf");
        EraseImageUnselected = resourceService.GetImage("erase.emf");
        DeleteImage = resourceService.GetImage("delete.emf");
        ScrollUpImage = resourceService.GetImage("double_chevron_up.emf");
        ScrollDownImage = resourceService.GetImage("double_chevron_down.emf");
        // The panel starts closed, so the button first shows the open image. The chained
        // assignment also keeps that image for switching back in the ToolsLabelViewModel setter.
        ToggleLabelsButtonImage = _openLabelsImage = resourceService.GetImage("double_chevron_left.emf");
        _closeLabelsImage = resourceService.GetImage("double_chevron_right.emf");

        // The bindings are created last, so any value they push finds the editor, commands and
        // images already in place. CurrentGroup, CurrentTool, ScanGroups and ToolsLabelViewModel
        // only mirror the editor and are not meant to be set from elsewhere.
        _scanGroupEditorBinding = new SimpleOneWayBindingContext<ScanGroupEditorToolsViewModel, IScanGroupEditor>(this,
                                                                                                                  _scanGroupEditor,
                                                                                                                  ScanGroupEditorBindingDescription);
        // VisibleScreen and VisibleScreens come from the grid, which enables or disables the
        // scroll buttons.
        _gridViewModelBinding = new SimpleOneWayBindingContext<ScanGroupEditorToolsViewModel, GridViewModel>(this,
            _gridViewModel,
            GridViewModelBindingDescription);
    }

    #region Data Bindings

    /// <summary>
    ///     Gets the currently selected group.
    /// </summary>
    public ScanGroup CurrentGroup
    {
        get => _currentGroup;
        set
        {
            if (Equals(_currentGroup, value))
            {
                return;
            }

            _currentGroup = value;

            // The draw, erase and delete commands can only execute while a group is selected. They
            // are raised so bound views query them again.
            RaisePropertyChanged(() => SelectDrawToolCommand);
            RaisePropertyChanged(() => SelectEraseToolCommand);
            RaisePropertyChanged(() => DeleteSelectedGroupCommand);
            RaisePropertyChanged(() => CurrentGroup);

            // Selecting a group switches to Draw, and clearing it switches to None. The change
            // goes through the editor, and the tool binding brings it back into CurrentTool.
            _scanGroupEditor.SelectTool(_currentGroup == null ? ScanGroupEditorTool.None : ScanGroupEditorTool.Draw);
        }
    }

    /// <summary>
    ///     Gets the currently selected tool.
    /// </summary>
    public ScanGroupEditorTool CurrentTool
    {
        get => _currentTool;
        set
        {
            if (_currentTool == value)
            {
                return;
            }

            _currentTool = value;

            // Both button images depend on the tool, so they change together with it.
            RaisePropertyChanged(() => DrawImage);
            RaisePropertyChanged(() => EraseImage);
            RaisePropertyChanged(() => CurrentTool);
        }
    }

    /// <summary>
    ///     Gets the available scan groups for the active page layout.
    /// </summary>
    public IReadOnlyCollection<ScanGroup> ScanGroups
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
    ///     Gets the tools label view model.
    /// </summary>
    public ScanGroupEditorToolsLabelViewModel ToolsLabelViewModel
    {
        get => _toolsLabelViewModel;
        set
        {
            if (Equals(_toolsLabelViewModel, value))
            {
                return;
            }

            _toolsLabelViewModel = value;
            RaisePropertyChanged(() => ToolsLabelViewModel);
            // A null labels view model means the panel is closed. The button then offers to open
            // it, otherwise to close it.
            ToggleLabelsButtonImage = value == null ? _openLabelsImage : _closeLabelsImage;
        }
    }

    /// <summary>
    ///     Gets or sets the current screen index, so that the indicator dots can be updated accordingly.
    /// </summary>
    public int VisibleScreen
    {
        get => _visibleScreen;
        set
        {
            if (_visibleScreen == value)
            {
                return;
            }

            _visibleScreen = value;

            // Scrolling up depends only on the index, but scrolling down depends on both the index
            // and the count.
            RaisePropertyChanged(() => CanScrollUp);
            RaisePropertyChanged(() => ScrollUpCommand);
            RaisePropertyChanged(() => CanScrollDown);
            RaisePropertyChanged(() => ScrollDownCommand);
            RaisePropertyChanged(() => VisibleScreen);
        }
    }

    /// <summary>
    ///     Gets or sets the number of screens that are available for the active grid size.
    /// </summary>
    public int VisibleScreens
    {
        get => _visibleScreens;
        set
        {
            if (_visibleScreens == value)
            {
                return;
            }

            _visibleScreens = value;

            // The count affects only the downward limit. CanScrollUp is unchanged.
            RaisePropertyChanged(() => CanScrollDown);
            RaisePropertyChanged(() => ScrollDownCommand);
            RaisePropertyChanged(() => VisibleScreens);
        }
    }

    /// <summary>
    ///     Gets a value indicating whether or not the scroll up button should be enabled.
    /// </summary>
    public bool CanScrollUp => VisibleScreen != 0;

    /// <summary>
    ///     Gets a value indicating whether or not the scroll down button should be enabled.
    /// </summary>
    public bool CanScrollDown => VisibleScreen < VisibleScreens - 1;

    /// <summary>
    ///     Gets the draw image for the active state.
    /// </summary>
    public IBritezaImage DrawImage => CurrentTool == ScanGroupEditorTool.Draw ? DrawImageSelected : DrawImageUnselected;

    /// <summary>
    ///     Gets the selected draw image to use.
    /// </summary>
    public IBritezaImage DrawImageSelected { get; }

    /// <summary>
    ///     Gets the unselected draw image to use.
    /// </summary>
    public IBritezaImage DrawImageUnselected { get; }

    /// <summary>
    ///     Gets the erase image for the active state.
    /// </summary>
    public IBritezaImage EraseImage => CurrentTool == ScanGroupEditorTool.Erase ? EraseImageSelected : EraseImageUnselected;

    /// <summary>
    ///     Gets the selected erase image to use.
    /// </summary>
    public IBritezaImage EraseImageSelected { get; }

    /// <summary>
    ///     Gets the unselected erase image to use.
    /// </summary>
    public IBritezaImage EraseImageUnselected { get; }

    /// <summary>
    ///     Gets the delete group image.
    /// </summary>
    public IBritezaImage DeleteImage { get; }

    /// <summary>
    ///     Gets the scroll up image.
    /// </summary>
    public IBritezaImage ScrollUpImage { get; }

    /// <summary>
    ///     Gets the scroll down image.
    /// </summary>
    public IBritezaImage ScrollDownImage { get; }

    /// <summary>
    ///     Gets the image to use for the toggle labels button.
    /// </summary>
    public IBritezaImage ToggleLabelsButtonImage
    {
        get => _toggleLabelsButtonImage;
        private set
        {
            if (Equals(_toggleLabelsButtonImage, value))
            {
                return;
            }

            _toggleLabelsButtonImage = value;
            RaisePropertyChanged(() => ToggleLabelsButtonImage);
        }
    }

    #endregion

    #region Commands

    /// <summary>
    ///     Gets a command that will force the select draw tool to be selected.
    /// </summary>
    public IMvxCommand SelectDrawToolCommand =>
        _commands.Get(() => _scanGroupEditor.SelectTool(ScanGroupEditorTool.Draw),
                      () => CurrentGroup != null);

    /// <summary>
    ///     Gets a command that will force the select erase tool to be selected.
    /// </summary>
    public IMvxCommand SelectEraseToolCommand =>
        _commands.Get(() => _scanGroupEditor.SelectTool(ScanGroupEditorTool.Erase),
                      () => CurrentGroup != null);

    /// <summary>
    ///     Gets a command that will delete the selected group.
    /// </summary>
    public IMvxCommand DeleteSelectedGroupCommand =>
        _commands.Get(() => _scanGroupEditor.DeleteGroup(CurrentGroup),
                      () => CurrentGroup != null);

    /// <summary>
    ///     Gets a command that will scroll the grid up.
    /// </summary>
    public IMvxCommand ScrollUpCommand =>
        _commands.Get(() => _gridViewModel.ScrollUpCommand?.Execute(null),
                      () => CanScrollUp);

    /// <summary>
    ///     Gets a command that will scroll the grid down.
    /// </summary>
    public IMvxCommand ScrollDownCommand =>
        _commands.Get(() => _gridViewModel.ScrollDownCommand?.Execute(null),
                      () => CanScrollDown);

    /// <summary>
    ///     Gets a command that will toggle the labels area.
    /// </summary>
    public IMvxCommand ToggleLabelsCommand { get; }

    #endregion

    #region IDisposable Support

    /// <summary>
    ///     Disposes of any ViewModel resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Disposes of any managed resources referenced from this view model.
    /// </summary>
    /// <param name="disposing">
    ///     If true, managed resources will be disposed, otherwise only unmanaged resources will be
    ///     disposed.
    /// </param>
    private void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        // Fields are nulled so a second Dispose call does nothing. Once the bindings are released,
        // this view model no longer follows the editor or the grid.
        _scanGroupEditorBinding?.Dispose();
        _scanGroupEditorBinding = null;

        _gridViewModelBinding?.Dispose();
        _gridViewModelBinding = null;
    }

    #endregion
}
