using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using SQLiteNetExtensions.Attributes;

namespace Snap.Core.EntityModel
{
    /// <summary>
    ///     Handles the data associated with a collection of <see cref="CommandHandler" /> instances to be executed when
    ///     performing some action.
    /// </summary>
    public class CommandSequence : IPersistable, INotifyPropertyChanged
    {
        /// <summary>
        /// The handlers exist in two forms: a live collection and a serialized string. The
        /// collection is built from the string on first read, and the string is rebuilt from the
        /// collection on read. Either field may be null.
        /// </summary>
        private ObservableCollection<CommandHandler> _commands;
        private string _serializedCommands;

        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandSequence" /> class.
        /// </summary>
        public CommandSequence() { }

        /// <summary>
        ///     Gets or sets the collection of Commands.
        /// </summary>
        [Ignore]
        public ObservableCollection<CommandHandler> Commands
        {
            get
            {
                // The collection is built only when missing. SetSerializedCommands nulls it so
                // that the next read rebuilds it from the newly loaded string. With no string
                // either, this yields an empty collection.
                if (_commands == null)
                {
                    _commands = _serializedCommands == null
                                    ? new ObservableCollection<CommandHandler>()
                                    : CommandSerializer.DeserializeCommandHandlers(_serializedCommands);
                    // Subscribe before the collection is handed out, so that every later add or
                    // remove keeps each handler's ParentCommandSequence in step.
                    _commands.CollectionChanged += OnCommandsCollectionChanged;
                    foreach (var handler in _commands)
                    {
                        handler.ParentCommandSequence = this;
                    }
                }
                return _commands;
            }
            set
            {
                // Assigning the same instance again returns here, so the collection never gets a
                // second CollectionChanged subscription.
                if (Equals(_commands, value))
                {
                    return;
                }
                if (_commands != null)
                {
                    _commands.CollectionChanged -= OnCommandsCollectionChanged;
                }
                _commands = value;
                // SerializedCommands is derived from the collection, so both properties are
                // reported as changed.
                OnPropertyChanged(nameof(SerializedCommands));
                OnPropertyChanged();
                // The cached string is dropped so it can't stand in for the new collection. After
                // assigning null, neither form exists, and the next read of Commands starts an
                // empty collection.
                _serializedCommands = null;
                if (_commands != null)
                {
                    _commands.CollectionChanged += OnCommandsCollectionChanged;
                    foreach (var handler in _commands)
                    {
                        handler.ParentCommandSequence = this;
                    }
                }
            }
        }

        /// <summary>
        ///     Factory method for creating a new instance of CommandSequence.
        /// </summary>
        /// <returns>A new instance of CommandSequence.</returns>
        public static CommandSequence Factory() { return new CommandSequence(); }

        /// <summary>
        ///     Creates a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of a CommandSequence object.</returns>
        public CommandSequence DeepCopy()
        {
            // Id, SerializedCommands, ButtonId and Button are excluded. The copy therefore has Id
            // 0 and no owning button until one is assigned and it is saved.
            var sequenceCopy = new CommandSequence();
            CopyMonitor.PerformCopy(
                this,
                sequenceCopy,
                context =>
                {
                    // Each handler is deep copied, so the copy and this sequence never share a
                    // handler instance.
                    var commandsCopy =
                        new ObservableCollection<CommandHandler>(
                            Commands.Select(cmd => cmd.DeepCopy()));

                    context.Set(nameof(Commands), commandsCopy);

                    context.DontCopy(nameof(Id));
                    context.DontCopy(nameof(SerializedCommands));
                    context.DontCopy(nameof(ButtonId));
                    context.DontCopy(nameof(Button));
                }
            );
            return sequenceCopy;
        }

        /// <summary>
        ///     Used only by tests
        /// </summary>
        /// <param name="button"></param>
        public void __InternalSetButton(Button button) { Button = button; }

        /// <summary>
        /// Loading a new string discards the live collection; Commands rebuilds it from this string
        /// on the next read.
        /// </summary>
        private void SetSerializedCommands(string serializedCommands)
        {
            _serializedCommands = serializedCommands;
            _commands = null;
        }

        /// <summary>
        /// Once the live collection exists, every read reserializes it. Edits made through Commands
        /// therefore reach the database on Insert or Update with no dirty tracking.
        /// </summary>
        private string GetSerializedCommands()
        {
            _serializedCommands
                = _commands != null
                      ? CommandSerializer.GetSerializedCommands(_commands)
                      : _serializedCommands;
            return _serializedCommands;
        }

        private void OnCommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Move lists the same item in both NewItems and OldItems. Carrying on would call
            // OnAboutToBeDeleted and clear the parent of an item that is still in the list.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                return; // Don't serialize when we are in movement.
            }
            if (e.NewItems != null)
            {
                foreach (var model in e.NewItems.Cast<CommandHandler>())
                {
                    model.ParentCommandSequence = this;
                }
            }
            // Removed handlers are notified before their parent is cleared, so the hook still sees
            // this sequence. Clear raises Reset with OldItems null, so handlers removed by Clear
            // get neither call.
            if (e.OldItems != null)
            {
                foreach (var model in e.OldItems.Cast<CommandHandler>())
                {
                    model.OnAboutToBeDeleted();
                    model.ParentCommandSequence = null;
                }
            }
        }

        /// <summary>
        ///     Create a command sequence edit operation.  Used only by tests.
        /// </summary>
        /// <param name="editOperation">The edit operation to be performed.</param>
        /// <param name="cmdHandler">The command handler to be operated upon.</param>
        /// <param name="oldIndex">The original index of the command handler.</param>
        /// <param name="newIndex">The new index of the command handler.</param>
        /// <param name="descriptionKey">An I18N key for the description of the action.</param>
        /// <returns></returns>
        public IEditOperation FactoryCommandSequenceEditOperation(
            CommandEditOperation editOperation,
            CommandHandler cmdHandler,
            int oldIndex,
            int newIndex,
            string descriptionKey = null)
        {
            return new CommandSequenceEditOperation(this, editOperation, cmdHandler, oldIndex, newIndex, descriptionKey);
        }

        /// <summary>
        ///     Represents an edit operation on a <see cref="CommandSequence" />.
        /// </summary>
        private class CommandSequenceEditOperation : IEditOperation
        {
            /// <summary>
            /// Each ExecuteAndInvert applies the edit and then turns this object into its inverse.
            /// Calling it again undoes the edit, and calling it a third time redoes it.
            /// </summary>
            private readonly CommandSequence _target;
            private ObservableCollection<CommandHandler> _clearedCommands;
            private CommandHandler _command;
            private CommandEditOperation _editOperation;
            private int _newIndex;
            private int _oldIndex;
            private ObservableCollection<CommandHandler> _removedLinks;

            /// <summary>
            ///     Initializes a new instance of the <see cref="CommandSequenceEditOperation" /> class.
            /// </summary>
            /// <param name="target">The <see cref="CommandSequence" /> target for this edit operation.</param>
            /// <param name="action">The action to be performed by this operation.</param>
            /// <param name="command">The command handler affected by the operation, if any.</param>
            /// <param name="oldIndex">The affected index.</param>
            /// <param name="newIndex">The new index, when applicable.</param>
            /// <param name="descriptionKey">The I18N key for a description of this operation.</param>
            public CommandSequenceEditOperation(
                CommandSequence target,
                CommandEditOperation action,
                CommandHandler command,
                int oldIndex,
                int newIndex,
                string descriptionKey)
            {
                _target = target;
                _editOperation = action;
                _command = command;
                _oldIndex = oldIndex;
                _newIndex = newIndex;
                DescriptionKey = descriptionKey;
            }

            /// <inheritdoc />
            public string DescriptionKey { get; }

            /// <inheritdoc />
            public void ExecuteAndInvert()
            {
                // Insert and Remove both use _newIndex, and Remove re-inserts _command on undo. A
                // Remove operation must therefore be built with the position in newIndex and the
                // removed handler as cmdHandler.
                if (_editOperation == CommandEditOperation.Insert)
                {
                    _target.Commands.Insert(_newIndex, _command);
                    _editOperation = CommandEditOperation.Remove;
                }
                else if (_editOperation == CommandEditOperation.Remove)
                {
                    _target.Commands.RemoveAt(_newIndex);
                    _editOperation = CommandEditOperation.Insert;
                }
                else if (_editOperation == CommandEditOperation.Move)
                {
                    // The indices swap, so Move(1, 3) becomes Move(3, 1) for the inverse.
                    _target.Commands.Move(_oldIndex, _newIndex);
                    var tmp = _oldIndex;
                    _oldIndex = _newIndex;
                    _newIndex = tmp;
                }
                else if (_editOperation == CommandEditOperation.Replace)
                {
                    // Replace command won't be used to add new items.
                    var oldCommand = _target.Commands[_newIndex];
                    // An empty slot leaves the collection and this operation unchanged. Otherwise
                    // the displaced handler is kept in _command, so the next call puts it back.
                    if (oldCommand == null)
                    {
                        return;
                    }
                    _target.Commands[_newIndex] = _command;
                    _command = oldCommand;
                }
                else if (_editOperation == CommandEditOperation.Clear)
                {
                    // The snapshot must be taken before Clear empties the live collection.
                    // UndoClear appends, so it restores the original order only if the list is
                    // still empty at that point.
                    _clearedCommands = new ObservableCollection<CommandHandler>(_target.Commands);
                    _target.Commands.Clear();
                    _newIndex = _oldIndex = 0;
                    _editOperation = CommandEditOperation.UndoClear;
                }
                else if (_editOperation == CommandEditOperation.UndoClear)
                {
                    foreach (var command in _clearedCommands)
                    {
                        _target.Commands.Add(command);
                    }
                    _newIndex = _oldIndex = 0;
                    _editOperation = CommandEditOperation.Clear;
                }
                else if (_editOperation == CommandEditOperation.RemoveLinks)
                {
                    // Links are copied to a separate list first, because removing from the live
                    // collection while enumerating it would throw. InsertLinks appends them, so
                    // [A, L1, B] becomes [A, B] and then [A, B, L1].
                    _removedLinks = new ObservableCollection<CommandHandler>(_target.Commands.OfType<Link>());
                    foreach (var l in _removedLinks)
                    {
                        _target.Commands.Remove(l);
                    }
                    _editOperation = CommandEditOperation.InsertLinks;
                }
                else if (_editOperation == CommandEditOperation.InsertLinks)
                {
                    foreach (var l in _removedLinks)
                    {
                        _target.Commands.Add(l);
                    }
                    _editOperation = CommandEditOperation.RemoveLinks;
                }
                // Every kind of edit ends by refreshing the page's active content updaters, except
                // a Replace on an empty slot. Button must be set; Page may be null.
                _target.Button.Page?.RefreshActiveContentUpdaters();
            }

            /// <inheritdoc />
            public void Persist()
            {
                // Persisting goes through the owning button rather than through this sequence's
                // own Save.
                _target.Button.Save();
            }

            /// <summary>
            ///     Combines this operation with a provided operation, if possible.
            /// </summary>
            /// <param name="with"><see cref="IEditOperation" /> to attempt to combine into this operation.</param>
            /// <param name="simulate">
            ///     If true, the result will be returned, but this operation will not be changed.  Otherwise, this
            ///     operation will be changed to its combined value.
            /// </param>
            /// <returns><see langword="true" /> if the provided operation was combinable, otherwise <see langword="false" />.</returns>
            public bool TryCombine(IEditOperation with, bool simulate = false) { return false; }
        }

        #region Persisted columns

        /// <summary>
        /// Id 0 means the row is not stored yet: DoSave inserts instead of updating, and Remove
        /// succeeds without touching the database.
        /// </summary>
        private int _Id;

        [PrimaryKey]
        [AutoIncrement]
        public int Id
        {
            get => _Id;
            private set
            {
                if (_Id == value)
                {
                    return;
                }
                _Id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the serialized form of this sequence of commands.
        /// </summary>
        public string SerializedCommands
        {
            get => GetSerializedCommands();
            private set
            {
                // The comparison is ordinal against the cached string. An equal value keeps the
                // current live collection instead of discarding it for a rebuild.
                if (string.Equals(_serializedCommands, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetSerializedCommands(value);
                // The setter discards the live collection, so Commands is reported as changed too.
                OnPropertyChanged(nameof(Commands));
                OnPropertyChanged();
            }
        }

        private int _ButtonId;

        /// <summary>
        /// ButtonId is copied from Button.Id on every DoSave and reset to 0 by DoRemove.
        /// </summary>
        [ForeignKey(typeof(Button))]
        public int ButtonId
        {
            get => _ButtonId;
            private set
            {
                if (_ButtonId == value)
                {
                    return;
                }
                _ButtonId = value;
                OnPropertyChanged();
            }
        }

        private Button _Button;

        [OneToOne]
        public Button Button
        {
            get => _Button;
            private set
            {
                if (Equals(_Button, value))
                {
                    return;
                }
                _Button = value;
                OnPropertyChanged();
            }
        }

        #endregion Persisted columns

        #region I/O

        /// <summary>
        ///     Perform a safe save of this entity to the database.
        /// </summary>
        /// <param name="bSaveChildren"></param>
        /// <returns>True on success, false otherwise.</returns>
        public bool Save(bool bSaveChildren = true)
        {
            // DoSave runs inside the page's save transaction. If Button, ElementReference or Page
            // is missing, the result is false and nothing is written.
            return Button?.ElementReference?.Page?.PerformSaveTransaction(DoSave) ?? false;
        }

        /// <summary>
        ///     Remove this entity from the database.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        public bool Remove()
        {
            // A sequence that was never stored (Id 0) counts as removed and skips the transaction
            // entirely.
            return Id == 0 || Button?.ElementReference?.Page?.PerformSaveTransaction(DoRemove) == true;
        }

        /// <summary>
        /// This is the destructor argument for BindText16. SQLite treats -1 as SQLITE_TRANSIENT and
        /// copies the text, so the temporary ToString() result need not outlive the bind.
        /// </summary>
        private static readonly IntPtr NegativePointer = new IntPtr(-1);

        private bool DoSave()
        {
            // When the button has no Id yet, its Save result is returned in place of the rest of
            // this method.
            if (Button.Id == 0)
            {
                return Button.Save();
            }
            ButtonId = Button.Id;

            // Child commands are saved before the sequence row is written. SerializedCommands is
            // recomputed from Commands during Insert or Update.
            foreach (var c in Commands)
            {
                c.Save();
            }

            if (Id == 0)
            {
                // Zero rows affected counts as failure, and the link table is left as it was.
                if (Button.ElementReference.Page.PageSet.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                if (Button.ElementReference.Page.PageSet.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }
            // The link rows are rewritten only after the sequence row itself has been stored.
            return UpdateButtonPageLinks();
        }

        private bool DoRemove()
        {
            if (Id != 0)
            {
                if (Button.ElementReference.Page.PageSet.Execute(db => db.Delete(this) == 0))
                {
                    return false;
                }
            }
            // Id is reset before the links are rewritten. DoUpdateButtonPageLinks then deletes
            // this button's link rows and stops before reinserting any.
            Id = 0;
            var updateResult = UpdateButtonPageLinks();
            foreach (var cmdHandler in Commands)
            {
                cmdHandler.OnAboutToBeDeleted();
            }
            // ButtonId is cleared last because the DELETE in DoUpdateButtonPageLinks filters on
            // it.
            ButtonId = 0;
            return updateResult;
        }

        private bool UpdateButtonPageLinks() { return Button.ElementReference.Page.PageSet.Execute(DoUpdateButtonPageLinks); }

        /// <summary>
        /// This method rebuilds the whole ButtonPageLink set for ButtonId: first delete every row,
        /// then insert one row per linking command. ButtonId is an int, so formatting it into the
        /// DELETE text adds only digits.
        /// </summary>
        private bool DoUpdateButtonPageLinks(SQLiteConnection db)
        {
            var sqlStatement = string.Empty;
            IDbStatement preparedStatement = null;
            var api = db.Platform.SQLiteApi;
            var handle = db.Handle;
            if (api == null || handle == null)
            {
                return false;
            }
            // First clear object's Button Links
            sqlStatement = string.Format(
                "DELETE FROM {0} WHERE {1} = {2}",
                ButtonPageLink.TableName,
                ButtonPageLink.ButtonIdColumn,
                ButtonId);
            // A failed prepare returns false. Otherwise the statement is finalized straight after
            // its single step, whether or not that step succeeded.
            preparedStatement = api.Prepare2(handle, sqlStatement);
            if (preparedStatement == null)
            {
                return false;
            }
            var resultCode = api.Step(preparedStatement);
            api.Finalize(preparedStatement);
            if (resultCode != Result.Done)
            {
                return false;
            }
            // The search index is reset once the old links are gone, even on the removal path that
            // inserts none.
            Button.ElementReference.Page.PageSet.SearchEngine?.ResetIndex(true);
            if (Id == 0)
            {
                return true;
            }
            // Save all Button Links
            sqlStatement = "INSERT INTO " + ButtonPageLink.TableName + " (" + ButtonPageLink.ButtonIdColumn + ", "
                           + ButtonPageLink.PageUniqueIdColumn + ") VALUES (?, ?)";

            // One prepared INSERT is reused for every link. Reset after each step allows
            // rebinding, and parameter indices start at 1.
            preparedStatement = api.Prepare2(handle, sqlStatement);
            if (preparedStatement == null)
            {
                return false;
            }
            foreach (var c in Commands)
            {
                // We only care about LINK commands.
                if (!(c is ISearchableLinkingCommand cmd))
                {
                    continue;
                }
                api.BindInt64(preparedStatement, 1, ButtonId);
                api.BindText16(
                    preparedStatement,
                    2,
                    cmd.GetLinkedPageUniqueId(Button.ElementReference.Page.PageSet).ToString(),
                    -1,
                    NegativePointer);
                resultCode = api.Step(preparedStatement);
                // On a failed step the statement is finalized before returning, so it is not left
                // open. Rows inserted earlier in the loop remain, subject to the surrounding save
                // transaction.
                if (resultCode != Result.Done)
                {
                    api.Finalize(preparedStatement);
                    return false;
                }
                api.Reset(preparedStatement);
            }
            api.Finalize(preparedStatement);
            return true;
        }

        #endregion I/O

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) { OnPropertyChanged(new PropertyChangedEventArgs(propertyName)); }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs) { PropertyChanged?.Invoke(this, eventArgs); }
    }
}
