using System;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.ScanGroupEditor;

/// <summary>
///     Provides the top bar view model for the scan group editor activity.
/// </summary>
public class ScanGroupEditorTopBarViewModel : SnapViewModelBase, ILocalizable, IDisposable
{
    /// <summary>
    ///     Provides descriptions for binding between this and the <see cref="IScanGroupEditor" />.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorTopBarViewModel, IScanGroupEditor>
        ScanGroupEditorBindingDescription = new()
        {
            { vm => vm.CurrentGroup, m => m.CurrentGroup },
            { vm => vm.ScanGroups, m => m.ScanGroups }
        };

    /// <summary>
    ///     Provides the bindings between the <see cref="ScanGroup" /> and this <see cref="ScanGroupEditorTopBarViewModel" />.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorTopBarViewModel, ScanGroup>
        CurrentGroupBindingDescription = new()
        {
            { vm => vm.BackgroundColor, m => m.Color }
        };

    /// <summary>
    ///     Stores the active current group.
    /// </summary>
    private ScanGroup _currentGroup;

    /// <summary>
    ///     Stores the binding context for the current group.
    /// </summary>
    private SimpleOneWayBindingContext<ScanGroupEditorTopBarViewModel, ScanGroup> _currentGroupBinding;

    /// <summary>
    ///     Stores the binding context for the scan group editor.
    /// </summary>
    private SimpleOneWayBindingContext<ScanGroupEditorTopBarViewModel, IScanGroupEditor> _scanGroupEditorBinding;

    /// <summary>
    ///     Stores the currently available scan groups.
    /// </summary>
    private ReadOnlyObservableCollection<ScanGroup> _scanGroups;

    /// <summary>
    ///     Stores the background color.
    /// </summary>
    private BritezaColor _backgroundColor = BritezaColors.Space;

    /// <summary>
    ///     Stores the done label text.
    /// </summary>
    private string _doneLabel;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ScanGroupEditorTopBarViewModel" /> class.
    /// </summary>
    /// <param name="scanGroupEditor">Provides the scan group editor reference.</param>
    /// <param name="onDoneAction">Provides the action to perform when done.</param>
    public ScanGroupEditorTopBarViewModel(IScanGroupEditor scanGroupEditor, Action onDoneAction)
    {
        // The done action runs unchanged. This class adds no check before it.
        DoneCommand = new MvxCommand(onDoneAction);

        // This binding supplies CurrentGroup and ScanGroups. The CurrentGroup setter then attaches
        // a second binding to that group's color.
        _scanGroupEditorBinding = new SimpleOneWayBindingContext<ScanGroupEditorTopBarViewModel, IScanGroupEditor>(this,
                                                                                                                   scanGroupEditor,
                                                                                                                   ScanGroupEditorBindingDescription);
        // Sets the initial done label. It runs again through ILocalizable when the language
        // changes.
        Localize();
    }

    #region Data Bindings

    /// <summary>
    ///     Gets the available scan groups.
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

            // HasGroups, the instruction and the group name's position all depend on the
            // collection, so they are raised with it.
            RaisePropertyChanged(() => HasGroups);
            RaisePropertyChanged(() => InstructionalText);
            RaisePropertyChanged(() => GroupNameText);
            RaisePropertyChanged(() => ScanGroups);
        }
    }

    /// <summary>
    ///     Gets the currently active scan group.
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

            // The old group's binding is released first. Otherwise a later color change on that
            // group would still overwrite BackgroundColor.
            _currentGroupBinding?.Dispose();
            _currentGroupBinding = null;

            _currentGroup = value;

            RaisePropertyChanged(() => InstructionalText);
            RaisePropertyChanged(() => GroupNameText);
            RaisePropertyChanged(() => CurrentGroup);

            if (_currentGroup == null)
            {
                // With no group, the background falls back to a fixed color. Otherwise the new
                // binding supplies the group's Color.
                BackgroundColor = BritezaColors.Space;
            }
            else
            {
                _currentGroupBinding =
                    new SimpleOneWayBindingContext<ScanGroupEditorTopBarViewModel, ScanGroup>(this,
                        _currentGroup,
                        CurrentGroupBindingDescription);
            }
        }
    }

    /// <summary>
    ///     Gets a value indicating whether or not there are any groups.
    /// </summary>
    public bool HasGroups => ScanGroups.Count > 0;

    /// <summary>
    ///     Gets the color to use for this activity's background based on the currently selected group.
    /// </summary>
    public BritezaColor BackgroundColor
    {
        get => _backgroundColor;
        set
        {
            if (Equals(_backgroundColor, value))
            {
                return;
            }

            _backgroundColor = value;
            RaisePropertyChanged(() => BackgroundColor);
        }
    }

    /// <summary>
    ///     Gets a command that will perform done activity.
    /// </summary>
    public IMvxCommand DoneCommand { get; }

    /// <summary>
    ///     Gets the 'done' button label.
    /// </summary>
    public string DoneLabel
    {
        get => _doneLabel;
        private set
        {
            if (string.Equals(_doneLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _doneLabel = value;
            RaisePropertyChanged(() => DoneLabel);
        }
    }

    /// <summary>
    ///     Gets the instructional text based on the current state.
    /// </summary>
    public string InstructionalText =>
        CurrentGroup == null
            ? HasGroups ? Strings.SelectScanGroupInstruction : Strings.CreateScanGroupInstruction
            : Strings.ScanGroupDrawInstruction;

    /// <summary>
    ///     Gets the group name display text.
    /// </summary>
    public string GroupNameText => CurrentGroup?.GetDisplayText(ScanGroups.IndexOf(CurrentGroup));

    #endregion

    #region ILocalizable

    /// <inheritdoc cref="ILocalizable.Localize" />
    public void Localize()
    {
        DoneLabel = Strings.GenericDone;
    }

    #endregion

    #region IDisposable Support

    /// <summary>
    ///     Disposes of the scan group editor top bar view model.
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

        _scanGroupEditorBinding?.Dispose();
        _scanGroupEditorBinding = null;

        _currentGroupBinding?.Dispose();
        _currentGroupBinding = null;
    }

    #endregion
}
