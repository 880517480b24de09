/*
 * Edits the flag byte of an AccessItReset command through four checkboxes. The constructor copies
 * the command's current bits into private fields and then fills the localized labels. After that,
 * each checkbox change that alters a value rebuilds the whole byte from all four fields and writes
 * it straight back to the command, so the command object changes in place while the editor is
 * open.
 */
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using System;
using Briteza.AccessIt;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public class ResetAccessItParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
    {
        /// <summary>
        /// The command is shared with the caller and exposed through Command; this view model
        /// writes its Flags directly, with no separate save step.
        /// </summary>
        private readonly AccessItReset _command;
        private readonly string _parentTitleKey;

        private bool _releaseClicks;
        private bool _releaseKeys;
        private bool _stopMoves;
        private bool _stopText;

        /// <summary>
        /// Init must run before any binding reads the checkbox properties; it sets the backing
        /// fields rather than the properties, so construction raises no change notifications and
        /// does not write the flags back.
        /// </summary>
        public ResetAccessItParametersViewModel(AccessItReset command, IPageSetEditor editor, string parentTitleKey)
        {
            _command = command;
            _parentTitleKey = parentTitleKey;
            Editor = editor;
            Init();
            Localize();
        }

        #region Public testable properties

        public string ParentTitle
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(ParentTitle));
            }
        }

        public string ReleaseKeysText
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(ReleaseKeysText));
            }
        }

        public string ReleaseClicksText
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(ReleaseClicksText));
            }
        }

        public string StopMovesText
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(StopMovesText));
            }
        }

        public string StopTextText
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(StopTextText));
            }
        }

        /// <summary>
        /// All four options share this shape: an unchanged value returns early; otherwise the field
        /// is stored, the change is announced, and OnOptionsUpdated recomputes the command flags
        /// from all four fields.
        /// </summary>
        public bool ReleaseKeys
        {
            get => _releaseKeys;
            set
            {
                if (_releaseKeys == value)
                    return;

                _releaseKeys = value;
                RaisePropertyChanged(nameof(ReleaseKeys));

                OnOptionsUpdated();
            }
        }

        public bool ReleaseClicks
        {
            get => _releaseClicks;
            set
            {
                if (_releaseClicks == value)
                    return;

                _releaseClicks = value;
                RaisePropertyChanged(nameof(ReleaseClicks));

                OnOptionsUpdated();
            }
        }

        public bool StopMoves
        {
            get => _stopMoves;
            set
            {
                if (_stopMoves == value)
                    return;

                _stopMoves = value;
                RaisePropertyChanged(nameof(StopMoves));

                OnOptionsUpdated();
            }
        }

        public bool StopText
        {
            get => _stopText;
            set
            {
                if (_stopText == value)
                    return;

                _stopText = value;
                RaisePropertyChanged(nameof(StopText));

                OnOptionsUpdated();
            }
        }

        #endregion

        #region ICommandParametersEditorViewModel implementation

        public CommandHandler Command => _command;

        public Type ActualViewModelType { get; } = typeof(ResetAccessItParametersViewModel);

        public string PageTitleText { get => field; private set {
                if (String.Equals(field, value, StringComparison.Ordinal)) return; field = value;
                RaisePropertyChanged(nameof(PageTitleText)); } }

        public IPageSetEditor Editor { get => field; set {
                if (Equals(field, value)) return; field = value;
                RaisePropertyChanged(nameof(Editor)); } }
        #endregion

        /// <summary>
        /// ParentTitle is resolved at call time from the key passed to the constructor, in the
        /// current Strings culture, while the other labels come straight from the Strings
        /// resources. Each setter skips equal text, so a repeated call raises notifications only
        /// for labels that changed.
        /// </summary>
        public void Localize()
        {
            PageTitleText     = Strings.AccessItResetCmdName;
            ParentTitle       = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            ReleaseKeysText   = Strings.AccessItResetParametersReleaseKeys;
            ReleaseClicksText = Strings.AccessItResetParametersReleaseClicks;
            StopMovesText     = Strings.AccessItResetParametersStopMoves;
            StopTextText      = Strings.AccessItResetParametersStopText;
        }

        private void Init()
        {
            // Each option is true when its bit is set in the command's current Flags; the bits are
            // tested independently, so any combination of the four can be shown.
            _releaseKeys   = _command.Flags.HasFlag(AccessItReset.ReleaseKeys  );
            _releaseClicks = _command.Flags.HasFlag(AccessItReset.ReleaseClicks);
            _stopMoves     = _command.Flags.HasFlag(AccessItReset.StopMoves    );
            _stopText      = _command.Flags.HasFlag(AccessItReset.StopText     );
        }

        private void OnOptionsUpdated()
        {
            // Starts from zero, so the result holds only the bits of the options checked now; for
            // example ReleaseKeys and StopText checked gives ReleaseKeys | StopText, and all
            // unchecked gives 0.
            byte flags = 0;

            if (_releaseKeys  ) flags |= AccessItReset.ReleaseKeys;
            if (_releaseClicks) flags |= AccessItReset.ReleaseClicks;
            if (_stopMoves    ) flags |= AccessItReset.StopMoves;
            if (_stopText     ) flags |= AccessItReset.StopText;

            _command.Flags = flags;
        }
    }
}
