/*
 * Keeps a caller-owned list of command handlers and a parallel CommandViewModels list in step, and
 * runs the add, edit and remove flow for commands in an editor panel. Two weak collection
 * subscriptions mirror changes in each direction. Each handler raises the other side's suppress
 * flag while it writes, so a change does not echo back. Adding opens a CommandPickerViewModel; a
 * picked command is either inserted at once or handed to a parameters editor, and closing that
 * editor by setting it to null saves into the handler list at _insertIdx.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common
{
    public class EditorCommandViewModel : SnapViewModelBase, IParentEditorViewModel, IEditorCommandViewModel
    {
        /// <summary>
        /// Subscription to the caller's handler list; its events reach OnCommandSequenceChanged,
        /// which creates, moves, replaces or disposes the matching view models.
        /// </summary>
        private readonly MvxNotifyCollectionChangedEventSubscription _commandCollectionChangedEventSubscription;
        /// <summary>
        /// Subscription to CommandViewModels; its events reach OnViewModelsCollectionChanged, which
        /// writes additions, removals and moves made through the view models back into the handler
        /// list.
        /// </summary>
        private readonly MvxNotifyCollectionChangedEventSubscription _viewModelsCollectionChangedEventSubscription;
        /// <summary>
        /// Shared with the caller: inserts, replacements and removals made here change the caller's
        /// list, and changes the caller makes are mirrored into CommandViewModels.
        /// </summary>
        private readonly ObservableCollection<CommandHandler> _commandHandlers;

        private readonly CommandDictionary _commands;

        /// <summary>
        /// Handed unchanged to every CommandPickerViewModel that InsertCommand creates.
        /// </summary>
        private readonly CommandScope[] _commandScopeFilter;
        private readonly IDialogPresenter _dialogPresenter;

        private readonly IEditingContextService _editingContextService;

        private readonly string _parentTitleKey;

        private readonly string _titleKey;

        // Scratch variable to hold parameter information of the
        // item we are adding/editing until the command is done
        private ICommandParametersEditorViewModel _commandParametersEditorViewModel;

        private string _deleteLabel;
        /// <summary>
        /// Target index for the command being added or edited. It equals the handler count for an
        /// append (set by InsertCommand), or the edited item's index (set by EditCommand).
        /// OnCommandSelected and SaveCommandChanges read it to choose between insert, replace and
        /// remove.
        /// </summary>
        private int _insertIdx;

        /// <summary>
        /// True only while SaveCommandChanges runs from the CommandParametersEditorViewModel
        /// setter, so a nested assignment of null during that save does not save a second time.
        /// </summary>
        private bool _parametersEditorIsBeingDismissed;
        private string _addLabel;
        private string _title;
        private string _parentTitle;

        /// <summary>
        /// True while OnViewModelsCollectionChanged writes into the handler list, so
        /// OnCommandSequenceChanged ignores the events those writes raise.
        /// </summary>
        private bool _suppressCommandCollectionChanged;
        /// <summary>
        /// True while view models are rebuilt or changed from the handler side, so
        /// OnViewModelsCollectionChanged does not write them back. Without it, each view model
        /// added in SyncCommandViewModels would insert its handler into the list a second time.
        /// </summary>
        private bool _suppressCommandViewModelsCollectionChanged;
        /// <summary>
        /// Raised only briefly while one sub-editor is swapped for another or cleared.
        /// </summary>
        private bool _suppressNavigationAnimation;
        private CommandPickerViewModel _commandPickerViewModel;
        private IPageSetEditor _editor;

        #region Constructor

        /// <param name="editor">The editor for this page set, for accessing the active user session</param>
        /// <param name="commands">list of commands for parent editor</param>
        /// <param name="titleKey">The resource key to use for translating the right side panel title</param>
        /// <param name="parentTitleKey">The resource key to use for translating the left side panel title</param>
        public EditorCommandViewModel(
            IPageSetEditor editor,
            ObservableCollection<CommandHandler> commands,
            string titleKey,
            string parentTitleKey, 
            CommandScope[] commandScopeFilter)
        {
            // Subscribed before SyncCommandViewModels fills the list; that fill runs with the
            // suppress flag set, so it does not reach the handler list.
            _viewModelsCollectionChangedEventSubscription = CommandViewModels.WeakSubscribe(OnViewModelsCollectionChanged);

            // The += below makes the service hold a strong reference to this instance until
            // Dispose(bool) removes the handler.
            _editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
            _editingContextService.EditingContextAboutToChange +=
                OnEditingContextAboutToChange;

            _titleKey = titleKey;
            _parentTitleKey = parentTitleKey;
            _commandScopeFilter = commandScopeFilter;
            // Editor must be set before SyncCommandViewModels, because every view model is created
            // with it.
            Editor = editor;
            
            _commands = new CommandDictionary();
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _commandHandlers = commands;
            _commandCollectionChangedEventSubscription = _commandHandlers.WeakSubscribe(OnCommandSequenceChanged);
            
            // Builds view models for handlers already in the list; later changes arrive only
            // through the two subscriptions.
            SyncCommandViewModels(); 
            
            // Needs the resource keys stored above.
            Localize();
        }

        #endregion

        #region Public Bindable Properties

        /// <summary>
        ///     Gets the delete label.
        /// </summary>
        /// <value>The delete label.</value>
        public string DeleteLabel
        {
            get => _deleteLabel;
            private set
            {
                // The ordinal check skips PropertyChanged when the text is unchanged, as when
                // Localize runs again with the same culture.
                if (string.Equals(_deleteLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deleteLabel = value;
                RaisePropertyChanged(nameof(DeleteLabel));
            }
        }

        /// <summary>
        ///     Gets the add label.
        /// </summary>
        /// <value>The add label.</value>
        public string AddLabel
        {
            get => _addLabel;
            private set
            {
                if (string.Equals(_addLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _addLabel = value;
                RaisePropertyChanged(nameof(AddLabel));
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _parentTitle = value;
                RaisePropertyChanged(nameof(ParentTitle));
            }
        }

        public bool ShowNavigationBar => true;
        public bool SuppressNavigationAnimation
        {
            get => _suppressNavigationAnimation;
            private set
            {
                if (_suppressNavigationAnimation == value)
                {
                    return;
                }
                _suppressNavigationAnimation = value;
                RaisePropertyChanged(() => SuppressNavigationAnimation);
            }
        }

        public bool DisableCommandEditing => false;
        public bool CanEditAndHasNoCommands => false;
        public string CommandEditingDisabledLabel => null;

        /// <summary>
        ///     Action viewmodels for this collection
        /// </summary>
        public ObservableCollection<CommandViewModel> CommandViewModels { get; } = new ObservableCollection<CommandViewModel>();

        /// <summary>
        ///     Gets the insert command.
        /// </summary>
        /// <value>The insert command.</value>
        public ICommand InsertCommand
            => _commands.Get(
                    () =>
                    {
                        // An index equal to the current count marks an append, which
                        // SaveCommandChanges treats as an insert rather than a replace. The new
                        // picker becomes the SubEditorViewModel, and its choice comes back through
                        // OnCommandSelected.
                        _insertIdx = _commandHandlers.Count;
                        CommandPickerViewModel = new CommandPickerViewModel(
                                                            Editor,
                                            "ActionEditorTitleLabel",
                                            OnCommandSelected,
                                            _commandScopeFilter);
                    },
                    "InsertCommand");

        /// <summary>
        ///     Gets the edit command.
        /// </summary>
        /// <value>The edit command.</value>
        public ICommand EditCommand
        => _commands.Get<CommandIdxPair>(
                param =>
                {
                    // NewIdx is the position that SaveCommandChanges will overwrite or remove when
                    // the parameters editor closes.
                    _insertIdx = param.NewIdx;
                    // If login fails, or the page set has no user, no editor opens, but _insertIdx
                    // keeps the index set above.
                    if (param.CommandViewModel.EditingRequiresAuthentication)
                    {
                        EnsureUserLoggedIn(
                            Editor?.PageSet?.User,
                            () =>
                            {
                                CommandParametersEditorViewModel = FactoryCommandParametersEditorViewModel(param.CommandViewModel);
                            });
                    }
                    else
                    {
                        CommandParametersEditorViewModel = FactoryCommandParametersEditorViewModel(param.CommandViewModel);
                    }
                },
                param => param.CommandViewModel.CanEdit,
                "EditCommand");

        /// <summary>
        ///     Gets the move command.
        /// </summary>
        /// <value>The move command.</value>
        public ICommand MoveCommand => new MvxCommand(() => { });

        /// <summary>
        ///     Gets the remove command.
        /// </summary>
        public ICommand RemoveCommand
        => _commands.Get<CommandIdxPair>(
                data =>
                {
                    // Only the handler list is changed here; OnCommandSequenceChanged then
                    // disposes and removes the matching view model.
                    _commandHandlers.Remove(data.CommandViewModel.Command);
                },
                "RemoveCommand");

        public CommandPickerViewModel CommandPickerViewModel
        {
            get => _commandPickerViewModel;
            set
            {
                if (Equals(_commandPickerViewModel, value))
                {
                    return;
                }

                // SubEditorViewModel is raised as well, because its getter falls back to the
                // picker when no parameters editor is open.
                _commandPickerViewModel = value;
                RaisePropertyChanged(() => InsertCommand);
                RaisePropertyChanged(() => SubEditorViewModel);
                RaisePropertyChanged(() => CommandPickerViewModel);
            }
        }

        public ICommandParametersEditorViewModel CommandParametersEditorViewModel
        {
            get => _commandParametersEditorViewModel;
            set
            {
                if (Equals(_commandParametersEditorViewModel, value))
                {
                    return;
                }

                // If the command picker pane is closing, we need to determine if we should save
                // any changes made in that session
                if (_commandParametersEditorViewModel != null &&
                    value == null &&
                    !_parametersEditorIsBeingDismissed)
                {
                    // The flag is set around the save, so any nested null assignment made while
                    // saving skips this block.
                    _parametersEditorIsBeingDismissed = true;
                    SaveCommandChanges();
                    _parametersEditorIsBeingDismissed = false;
                }

                // A dialog opens only on the change from no editor to a modal one; replacing one
                // open editor with another shows no new dialog.
                if (_commandParametersEditorViewModel == null &&
                    value != null && value is ModalViewModel modalViewModel)
                {
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(modalViewModel));
                }

                // The field is assigned only after the save, because SaveCommandChanges reads the
                // outgoing editor from it.
                _commandParametersEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
                RaisePropertyChanged(() => CommandParametersEditorViewModel);
            }
        }

        /// <summary>
        ///     Gets or sets <see cref="EditorCommandViewModel.SubEditorViewModel" />
        /// </summary>
        /// <value>
        ///     Resolves to <see cref="ICommandParametersEditorViewModel" />
        ///     or <see cref="CommandPickerViewModel" />
        /// </value>
        public IMvxViewModel SubEditorViewModel
        {
            // The parameters editor wins when both are set, the picker is shown otherwise, and
            // null means no sub-editor is open.
            get => (IMvxViewModel)_commandParametersEditorViewModel ?? CommandPickerViewModel;
            set
            {
                if (Equals(SubEditorViewModel, value))
                {
                    return;
                }

                // Null closes both; clearing the parameters editor this way saves its changes
                // through that property's setter.
                if (value == null)
                {
                    CommandParametersEditorViewModel = null;
                    CommandPickerViewModel = null;
                }

                // A value of any other type changes neither sub-editor, though PropertyChanged is
                // still raised below.
                if (value is ICommandParametersEditorViewModel eActionParamsEditorViewModel)
                {
                    CommandParametersEditorViewModel = eActionParamsEditorViewModel;
                }
                else if (value is CommandPickerViewModel eActionPickerViewModel)
                {
                    CommandPickerViewModel = eActionPickerViewModel;
                }

                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }
                _editor = value;
                RaisePropertyChanged(() => InsertCommand);
                RaisePropertyChanged(() => EditCommand);
                RaisePropertyChanged(() => Editor);
            }
        }

        #endregion

        #region public methods

        /// <inheritdoc />
        public void Localize()
        {
            // Title and ParentTitle are looked up by their resource keys in Strings.Culture. An
            // open picker is localized again too.
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            DeleteLabel = Strings.GenericDelete;
            AddLabel = Strings.AddAction;
            CommandPickerViewModel?.Localize();
        }
        #endregion

        #region private methods

        /// <summary>
        ///     Rebuilds <see cref="CommandViewModels" /> from the command handlers
        ///     without propagating the changes back to the command handlers.
        /// </summary>
        private void SyncCommandViewModels()
        {
            _suppressCommandViewModelsCollectionChanged = true;
            CommandViewModels.Clear();
            // A null handler list leaves CommandViewModels empty.
            if (_commandHandlers != null)
            {
                foreach (CommandHandler actionHandler in _commandHandlers)
                {
                    CommandViewModels.Add(
                        CommandViewModelFactory.CreateViewModel(actionHandler, Editor, true));
                }
            }

            _suppressCommandViewModelsCollectionChanged = false;
            RaisePropertyChanged(() => CanEditAndHasNoCommands);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching stops the service from calling OnEditingContextAboutToChange on this
                // instance.
                _editingContextService.EditingContextAboutToChange -=
                    OnEditingContextAboutToChange;
            }
        }

        private void OnCommandSelected(Snap.Core.Commands.Command selectedCommand)
        {
            if (selectedCommand != null)
            {
                // The new handler enters the handler list later, either directly in the else
                // branch below or through SaveCommandChanges once its parameters are set.
                CommandHandler newCommand = selectedCommand.FactoryCommandHandler();
                var viewModel =
                    CommandViewModelFactory.CreateViewModel(newCommand, Editor, true);
                // Commands that can be edited and ask to go straight to their parameters open the
                // parameters editor. Any other command, including one whose view model is null, is
                // inserted at _insertIdx at once.
                if (viewModel != null && viewModel.CanEdit && viewModel.AutoPushToParameterViewModel)
                {
                    if (viewModel.EditingRequiresAuthentication)
                    {
                        EnsureUserLoggedIn(
                            Editor?.PageSet?.User,
                            () =>
                            {
                                // The picker is cleared while SuppressNavigationAnimation is true,
                                // and the flag is back to false before the parameters editor
                                // becomes the SubEditorViewModel.
                                SuppressNavigationAnimation = true;
                                CommandPickerViewModel = null;
                                SuppressNavigationAnimation = false;
                                CommandParametersEditorViewModel = FactoryCommandParametersEditorViewModel(viewModel);
                            },
                            () =>
                            {
                                // On a failed or thrown login the picker stays open with its
                                // selection cleared.
                                CommandPickerViewModel.SelectedCommandPickerItem = null;
                            });
                    }
                    else
                    {
                        SuppressNavigationAnimation = true;
                        CommandPickerViewModel = null;
                        SuppressNavigationAnimation = false;
                        CommandParametersEditorViewModel = FactoryCommandParametersEditorViewModel(viewModel);
                    }
                }
                else
                {
                    CommandPickerViewModel = null;
                    // _insertIdx still holds the count set by InsertCommand, so this appends. The
                    // insert raises OnCommandSequenceChanged, which creates the matching view
                    // model.
                    _commandHandlers.Insert(_insertIdx, newCommand);
                }
            }
            else
            {
                // A null choice just closes the picker and adds nothing.
                CommandPickerViewModel = null;
            }
        }

        /// <summary>
        /// Being async void, it is not awaited by callers, so the callbacks run after the login
        /// completes, possibly after the caller has returned. A null user returns without invoking
        /// either callback.
        /// </summary>
        public static async void EnsureUserLoggedIn(
            IUser user,
            Action onSuccess = null,
            Action onFailure = null)
        {
            if (user == null)
            {
                return;
            }

            bool success = false;
            try
            {
                // The default token means the login is never cancelled from here; an exception is
                // swallowed and counts as failure.
                success = await user.EnsureUserLoggedIn(default(CancellationToken));
            }
            catch (Exception)
            {
            }

            if (success)
            {
                onSuccess?.Invoke();
            }
            else
            {
                onFailure?.Invoke();
            }
        }

        private void OnViewModelsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            if (_suppressCommandViewModelsCollectionChanged)
            {
                return;
            }

            // Writes to the handler list below would otherwise come back through
            // OnCommandSequenceChanged and add a second view model for each item.
            _suppressCommandCollectionChanged = true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each handler is inserted at its view model's index, so both lists keep one
                    // order; two view models added at 2 put their handlers at 2 and 3.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var viewModel = (CommandViewModel) e.NewItems[i];
                        _commandHandlers.Insert(e.NewStartingIndex + i, viewModel.Command);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var viewModel = (CommandViewModel) e.OldItems[i];
                        // Removal here goes by the handler object, not by index.
                        _commandHandlers.Remove(viewModel.Command);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var viewModel = (CommandViewModel) e.OldItems[i];
                        var param = new CommandIdxPair(
                            viewModel,
                            e.OldStartingIndex + i,
                            e.NewStartingIndex + i);
                        if (MoveCommand.CanExecute(param))
                        {
                            MoveCommand.Execute(param);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            _suppressCommandCollectionChanged = false;
            RaisePropertyChanged(() => CanEditAndHasNoCommands);
        }

        private void OnCommandSequenceChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            if (_suppressCommandCollectionChanged)
            {
                return;
            }

            // Changes made below to CommandViewModels would otherwise be written back into the
            // handler list.
            _suppressCommandViewModelsCollectionChanged = true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Handlers added by the caller get new view models at the same indexes.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        CommandViewModel viewModel =
                            CommandViewModelFactory.CreateViewModel(
                                (CommandHandler) e.NewItems[i],
                                Editor, false);
                        CommandViewModels.Insert(e.NewStartingIndex + i, viewModel);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        // Each pass takes OldStartingIndex again, because the next removed item
                        // slides into that slot; two items removed from index 3 remove position 3
                        // twice. Each view model is disposed before it leaves the list.
                        CommandViewModels[e.OldStartingIndex].Dispose();
                        CommandViewModels.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Moved items are first pulled out in order from OldStartingIndex, then
                    // inserted from NewStartingIndex, keeping their order. Moving one item from 0
                    // to 2 in [A,B,C] gives [B,C] after the pull and [B,C,A] after the insert.
                    var pulledItems = new System.Collections.Generic.List<CommandViewModel>();
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        pulledItems.Add(CommandViewModels[e.OldStartingIndex]);
                        CommandViewModels.RemoveAt(e.OldStartingIndex);
                    }

                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        CommandViewModels.Insert(e.NewStartingIndex + i, pulledItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Each replaced view model is disposed, removed and swapped for a new one
                    // built from the replacement handler at the same index. SaveCommandChanges
                    // causes this case when it writes an edited handler back.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        CommandViewModel viewModel =
                            CommandViewModelFactory.CreateViewModel(
                                (CommandHandler) e.NewItems[i],
                                Editor, false);
                        CommandViewModels[e.OldStartingIndex + i].Dispose();
                        CommandViewModels.RemoveAt(e.OldStartingIndex + i);
                        CommandViewModels.Insert(e.OldStartingIndex + i, viewModel);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset, as raised when the handler list is cleared, disposes every view model
                    // and empties CommandViewModels to match.
                    foreach (CommandViewModel viewModel in CommandViewModels)
                    {
                        viewModel.Dispose();
                    }
                    CommandViewModels.Clear();
                    break;
            }

            _suppressCommandViewModelsCollectionChanged = false;
            RaisePropertyChanged(() => CanEditAndHasNoCommands);
        }

        private void SaveCommandChanges()
        {
            if (_commandParametersEditorViewModel == null)
            {
                return;
            }
            
            CommandHandler commandHandler = _commandParametersEditorViewModel.Command;
            // An index equal to the count marks a new command. With 3 handlers, InsertCommand set
            // 3, so a valid handler is appended at 3 and an invalid one is dropped without
            // touching the list.
            if (_insertIdx == _commandHandlers.Count)
            {
                if (commandHandler.IsValid(Editor.PageSet))
                {
                    _commandHandlers.Insert(_insertIdx, commandHandler);
                }
            }
            else
            {
                // For an existing item at, say, index 1, a valid handler that is not Equal to the
                // stored one replaces it, which reaches OnCommandSequenceChanged as a Replace. An
                // equal one leaves the list and its events untouched.
                if (commandHandler.IsValid(Editor.PageSet))
                {
                    if (!_commandHandlers[_insertIdx]
                        .Equals(commandHandler))
                    {
                        _commandHandlers[_insertIdx] = commandHandler;
                    }
                }
                else
                {
                    // An edited command that no longer validates is removed by its index.
                    _commandHandlers.RemoveAt(_insertIdx);
                }
            }

            // Closes the modal dialog that the CommandParametersEditorViewModel setter opened,
            // after the handler list has been updated.
            if (_commandParametersEditorViewModel is ModalViewModel modalViewModel)
            {
                _dialogPresenter.CloseDialog(modalViewModel);
            }
            
        }

        private void OnEditingContextAboutToChange(
            object sender,
            EditingContextChangeArgs args)
        {
            // Clearing the parameters editor runs SaveCommandChanges through its setter, so edits
            // from the open session are saved before the editing context changes.
            SuppressNavigationAnimation = true;
            CommandParametersEditorViewModel = null;
            SuppressNavigationAnimation = false;
        }

        private ICommandParametersEditorViewModel FactoryCommandParametersEditorViewModel(
            CommandViewModel commandViewModel)
        {
            // The callback closes the editor by setting the property to null, which saves through
            // the setter.
            return commandViewModel.CreateParameterViewModel(
                "ActionEditorTitleLabel",
                Editor?.PageSet?.LanguageModel,
                () =>
                {
                    CommandParametersEditorViewModel = null;
                });
        }
        #endregion
    }
}
