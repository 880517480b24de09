/*
 * Edits the ordered actions a button runs when tapped. The bound CommandSequence's Commands
 * collection is mirrored into CommandViewModels, and edits the view makes to CommandViewModels are
 * written back through ButtonSelections. Two suppression flags stop each side's change from
 * echoing back to the other. Adding an action goes through a command picker and, for editable
 * commands, a parameters editor. _insertIdx records the target slot, and when that editor is
 * dismissed it decides whether to insert, replace or remove. A conflicted sequence is shown as a
 * single placeholder, and adding to it first needs confirmation in a warning dialog that clears
 * the commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.Common.Command;

namespace Snap.Core.ViewModels.Editor.Button.Content;

public class ActionButtonEditorViewModel
    : BaseButtonEditorControlViewModel, IEditorCommandViewModel
{
    /// <summary>
    /// One-way mapping from ButtonSelections.CommandSequence to this view model's CommandSequence,
    /// built once in the static constructor and shared by every instance.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ActionButtonEditorViewModel, ButtonSelections>
        ButtonSelectionsBindingDescription;

    /// <summary>
    /// Each ICommand exposed below is obtained from this dictionary under its own property name.
    /// </summary>
    private readonly CommandDictionary _commands;
    private readonly IDialogPresenter _dialogPresenter;
    private readonly IEditingContextService _editingContextService;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ActionButtonEditorViewModel>>();

    /// <summary>
    /// Feeds CommandSequence from the selections; disposed and nulled in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<ActionButtonEditorViewModel, ButtonSelections>
        _buttonSelectionsBinding;

    /// <summary>
    /// Weak subscription to the current sequence's Commands; it is disposed and recreated whenever
    /// CommandSequence changes.
    /// </summary>
    private MvxNotifyCollectionChangedEventSubscription? _commandCollectionChangedEventSubscription;
    /// <summary>
    /// Warning dialog shown when adding to a conflicted sequence; closed when the sequence changes
    /// or the dialog ends.
    /// </summary>
    private AlertDialogViewModel? _commandConflictWarningViewModel;
    private ICommandParametersEditorViewModel? _commandParametersEditorViewModel;
    private CommandSequence? _commandSequence;
    /// <summary>
    /// Slot the pending picker or parameters editor works on: Commands.Count for a new action, the
    /// edited position for an edit. Example: with 3 commands, Add sets it to 3, and editing the
    /// second command sets it to 1.
    /// </summary>
    private int _insertIdx;
    /// <summary>
    /// Re-entrancy guard so the dismissal handling runs only once even if it causes the property to
    /// be set to null again while it is still running.
    /// </summary>
    private bool _parametersEditorIsBeingDismissed;
    /// <summary>
    /// Set while view-driven changes are written to ButtonSelections, so the resulting model change
    /// is not mirrored back into CommandViewModels.
    /// </summary>
    private bool _suppressCommandCollectionChanged;
    /// <summary>
    /// Set while CommandViewModels is changed from the model side, so those changes are not written
    /// back to ButtonSelections.
    /// </summary>
    private bool _suppressCommandViewModelsCollectionChanged;

    public ActionButtonEditorViewModel(
        IPageSetEditor editor,
        ButtonSelections buttonSelections,
        IParentEditorViewModel parentEditorViewModel)
        : base(editor, buttonSelections, parentEditorViewModel)
    {
        // Sub-editor limited to the label, message and audio cue content of the selected buttons.
        ButtonContentSubEditorViewModel = new ButtonContentSubEditorViewModel(
            editor,
            ButtonSelections,
            ContentEditorConfiguration.Label |
            ContentEditorConfiguration.Message |
            ContentEditorConfiguration.AudioCue);

        CommandViewModels = [];
        // View-initiated inserts, removes and moves on this collection are turned into
        // ButtonSelections calls by OnViewModelsCollectionChanged.
        CommandViewModels.WeakSubscribe(OnViewModelsCollectionChanged);

        _editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
        // Unsubscribed in Dispose; this handler can close the parameters editor when the editing
        // context changes.
        _editingContextService.EditingContextAboutToChange += OnEditingContextAboutToChange;

        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        _commands = [];

        // Created after CommandViewModels and the services, so they are ready if the binding
        // pushes the current sequence into CommandSequence.
        _buttonSelectionsBinding =
            new SimpleOneWayBindingContext<ActionButtonEditorViewModel, ButtonSelections>(
                this,
                buttonSelections,
                ButtonSelectionsBindingDescription,
                true);

        // Fills DeleteLabel, ActionsTitle and AddLabel through OnLocalize.
        Localize();
    }

    public override IPageSetEditor Editor
    {
        get => base.Editor;
    }

    public ButtonContentSubEditorViewModel ButtonContentSubEditorViewModel { get; }

    /// <summary>
    /// When true, CommandViewModels holds only a ConflictedCommandViewModel, and InsertCommand
    /// shows a warning instead of the picker.
    /// </summary>
    public bool CommandsAreConflicted
    {
        get => CommandSequence is ConflictedCommandSequence;
    }

    /// <summary>
    ///     The ordered sequence to execute when the button is tapped.
    ///     Normally set by the ButtonSelectionsBinding.
    /// </summary>
    public CommandSequence? CommandSequence
    {
        get => _commandSequence;
        set
        {
            // Reassigning the same sequence does nothing, so the subscription and view models are
            // not rebuilt needlessly.
            if (Equals(_commandSequence, value))
            {
                return;
            }

            // The open warning belongs to the old sequence, so it is closed before switching.
            if (_commandConflictWarningViewModel != null)
            {
                _dialogPresenter.CloseDialog(_commandConflictWarningViewModel);
                _commandConflictWarningViewModel = null;
            }

            // The old subscription is dropped before the field changes, so events from the
            // previous Commands collection no longer reach OnCommandSequenceChanged.
            _commandCollectionChangedEventSubscription?.Dispose();
            _commandSequence = value;
            RaisePropertyChanged(nameof(CommandsAreConflicted));
            // InsertCommand's behaviour depends on whether the sequence is conflicted, so bound
            // views are told to re-read it.
            RaisePropertyChanged(nameof(InsertCommand));
            RaisePropertyChanged(nameof(CommandSequence));
            _commandCollectionChangedEventSubscription = CommandSequence?.Commands.WeakSubscribe(
                OnCommandSequenceChanged);

            // Rebuilds CommandViewModels from scratch to match the new sequence.
            SyncCommandViewModels();
        }
    }

    private string _actionsTitle;

    public string ActionsTitle
    {
        get => _actionsTitle;
        private set
        {
            if(string.Equals(_actionsTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _actionsTitle = value;
            RaisePropertyChanged(nameof(ActionsTitle));
        }
    }

    public bool HasCommands
    {
        // Counts view models, not commands, so a conflicted sequence counts as having commands
        // because of its placeholder.
        get => CommandViewModels.Any();
    }

    /// <summary>
    ///  The View Models for the sequence of commands to be executed on tap
    /// </summary>
    public ObservableCollection<CommandViewModel> CommandViewModels { get; }

    public ICommand EditCommand
    {
        // Takes a CommandIdxPair and is enabled only when its view model can be edited. NewIdx
        // becomes _insertIdx, so when the editor is dismissed the index is below Commands.Count
        // and the change is treated as an edit.
        get => _commands.Get<CommandIdxPair>(
            idx =>
            {
                _insertIdx = idx.NewIdx;

                if (idx.CommandViewModel.EditingRequiresAuthentication)
                {
                    // EditAction runs as the continuation once the user of the page set's user is
                    // confirmed logged in.
                    EditorCommandViewModel.EnsureUserLoggedIn(Editor?.PageSet?.User, EditAction);
                }
                else
                {
                    EditAction();
                }
                return;

                void EditAction()
                {
                    CommandParametersEditorViewModel = FactoryCommandParametersEditorViewModel(idx.CommandViewModel);
                }
            },
            idx => idx.CommandViewModel.CanEdit,
            nameof(EditCommand));
    }

    public ICommand InsertCommand
    {
        get => _commands.Get(
            () =>
            {
                // Appends at the end; with no sequence the slot is 0.
                _insertIdx = CommandSequence?.Commands.Count ?? 0;
                if (!CommandsAreConflicted)
                {
                    // OnCommandSelected receives the picker's choice, or null when the user is
                    // done.
                    CommandPickerViewModel = new CommandPickerViewModel(
                        Editor,
                        "ButtonEditorCategory_Content",
                        OnCommandSelected);
                }
                else
                {
                    // show warning that we're about to blow away the composite conflict.
                    _commandConflictWarningViewModel = new AlertDialogViewModel(
                        "ConflictingActions",
                        "ActionConflictWarningMessage",
                        "Replace",
                        "GenericCancel",
                        OnCommandConflictModalEnded);
                    // If the user chooses Replace, OnCommandConflictModalEnded clears the commands
                    // and executes this command again.
                    _dialogPresenter.ShowDialog(
                        new StandardDialogInfo(_commandConflictWarningViewModel));
                }

                return;
            },
            nameof(InsertCommand));
    }

    public ICommand RemoveCommand
    {
        get => _commands.Get<CommandIdxPair>(
            ExecuteRemoveCommand,
            nameof(RemoveCommand));
    }

    public ICommand MoveCommand
    {
        // The move is made on ButtonSelections, and the model's change then reaches the view
        // models through OnCommandSequenceChanged.
        get => _commands.Get<CommandIdxPair>(
            idx => { ButtonSelections.MoveCommand(idx.CommandViewModel.Command, idx.OldIdx, idx.NewIdx); },
            nameof(MoveCommand));
    }

    private CommandPickerViewModel? _commandPickerViewModel;

    /// <summary>
    /// Opening or closing the picker raises InsertCommand, so bound views can refresh its state.
    /// </summary>
    public CommandPickerViewModel? CommandPickerViewModel
    {
        get => _commandPickerViewModel;
        set
        {
            if (Equals(_commandPickerViewModel, value))
            {
                return;
            }

            _commandPickerViewModel = value;
            RaisePropertyChanged(nameof(InsertCommand));
            RaisePropertyChanged(nameof(CommandPickerViewModel));
        }
    }

    /// <summary>
    ///     The current command edit/parameter selection module being edited.
    /// </summary>
    public ICommandParametersEditorViewModel? CommandParametersEditorViewModel
    {
        get => _commandParametersEditorViewModel;
        // The order matters: on a change from an editor to null, the dismissal handling runs
        // before the field is cleared, so it can still read the old editor and its command. A
        // modal editor is shown as a dialog only on a change from null to an editor.
        set
        {
            if (Equals(_commandParametersEditorViewModel, value))
            {
                return;
            }

            if (
                _commandParametersEditorViewModel != null &&
                value == null &&
                !_parametersEditorIsBeingDismissed)
            {
                _parametersEditorIsBeingDismissed = true;
                OnCommandParametersEditorDismissed();
                _parametersEditorIsBeingDismissed = false;
            }

            if (_commandParametersEditorViewModel == null &&
                value != null)
            {
                if (value is ModalViewModel modalViewModel)
                {
                    _dialogPresenter.ShowDialog(
                        new StandardDialogInfo(modalViewModel));
                }
            }

            _commandParametersEditorViewModel = value;

            RaisePropertyChanged(nameof(CommandParametersEditorViewModel));

            // Undo and redo are off while a parameters editor is open and back on once it is
            // cleared.
            if (_editingContext != null)
            {
                //turn off undo redo while editing page parameters
                _editingContext.UndoRedoEnabled = _commandParametersEditorViewModel == null;
            }
        }
    }

    private string _deleteLabel;

    public string DeleteLabel
    {
        get => _deleteLabel;
        private set
        {
            if(string.Equals(_deleteLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _deleteLabel = value;
            RaisePropertyChanged(nameof(DeleteLabel));
        }
    }

    public string Title { get => string.Empty; }

    private string _addLabel;

    public string AddLabel
    {
        get => _addLabel;
        private set
        {
            if(string.Equals(_addLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _addLabel = value;
            RaisePropertyChanged(nameof(AddLabel));
        }
    }

    public string ParentTitle { get => null; }

    public bool ShowNavigationBar { get => false; }

    /// <summary>
    /// Raised as true only for the instant a picker or editor is closed programmatically, so the
    /// view can skip the transition.
    /// </summary>
    private bool _suppressNavigationAnimation = false;

    public bool SuppressNavigationAnimation
    {
        get => _suppressNavigationAnimation;
        private set
        {
            if(_suppressNavigationAnimation == value)
            {
                return;
            }

            _suppressNavigationAnimation = value;
            RaisePropertyChanged(nameof(SuppressNavigationAnimation));
        }
    }

    public bool DisableCommandEditing { get => false; }

    /// <summary>
    /// Raised alongside HasCommands whenever the view models are rebuilt or the sequence changes.
    /// </summary>
    public bool CanEditAndHasNoCommands { get => !DisableCommandEditing && !HasCommands; }

    public string CommandEditingDisabledLabel { get => string.Empty; }

    /// <summary>
    /// Hands an arbitrary view model to the base sub-editor slot.
    /// </summary>
    public void ShowSubEditor(IMvxViewModel viewModel)
    {
        SubEditorViewModel = viewModel;
    }

    public override void OnSubEditorViewModelDismissed()
    {
        //The CommandsParametersEditorViewModel needs to be reset here, because the
        //Controller will perform a wholesale replacement of the SubEditorViewModel on the button editor
        //when the button selection changes.  Since the CommandParameterSelectorViewModel is itself
        //a sub-editor, we need to reset it so the wrong instance of the CommandParameterSelector isn't active
        //in the case of changing selects while a command parameter selector is open
        CommandParametersEditorViewModel = null;
        // The picker is cleared for the same reason before the base handling runs.
        CommandPickerViewModel = null;
        base.OnSubEditorViewModelDismissed();
    }

    protected override void OnLocalize()
    {
        DeleteLabel = Strings.GenericDelete;
        ActionsTitle = Strings.ActionEditorTitleLabel;
        AddLabel = Strings.AddAction;

        // An open picker and parameters editor are relocalized along with this editor's labels.
        CommandPickerViewModel?.Localize();
        _commandParametersEditorViewModel?.TryLocalize();
    }

    /// <summary>
    /// Unhooks the context event, the binding and the sequence subscription, then disposes every
    /// command view model.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _editingContextService.EditingContextAboutToChange -= OnEditingContextAboutToChange;

            _buttonSelectionsBinding?.Dispose();
            _buttonSelectionsBinding = null;
            _commandCollectionChangedEventSubscription?.Dispose();

            foreach (var commandViewModel in CommandViewModels)
            {
                commandViewModel.Dispose();
            }

            // Undo and redo stay enabled even if the editor is disposed while a parameters editor
            // is open.
            if (_editingContext != null)
            {
                //re-enable undo redo when the button editor is popped
                _editingContext.UndoRedoEnabled = true;
            }
        }

        base.Dispose(disposing);
    }

    private void OnEditingContextAboutToChange(object? sender, EditingContextChangeArgs args)
    {
        // Any change closes the parameters editor except a settings-panel change to Footer or a
        // mode change to Edit. Example: a mode change to Edit sets dismiss to false and returns
        // early.
        var dismiss = true;
        if (args.Type == EditingContextChangeType.SettingsPanel)
        {
            //ignore this message, since the header view changing modes does not necessitate dismissing the button editor view
            dismiss = ((EditingContextSettingsPanelChangedArgs)args).NewPanelMode != EditorPanelMode.Footer;
        }
        else if (args.Type == EditingContextChangeType.Mode)
        {
            //ignore this message, since we need the button editor (typically for simple buttons) where the message is actually set up.
            dismiss = ((EditingContextModeChangedArgs)args).NewMode != PageSetMode.Edit;
        }

        if (!dismiss)
        {
            return;
        }

        SuppressNavigationAnimation = true;
        //since we're navigating in the background anyway (via the EditingContextAboutToChange event)
        //we do not need to animate in the case when we need to dismiss the command editor
        //before the button editor when transitioning from compact mode back to edit.
        CommandParametersEditorViewModel = null;
        SuppressNavigationAnimation = false;
    }

    /// <summary>
    /// Handles changes the view makes to CommandViewModels, such as drag reordering or deletion, by
    /// applying them to ButtonSelections.
    /// </summary>
    private void OnViewModelsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_suppressCommandViewModelsCollectionChanged)
        {
            return;
        }

        _suppressCommandCollectionChanged = true;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // New items go in one after another from NewStartingIndex. Example: two items at
                // index 2 are inserted into the selections at 2 and 3.
                for (var x = 0; x < e.NewItems!.Count; x++)
                {
                    var vm = (CommandViewModel)e.NewItems[x]!;
                    ButtonSelections.InsertCommand(vm.Command, e.NewStartingIndex + x);
                }

                break;

            case NotifyCollectionChangedAction.Remove:
                // Each removal goes through ExecuteRemoveCommand, so removing the conflict
                // placeholder clears all commands.
                for (var y = 0; y < e.OldItems!.Count; y++)
                {
                    var idx = new CommandIdxPair((CommandViewModel)e.OldItems[y]!, e.OldStartingIndex + y);
                    ExecuteRemoveCommand(idx);
                }

                break;

            case NotifyCollectionChangedAction.Move:
                for (var i = 0; i < e.OldItems!.Count; i++)
                {
                    var idx = new CommandIdxPair((CommandViewModel)e.OldItems[i]!, e.OldStartingIndex + i, e.NewStartingIndex + i);
                    // Moves go through MoveCommand's CanExecute and Execute, so they follow the
                    // same path as the bound command.
                    if (MoveCommand.CanExecute(idx))
                    {
                        MoveCommand.Execute(idx);
                    }
                }

                break;

            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Reset:
                // Replace and Reset are only logged, and nothing is written to the selections.
                _logger.LogError("Received unexpected collection changed event from view");
                break;
        }

        _suppressCommandCollectionChanged = false;
    }

    /// <summary>
    /// Applies changes in the model's command list to CommandViewModels, creating or disposing view
    /// models to match.
    /// </summary>
    private void OnCommandSequenceChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_suppressCommandCollectionChanged)
        {
            return;
        }

        _suppressCommandViewModelsCollectionChanged = true;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                for (var x = 0; x < e.NewItems!.Count; x++)
                {
                    var command = (CommandHandler)e.NewItems[x]!;
                    // Unlike SyncCommandViewModels, view models created here pass false to the
                    // factory.
                    var vm = CommandViewModelFactory.CreateViewModel(command, _editor, false);
                    CommandViewModels.Insert(e.NewStartingIndex + x, vm);
                }

                break;

            case NotifyCollectionChangedAction.Remove:
                for (var y = 0; y < e.OldItems!.Count; y++)
                {
                    // Removal always uses OldStartingIndex because each RemoveAt shifts the later
                    // items down. Example: removing two items from index 1 takes out the original
                    // indexes 1 and 2.
                    CommandViewModels[e.OldStartingIndex].Dispose();
                    CommandViewModels.RemoveAt(e.OldStartingIndex);
                }

                break;

            case NotifyCollectionChangedAction.Move:
                // The moved block is taken out in order, then reinserted from NewStartingIndex in
                // the same order.
                var tempList = new List<CommandViewModel>();
                for (var i = 0; i < e.OldItems!.Count; i++)
                {
                    tempList.Add(CommandViewModels[e.OldStartingIndex]);
                    CommandViewModels.RemoveAt(e.OldStartingIndex);
                }

                for (var i = 0; i < e.OldItems!.Count; i++)
                {
                    CommandViewModels.Insert(e.NewStartingIndex + i, tempList[i]);
                }

                break;

            case NotifyCollectionChangedAction.Replace:
                for (var i = 0; i < e.OldItems!.Count; i++)
                {
                    // The new view model takes the old one's position, and the old one is disposed
                    // before it is removed.
                    var vm = CommandViewModelFactory.CreateViewModel((CommandHandler)e.NewItems![i]!, _editor, false);
                    CommandViewModels[e.OldStartingIndex + i].Dispose();
                    CommandViewModels.RemoveAt(e.OldStartingIndex + i);
                    CommandViewModels.Insert(e.OldStartingIndex + i, vm);
                }

                break;

            // Every view model is disposed before the collection is emptied.
            case NotifyCollectionChangedAction.Reset:
                foreach (var commandViewModel in CommandViewModels)
                {
                    commandViewModel.Dispose();
                }
                CommandViewModels.Clear();
                break;
        }

        _suppressCommandViewModelsCollectionChanged = false;
        // Counts may have changed, so the dependent flags are raised after the suppression flag is
        // cleared.
        RaisePropertyChanged(nameof(HasCommands));
        RaisePropertyChanged(nameof(CanEditAndHasNoCommands));
    }

    /// <summary>
    /// Null means the user is done. A selection whose view model is editable and set to open its
    /// parameters goes to the parameters editor. Any other selection is inserted at once at
    /// _insertIdx.
    /// </summary>
    private void OnCommandSelected(Command? selectedCommand)
    {
        if (selectedCommand != null)
        {
            var command = selectedCommand.FactoryCommandHandler();
            var viewModel = CommandViewModelFactory.CreateViewModel(command, _editor, true);
            if (viewModel != null && viewModel.CanEdit &&
                viewModel.AutoPushToParameterViewModel)
            {
                if (viewModel.EditingRequiresAuthentication)
                {
                    // If login is cancelled, the picker's selection is cleared and the picker
                    // stays open.
                    EditorCommandViewModel.EnsureUserLoggedIn(
                        Editor?.PageSet?.User,
                        EditAction,
                        () => { CommandPickerViewModel.SelectedCommandPickerItem = null; });
                }
                else
                {
                    EditAction();
                }
                return;

                void EditAction()
                {
                    // The picker is closed without animation before the parameters editor opens in
                    // its place.
                    SuppressNavigationAnimation = true;
                    //swap out to parameter editor if the command is "completable" i.e. has a UI representation
                    CommandPickerViewModel = null!;
                    SuppressNavigationAnimation = false;
                    CommandParametersEditorViewModel = FactoryCommandParametersEditorViewModel(viewModel);
                }
            }
            else
            {
                //Invalidating the command picker will cause it to be removed
                CommandPickerViewModel = null!;
                //command can be executed immediately.
                ButtonSelections.InsertCommand(command, _insertIdx);
            }
        }
        else
        {
            //done adding commands
            CommandPickerViewModel = null!;
        }
    }

    /// <summary>
    /// On Ok, the conflicted commands are cleared and InsertCommand runs again; the dialog is then
    /// closed whatever the result.
    /// </summary>
    private void OnCommandConflictModalEnded(ModalResult modalResult)
    {
        if (modalResult == ModalResult.Ok)
        {
            //the users wants to replace the conflicted commands
            ButtonSelections.ClearCommands();
            //now go back to the normal route and show the picker
            InsertCommand.Execute(null);
        }

        if (_commandConflictWarningViewModel != null)
        {
            _dialogPresenter.CloseDialog(_commandConflictWarningViewModel);
            _commandConflictWarningViewModel = null;
        }
    }

    /// <summary>
    /// Commits the parameters editor's command. If _insertIdx equals Commands.Count, the command is
    /// new and is inserted only if it is valid for the page set. Otherwise a valid command replaces
    /// the stored one only when it differs, and an invalid one is removed. Example: with 3
    /// commands, editing index 1 takes the edit path.
    /// </summary>
    private void OnCommandParametersEditorDismissed()
    {
        if (_commandParametersEditorViewModel == null ||
            ButtonSelections == null)
        {
            return;
        }

        // This command may actually be invalid at this point and need to be removed...
        // For example, a popup TO2099 steps command that was configured to use page set parameter when starting to edit.
        // If the user navigated away from page 2099 to another page, this parameter value would become
        // an invalid page set parameter and must therefore be made an invalid command (e.g. NoCommandEditorViewModel).
        var command = _commandParametersEditorViewModel.Command;
        if (_insertIdx == CommandSequence!.Commands.Count)
        {
            //this is a new command, maybe remove if it's invalid
            if (command.IsValid(_editor.PageSet))
            {
                ButtonSelections.InsertCommand(command, _insertIdx);
            }
        }
        else
        {
            if (command.IsValid(_editor.PageSet))
            {
                //check to see if this is indeed an edit that needs processing
                if (!CommandSequence!.Commands[_insertIdx].Equals(command))
                {
                    //it is indeed changed so apply the edit
                    ButtonSelections.ReplaceCommandWith(command, _insertIdx);
                }
            }
            else
            {
                ButtonSelections.RemoveCommand(command, _insertIdx);
            }
        }

        // The property still holds the old editor here, because the setter assigns the new value
        // only after this handler returns.
        if (CommandParametersEditorViewModel is ModalViewModel modalViewModel)
        {
            _dialogPresenter.CloseDialog(modalViewModel);
        }
    }

    private void ExecuteRemoveCommand(CommandIdxPair idx)
    {
        // The conflict placeholder stands for the whole conflicted set, so removing it clears
        // every command.
        if (idx.CommandViewModel.Command is ConflictedCommandSequence.ConflictedCommandStub)
        {
            //clear the commands as the user has asked to remove the warning to remove the commands
            ButtonSelections.ClearCommands();
        }
        else
        {
            ButtonSelections.RemoveCommand(idx.CommandViewModel.Command, idx.NewIdx);
        }
    }

    /// <summary>
    /// Full rebuild under suppression, so Clear and Add are not written back to ButtonSelections; a
    /// conflicted sequence gets a single ConflictedCommandViewModel.
    /// </summary>
    private void SyncCommandViewModels()
    {
        if (CommandViewModels == null)
        {
            return;
        }

        _suppressCommandViewModelsCollectionChanged = true;
        CommandViewModels.Clear();

        if (!CommandsAreConflicted)
        {
            if (CommandSequence != null)
            {
                foreach (var command in CommandSequence.Commands)
                {
                    CommandViewModels.Add(CommandViewModelFactory.CreateViewModel(command, _editor, true));
                }
            }
        }
        else
        {
            CommandViewModels.Add(new ConflictedCommandViewModel(_editor));
        }

        _suppressCommandViewModelsCollectionChanged = false;
        RaisePropertyChanged(nameof(HasCommands));
        RaisePropertyChanged(nameof(CanEditAndHasNoCommands));
    }

    /// <summary>
    /// The close callback sets the property to null, which routes through the setter's dismissal
    /// handling and commits or discards the edit.
    /// </summary>
    private ICommandParametersEditorViewModel? FactoryCommandParametersEditorViewModel(
        CommandViewModel commandViewModel)
    {
        return commandViewModel.CreateParameterViewModel(
            "ButtonEditorCategory_Content",
            ButtonSelections.LanguageModel,
            () => { CommandParametersEditorViewModel = null; });
    }

    /// <summary>
    /// Builds the shared binding description once for all instances.
    /// </summary>
    static ActionButtonEditorViewModel()
    {
        ButtonSelectionsBindingDescription =
            new SimpleOneWayBindingDescription<ActionButtonEditorViewModel, ButtonSelections>
                {
                    {
                        vm => vm.CommandSequence,
                        m => m.CommandSequence
                    },
                };
    }
}
