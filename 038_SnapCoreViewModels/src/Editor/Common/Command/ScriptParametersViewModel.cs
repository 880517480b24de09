/*
 * Keeps an editable view of a script command's lines in step with the script's own line
 * collection, and offers commands to add, edit, move, remove and preview those lines. Two
 * view-side collections mirror the script. ScriptLines holds one ScriptLineItem per script line,
 * and TitleAndScriptLines holds a TitleLineItem at index 0 followed by the same items, so its
 * indices are one higher. Changes flow both ways through two CollectionChanged handlers, and each
 * handler raises the other's suppress flag while it works so its own edits are not echoed back.
 * Line edits go through a ScriptButtonEditorWizardViewModel shown as a dialog; its save callback
 * writes into the script's lines, and that change reaches the view collections through the
 * script-side handler.
 */
using System.Collections.Specialized;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public sealed class ScriptParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, IDisposable
    {
        /// <summary>
        /// Carries a line with a source and a target index as the parameter of MoveLine; OldIdx and
        /// NewIdx are positions in the script's line collection.
        /// </summary>
        public class ScriptLineIndexPair
        {
            public BaseScriptParameterLine Line { get; }

            public int OldIdx { get; }

            public int NewIdx { get; }

            /// <summary>
            /// Single-index form: both indices are equal, so it describes no change of position.
            /// </summary>
            public ScriptLineIndexPair(BaseScriptParameterLine line, int idx)
            {
                Line = line;
                OldIdx = idx;
                NewIdx = idx;
            }

            public ScriptLineIndexPair(BaseScriptParameterLine line, int fromIdx, int toIdx)
            {
                Line = line;
                OldIdx = fromIdx;
                NewIdx = toIdx;
            }
        }

        /// <summary>
        /// Upper bound on title length; TitleValueText does not store longer values.
        /// </summary>
        private static readonly int MaxTitleLength = 200;
        private readonly Script _command;
        private readonly CommandDictionary _commands;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IBritezaImage _editImage;
        private string _parentTitle;
        private string _titleText;
        private string _addLineText;
        private string _previewText;
        private string _deleteText;
        private string _pageTitle;
        private ScriptButtonEditorWizardViewModel _buttonEditorWizard;
        /// <summary>
        /// Set by OnScriptLineViewModelsCollectionChanged while it writes into the script, so
        /// OnScriptLineCollectionChanged ignores the events those writes raise.
        /// </summary>
        private bool _suppressScriptLineCollectionChanged = false;
        /// <summary>
        /// Set by OnScriptLineCollectionChanged and InitializeScriptLines while they rebuild the
        /// view collections, so OnScriptLineViewModelsCollectionChanged does not push those edits
        /// back into the script.
        /// </summary>
        private bool _suppressScriptLineViewModelCollectionChanged = false;
        private readonly string _parentTitleKey;
        private IPageSetEditor _editor;

        /// <summary>
        /// One item per script line, in the script's order, so index i here matches index i in the
        /// script's lines.
        /// </summary>
        public ObservableCollection<ScriptLineItem> ScriptLines { get; } = new ObservableCollection<ScriptLineItem>();

        /// <summary>
        /// Holds the same item objects as ScriptLines, with a TitleLineItem at index 0, so script
        /// line i sits at index i + 1.
        /// </summary>
        public ObservableCollection<BaseScriptParameterLine> TitleAndScriptLines { get; } = new ObservableCollection<BaseScriptParameterLine>();

        public ScriptParametersViewModel(Script scriptCommand, IPageSet pageSet, string parentTitleKey)
        {
            _command = scriptCommand;
            // Both handlers are attached before InitializeScriptLines runs; that method raises the
            // view-side flag so its own fills are ignored.
            _command.ScriptLines.CollectionChanged += OnScriptLineCollectionChanged;
            ScriptLines.CollectionChanged += OnScriptLineViewModelsCollectionChanged;
            Editor = pageSet.Editor;
            // Uses the language model of the selected button placements when that lookup returns
            // one, and otherwise the page set's.
            LanguageModel = BehaviorSupportButtonEditorViewModel.SelectedButtonElementPlacementsLanguageModel(Editor.Selection) ?? pageSet.LanguageModel;
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _editImage = resourceService.GetImage("edit.emf");
            _commands = new CommandDictionary();
            InitializeScriptLines();
            // Must be assigned before Localize, which reads it to build ParentTitle.
            _parentTitleKey = parentTitleKey;
            Localize();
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

        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleText = value;
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        public string TitleValueText
        {
            get => _command.Title;
            set
            {
                // Compares against the script's stored title, so setting the current title again
                // raises nothing.
                if (string.Equals(TitleValueText, value, StringComparison.Ordinal))
                {
                    return;
                }

                // A null value or one of at most 200 characters is stored. Longer text is not
                // stored, but the notification below still fires, so a bound view re-reads the
                // unchanged title.
                if (!((value != null) && (value.Length > MaxTitleLength)))
                {
                    _command.Title = value;
                }

                RaisePropertyChanged(nameof(TitleValueText));
            }
        }

        public string AddLineText
        {
            get => _addLineText;
            private set
            {
                if (string.Equals(_addLineText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _addLineText = value;
                RaisePropertyChanged(nameof(AddLineText));
            }
        }

        public ICommand AddLine
        {
            get
            {
                return _commands.Get(() =>
                {
                    // Passes the current line count as the index. SaveLineData treats an index at
                    // or past the end as an append, so a saved line lands last. Example: with 3
                    // lines the wizard gets index 3 and the save calls Add.
                    ShowSubEditor(_command.ScriptLines.Count);
                });
            }
        }

        public ICommand EditLine
        {
            get
            {
                // Enabled only for lines of type ScriptLine, so the title row cannot be opened
                // here. The handler resolves the line's index and opens the sub-editor.
                return _commands.Get<BaseScriptParameterLine>(
                    ShowSubEditor,
                    line => line.Type == LineType.ScriptLine);
            }
        }

        public ICommand MoveLine
        {
            get
            {
                return _commands.Get<ScriptLineIndexPair>(
                    (ScriptLineIndexPair indexPair) =>
                {
                    // Guards Execute calls made without a prior CanExecute check; non-reorderable
                    // lines stay in place.
                    if (indexPair.Line.CanReorder == false)
                    {
                        return;
                    }
                    // When a bound view invokes this, the script's Move event reaches
                    // OnScriptLineCollectionChanged, which moves the matching items in both view
                    // collections. When OnScriptLineViewModelsCollectionChanged invokes it, that
                    // handler is suppressed, because the view side has already moved.
                    _command.ScriptLines.Move(indexPair.OldIdx, indexPair.NewIdx);
                },  indexPair => indexPair.Line.CanReorder);
            }
        }

        public ICommand RemoveLine
        {
            get
            {
                return _commands.Get<BaseScriptParameterLine>(
                    (BaseScriptParameterLine line) =>
                    {
                        // Only ScriptLineItem carries script data; any other line, such as the
                        // title, is ignored.
                        if ((line is ScriptLineItem itemToBeRemoved) == false)
                        {
                            return;
                        }
                        // Removes by the wrapped data object, so the script's Remove event drives
                        // the view collections unless that handler is suppressed.
                        _command.ScriptLines.Remove(itemToBeRemoved.LineData);
                    },  line => line.Type == LineType.ScriptLine);
            }
        }

        public string PreviewText
        {
            get => _previewText;
            private set
            {
                if (string.Equals(_previewText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _previewText = value;
                RaisePropertyChanged(nameof(PreviewText));
            }
        }

        public ICommand Preview
        {
            get
            {
                return _commands.Get(() =>
                {
                    // Runs the script command immediately with the resolved language model.
                    _command.Execute(LanguageModel);
                });
            }
        }

        public string DeleteText
        {
            get => _deleteText;
            private set
            {
                if (string.Equals(_deleteText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deleteText = value;
                RaisePropertyChanged(nameof(DeleteText));
            }
        }

        public Briteza.LanguageModel.Core.ILanguageModel LanguageModel { get; }

        public Snap.Core.Commands.CommandHandler Command
        {
            get
            {
                return _command;
            }
        }

        public string PageTitleText
        {
            get => _pageTitle;
            private set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitleText));
            }
        }

        /// <summary>
        /// Reports the runtime type, which is always ScriptParametersViewModel since the class is
        /// sealed.
        /// </summary>
        public Type ActualViewModelType => GetType();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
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
                // Notifies AddLine and EditLine as well, so bindings re-read these commands after
                // the editor changes.
                RaisePropertyChanged(nameof(AddLine));
                RaisePropertyChanged(nameof(EditLine));
                RaisePropertyChanged(nameof(Editor));
            }
        }

        public void Localize()
        {
            // The parent title comes from a resource key passed through the localizer with the
            // current culture; the other texts are read straight from Strings.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText = Strings.ScriptCmdNameKey;
            TitleText = Strings.Title;
            AddLineText = Strings.AddLine;
            PreviewText = Strings.Preview;
            DeleteText = Strings.GenericDelete;
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches both handlers so later changes to the script's lines no longer reach
                // this instance, then disposes any wizard still open.
                _command.ScriptLines.CollectionChanged -= OnScriptLineCollectionChanged;
                ScriptLines.CollectionChanged -= OnScriptLineViewModelsCollectionChanged;
                _buttonEditorWizard?.Dispose();
                _buttonEditorWizard = null;
            }
        }

        /// <summary>
        /// Only ScriptLineItem lines are opened. The index comes from a reference search over
        /// ScriptLines, whose order matches the script's.
        /// </summary>
        private void ShowSubEditor(BaseScriptParameterLine line)
        {
            if (line is ScriptLineItem scriptLine)
            {
                ShowSubEditor(FindScriptLineIndex(scriptLine.LineData));
            }
        }

        /// <summary>
        /// index is a position in the script's lines, or the line count for a new line. The wizard
        /// is kept in a field so the close callback can find its dialog and Dispose can release it.
        /// </summary>
        private void ShowSubEditor(int index)
        {
            _buttonEditorWizard = new ScriptButtonEditorWizardViewModel(
                _command,
                index,
                LanguageModel,
                SaveLineData,
                Editor,
                (result) =>
                {
                    // Closes this wizard's dialog and clears the field; the result value is not
                    // inspected here.
                    _dialogPresenter.CloseDialog(_buttonEditorWizard);
                    _buttonEditorWizard = null;
                });

            var args = new StandardDialogInfo(_buttonEditorWizard, null);
            _dialogPresenter.ShowDialog(args);
        }

        /// <summary>
        /// Save callback for the wizard. Example: with 2 lines, index 2 appends and index 1
        /// replaces the second line. The replacement raises Replace on the script, which
        /// OnScriptLineCollectionChanged turns into a fresh ScriptLineItem at the same place.
        /// </summary>
        private void SaveLineData(int index, BehaviorSupportButtonData buttonData)
        {
            if(index >= _command.ScriptLines.Count)
            {
                _command.ScriptLines.Add(buttonData);
            }
            else
            {
                _command.ScriptLines[index] = buttonData;
            }
        }

        /// <summary>
        /// Matches by reference on the wrapped data and returns the first position, or -1 when the
        /// data is absent.
        /// </summary>
        private int FindScriptLineIndex(BehaviorSupportButtonData buttonData)
        {
            for (int i = 0; i < ScriptLines.Count; ++i)
            {
                if (ScriptLines[i].LineData == buttonData)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Rebuilds both view collections from the script: it clears them, puts the title item
        /// first, then wraps each script line once and adds that same item to both. The view-side
        /// flag is raised for the duration so these edits are not written back into the script.
        /// </summary>
        private void InitializeScriptLines()
        {
            _suppressScriptLineViewModelCollectionChanged = true;
            ScriptLines.Clear();
            TitleAndScriptLines.Clear();
            TitleAndScriptLines.Add(new TitleLineItem(this));
            foreach (var line in _command.ScriptLines)
            {
                var scriptLineItem = new ScriptLineItem(line, _editImage);
                TitleAndScriptLines.Add(scriptLineItem);
                ScriptLines.Add(scriptLineItem);
            }
            _suppressScriptLineViewModelCollectionChanged = false;
        }

        /// <summary>
        /// Pushes edits made directly on ScriptLines into the script. It raises the script-side
        /// flag so the script's own events from these writes are ignored, since ScriptLines already
        /// holds the change. Replace and Reset are not mirrored.
        /// </summary>
        private void OnScriptLineViewModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_suppressScriptLineViewModelCollectionChanged)
            {
                return;
            }
            _suppressScriptLineCollectionChanged = true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added item's data is inserted at the matching script index. Example:
                    // two items added at index 1 go to script positions 1 and 2.
                    for (int i = 0; i < e.NewItems!.Count; i++)
                    {
                        var newItem = (ScriptLineItem)e.NewItems[i]!;
                        _command.ScriptLines.Insert(e.NewStartingIndex + i, newItem.LineData);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removal goes through the RemoveLine command, so its CanExecute rule applies
                    // and only lines of type ScriptLine are removed from the script.
                    foreach (ScriptLineItem item in e.OldItems!)
                    {
                        if (RemoveLine.CanExecute(item))
                        {
                            RemoveLine.Execute(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Each moved item becomes a ScriptLineIndexPair with shifted indices and goes
                    // through MoveLine, so lines whose CanReorder is false keep their place in the
                    // script.
                    for (int i = 0; i < e.OldItems!.Count; i++)
                    {
                        var item = (ScriptLineItem)e.OldItems[i]!;
                        var indexPair = new ScriptLineIndexPair(item, e.OldStartingIndex + i,
                            e.NewStartingIndex + i);
                        if (MoveLine.CanExecute(indexPair))
                        {
                            MoveLine.Execute(indexPair);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Not-supported
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Not-supported
                    break;
                default:
                    break;
            }
            _suppressScriptLineCollectionChanged = false;
        }

        /// <summary>
        /// Mirrors changes to the script's lines into ScriptLines and TitleAndScriptLines, keeping
        /// the +1 offset that the title item adds to the second collection. It raises the view-side
        /// flag so these inserts and removals are not written back into the script.
        /// </summary>
        private void OnScriptLineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_suppressScriptLineCollectionChanged)
            {
                return;
            }
            _suppressScriptLineViewModelCollectionChanged = true;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Wraps each new data object once and inserts the same item into both
                    // collections. Example: a line added at script index 2 goes to ScriptLines[2]
                    // and TitleAndScriptLines[3].
                    for (int i = 0; i < e.NewItems!.Count; i++)
                    {
                        var line = new ScriptLineItem((BehaviorSupportButtonData)e.NewItems[i]!, _editImage);
                        ScriptLines.Insert(e.NewStartingIndex + i, line);
                        TitleAndScriptLines.Insert(e.NewStartingIndex + i + 1, line);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removes at the same start index each time because the following items shift
                    // down. Example: removing 2 lines from index 1 calls RemoveAt(1) twice on
                    // ScriptLines and RemoveAt(2) twice on TitleAndScriptLines.
                    for (int i = 0; i < e.OldItems!.Count; i++)
                    {
                        ScriptLines.RemoveAt(e.OldStartingIndex);
                        TitleAndScriptLines.RemoveAt(e.OldStartingIndex + 1);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Takes the moved items out from the old start, keeping their order, then
                    // reinserts them from the new start in both collections. Example: moving the
                    // line at 0 to 2 removes ScriptLines[0] and TitleAndScriptLines[1], then
                    // inserts at 2 and 3.
                    var movedItems = new System.Collections.Generic.List<ScriptLineItem>();
                    for (int i = 0; i < e.OldItems!.Count; i++)
                    {
                        movedItems.Add(ScriptLines[e.OldStartingIndex]);
                        ScriptLines.RemoveAt(e.OldStartingIndex);
                        TitleAndScriptLines.RemoveAt(e.OldStartingIndex + 1);
                    }
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        ScriptLines.Insert(e.NewStartingIndex + i, movedItems[i]);
                        TitleAndScriptLines.Insert(e.NewStartingIndex + i + 1, movedItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Each replaced position gets a new ScriptLineItem wrapping the new data,
                    // swapped in at the same index in both collections.
                    for (int i = 0; i < e.OldItems!.Count; i++)
                    {
                        var newItem = new ScriptLineItem((BehaviorSupportButtonData)e.NewItems![i]!, _editImage);
                        ScriptLines.RemoveAt(e.OldStartingIndex + i);
                        ScriptLines.Insert(e.OldStartingIndex + i, newItem);
                        TitleAndScriptLines.RemoveAt(e.OldStartingIndex + i + 1);
                        TitleAndScriptLines.Insert(e.OldStartingIndex + i + 1, newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset rebuilds both collections from the script's current lines.
                    InitializeScriptLines();
                    break;
                default:
                    break;
            }
            _suppressScriptLineViewModelCollectionChanged = false;
        }
    }
}
