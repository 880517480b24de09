/*
 * Supplies the localized text for the editor side panel's buttons. Localize copies each fixed
 * label from Strings. The visibility label is instead picked from the side panel view model's
 * ButtonVisibility flag. A weak subscription to that flag, made in the constructor and released by
 * Dispose, re-picks the visibility label whenever the flag changes, so only that one label depends
 * on runtime state.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor
{
    public class EditorSidePanelLabelsViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Property-change subscription to ButtonVisibility on EditorSidePanelViewModel. Dispose
        /// releases it and sets it to null, so a second Dispose does nothing.
        /// </summary>
        private IDisposable _buttonVisibilitySubscription;

        private string _undoButtonLabel;

        private string _redoButtonLabel;

        private string _scanGroupsLabel;

        private string _printLabel;

        private string _copyButtonLabel;

        private string _pasteButtonLabel;

        private string _selectAllButtonLabel;

        private string _multiSelectButtonLabel;

        private string _marqueeSelectButtonLabel;

        private string _visibilityButtonLabel;

        private string _deleteButtonLabel;

        private string _sortButtonLabel;

        public EditorSidePanelLabelsViewModel(EditorSidePanelViewModel editorSidePanelViewModel)
        {
            // Stored before subscribing and localizing, because both steps read ButtonVisibility
            // through this property.
            EditorSidePanelViewModel = editorSidePanelViewModel;
            _buttonVisibilitySubscription = EditorSidePanelViewModel.SafeWeakSubscribe<bool>(
                                                nameof(EditorSidePanelViewModel.ButtonVisibility),
                                                OnButtonVisibilityChanged);
            // Runs after the subscription exists, so the visibility label starts in line with the
            // current flag and stays in line with later changes.
            Localize();
        }

        /// <summary>
        /// Fixed for the lifetime of this object; the subscription and the visibility label both
        /// depend on it.
        /// </summary>
        public EditorSidePanelViewModel EditorSidePanelViewModel { get; }

        public string UndoButtonLabel
        {
            get
            {
                return _undoButtonLabel;
            }
            private set
            {
                // Ordinal comparison raises a change only when the text differs character for
                // character, so localizing again with unchanged strings raises nothing.
                if (string.Equals(_undoButtonLabel, value, StringComparison.Ordinal)) { return; }

                _undoButtonLabel = value;
                RaisePropertyChanged(() => UndoButtonLabel);
            }
        }

        public string RedoButtonLabel
        {
            get
            {
                return _redoButtonLabel;
            }
            private set
            {
                if (string.Equals(_redoButtonLabel, value, StringComparison.Ordinal)) { return; }

                _redoButtonLabel = value;
                RaisePropertyChanged(() => RedoButtonLabel);
            }
        }

        public string ScanGroupsLabel
        {
            get
            {
                return _scanGroupsLabel;
            }
            private set
            {
                if(string.Equals(_scanGroupsLabel, value, StringComparison.Ordinal)){ return; }
                
                _scanGroupsLabel = value;
                RaisePropertyChanged(() => ScanGroupsLabel);
            }
        }

        public string PrintLabel
        {
            get
            {
                return _printLabel;
            }
            private set
            {
                if(string.Equals(_printLabel, value, StringComparison.Ordinal)){ return; }
                
                _printLabel = value;
                RaisePropertyChanged(() => PrintLabel);
            }
        }

        public string CopyButtonLabel
        {
            get
            {
                return _copyButtonLabel;
            }
            private set
            {
                if (string.Equals(_copyButtonLabel, value, StringComparison.Ordinal)) { return; }

                _copyButtonLabel = value;
                RaisePropertyChanged(() => CopyButtonLabel);
            }
        }

        public string PasteButtonLabel
        {
            get
            {
                return _pasteButtonLabel;
            }
            private set
            {
                if (string.Equals(_pasteButtonLabel, value, StringComparison.Ordinal)) { return; }

                _pasteButtonLabel = value;
                RaisePropertyChanged(() => PasteButtonLabel);
            }
        }

        public string SelectAllButtonLabel
        {
            get
            {
                return _selectAllButtonLabel;
            }
            private set
            {
                if(string.Equals(_selectAllButtonLabel, value, StringComparison.Ordinal)) { return;}

                _selectAllButtonLabel = value;
                RaisePropertyChanged(() => SelectAllButtonLabel);
            }
        }

        public string MultiSelectButtonLabel
        {
            get
            {
                return _multiSelectButtonLabel;
            }
            private set
            {
                if(string.Equals(_multiSelectButtonLabel, value, StringComparison.Ordinal)) { return; }
                
                _multiSelectButtonLabel = value;
                RaisePropertyChanged(() => MultiSelectButtonLabel);
            }
        }

        public string MarqueeSelectButtonLabel
        {
            get
            {
                return _marqueeSelectButtonLabel;
            }
            private set
            {
                if(string.Equals(_marqueeSelectButtonLabel, value, StringComparison.Ordinal)){ return; }
                
                _marqueeSelectButtonLabel = value;
                RaisePropertyChanged(() => MarqueeSelectButtonLabel);
            }
        }

        /// <summary>
        /// The only label with two possible texts, and it is set only through
        /// UpdateVisibilityLabel.
        /// </summary>
        public string VisibilityButtonLabel
        {
            get
            {
                return _visibilityButtonLabel;
            }
            private set
            {
                if(string.Equals(_visibilityButtonLabel, value, StringComparison.Ordinal)){ return; }
                
                _visibilityButtonLabel = value;
                RaisePropertyChanged(() => VisibilityButtonLabel);
            }
        }
        
        public string DeleteButtonLabel
        {
            get
            {
                return _deleteButtonLabel;
            }
            private set
            {
                if(string.Equals(_deleteButtonLabel, value, StringComparison.Ordinal)){ return; }
                
                _deleteButtonLabel = value;
                RaisePropertyChanged(() => DeleteButtonLabel);
            }
        }
        
        public string SortButtonLabel
        {
            get
            {
                return _sortButtonLabel;
            }
            private set
            {
                if(string.Equals(_sortButtonLabel, value, StringComparison.Ordinal)){ return; }
                
                _sortButtonLabel = value;
                RaisePropertyChanged(() => SortButtonLabel);
            }
        }

        public void Dispose()
        {
            // The subscription is the only resource this class holds.
            _buttonVisibilitySubscription?.Dispose();
            _buttonVisibilitySubscription = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Can be called again to refresh every label. The visibility label goes through
        /// UpdateVisibilityLabel so that it keeps following ButtonVisibility rather than being
        /// fixed to one text.
        /// </summary>
        public void Localize()
        {
            UndoButtonLabel = Strings.UndoButtonLabel;
            RedoButtonLabel = Strings.RedoButtonLabel;
            ScanGroupsLabel = Strings.ScanGroups;
            PrintLabel = Strings.PrintPagesTitle;
            CopyButtonLabel = Strings.CopyTitle;
            PasteButtonLabel = Strings.PasteButtonLabel;
            SelectAllButtonLabel = Strings.SelectAllButtonLabel;
            MultiSelectButtonLabel = Strings.MultiSelectButtonLabel;
            MarqueeSelectButtonLabel = Strings.MarqueeSelectLabel;
            DeleteButtonLabel = Strings.GenericDelete;
            SortButtonLabel = Strings.GenericSort;

            UpdateVisibilityLabel();
        }

        /// <summary>
        /// Ignores the sender and arguments: any ButtonVisibility change just re-reads the flag.
        /// </summary>
        private void OnButtonVisibilityChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVisibilityLabel();
        }

        private void UpdateVisibilityLabel()
        {
            // ButtonVisibility true selects VisibilityButtonHideLabel and false selects
            // VisibilityButtonShowLabel. The setter skips notification when the chosen text is
            // already showing.
            VisibilityButtonLabel = EditorSidePanelViewModel.ButtonVisibility ? Strings.VisibilityButtonHideLabel : Strings.VisibilityButtonShowLabel;
        }
    }
}
