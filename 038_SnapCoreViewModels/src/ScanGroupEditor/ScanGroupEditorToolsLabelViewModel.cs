/*
 * Holds the localized captions for the scan group editor's tools (draw, erase, delete group,
 * scroll up, scroll down) next to the tools view model they label. Localize sets all five from the
 * string resources. The constructor calls it once, so the labels are filled before anything reads
 * them. A later call reassigns them and raises change notices only for captions whose text
 * differs.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.ScanGroupEditor
{
    public class ScanGroupEditorToolsLabelViewModel : SnapViewModelBase, ILocalizable
    {
        private string _drawLabel;
        private string _eraseLabel;
        private string _deleteGroupLabel;
        private string _scrollUpLabel;
        private string _scrollDownLabel;

        public ScanGroupEditorToolsLabelViewModel(ScanGroupEditorToolsViewModel scanGroupEditorToolsViewModel)
        {
            ScanGroupEditorToolsViewModel = scanGroupEditorToolsViewModel;

            Localize();
        }

        /// <summary>
        /// Set once from the constructor argument and exposed unchanged.
        /// </summary>
        public ScanGroupEditorToolsViewModel ScanGroupEditorToolsViewModel { get; }

        public string DrawLabel
        {
            get { return _drawLabel; }
            private set
            {
                // string.Equals on two strings compares ordinally and treats two nulls as equal,
                // so an unchanged caption raises no PropertyChanged; the other label setters
                // follow the same pattern.
                if (string.Equals(_drawLabel, value)) return;
                _drawLabel = value;
                RaisePropertyChanged(() => DrawLabel);
            }
        }

        public string EraseLabel
        {
            get { return _eraseLabel; }
            private set
            {
                if (string.Equals(_eraseLabel, value)) return;
                _eraseLabel = value;
                RaisePropertyChanged(() => EraseLabel);
            }
        }

        public string DeleteGroupLabel
        {
            get { return _deleteGroupLabel; }
            private set
            {
                if (string.Equals(_deleteGroupLabel, value)) return;
                _deleteGroupLabel = value;
                RaisePropertyChanged(() => DeleteGroupLabel);
            }
        }

        public string ScrollUpLabel
        {
            get { return _scrollUpLabel; }
            private set
            {
                if (string.Equals(_scrollUpLabel, value)) return;
                _scrollUpLabel = value;
                RaisePropertyChanged(() => ScrollUpLabel);
            }
        }

        public string ScrollDownLabel
        {
            get { return _scrollDownLabel; }
            private set
            {
                if (string.Equals(_scrollDownLabel, value)) return;
                _scrollDownLabel = value;
                RaisePropertyChanged(() => ScrollDownLabel);
            }
        }

        /// <summary>
        /// With every setter private, this is the only way the labels change after construction.
        /// </summary>
        public void Localize()
        {
            DrawLabel = Strings.ScanGroupDraw;
            EraseLabel = Strings.EraseTitle;
            DeleteGroupLabel = Strings.ScanGroupDelete;
            ScrollUpLabel = Strings.ScrollUpCue;
            ScrollDownLabel = Strings.ScrollDownCue;
        }
    }
}
