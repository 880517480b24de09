/*
 * Lets the UI edit the text of an AccessItSendText command. The constructor stores the command and
 * the parent title key, sets the editor, fills the localized labels, and then loads the command's
 * current text into CommandText. After that, every change to CommandText is written straight back
 * to the command. Localize can be called again later to refresh the labels and the parent title.
 */
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using System;
using System.Linq;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    /// <summary>
    /// Snap ViewModel for editing and sendtext command
    /// </summary>
    public class SendTextParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
    {
        /// <summary>
        /// The command being edited; CommandText writes into it, and Command exposes it as a
        /// CommandHandler.
        /// </summary>
        private readonly AccessItSendText _command;
        /// <summary>
        /// Resource key looked up through Localizer each time Localize runs to produce ParentTitle.
        /// </summary>
        private readonly string _parentTitleKey;

        /// <summary>
        /// Starts null, so the constructor's assignment of a non-null command text raises a change
        /// and writes the same text back to the command; a null command text returns early instead.
        /// </summary>
        private string _commandText;

        public Type ActualViewModelType { get; } = typeof(SendTextParametersViewModel);

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="command">sendtext command from action properties view model</param>
        /// <param name="editor">mvvm editor instance.</param>
        /// <param name="parentTitleKey">title section of the action.</param>
        public SendTextParametersViewModel(AccessItSendText command, IPageSetEditor editor, string parentTitleKey)
        {
            _command = command;
            _parentTitleKey = parentTitleKey;
            Editor = editor;
            Localize();
            // Goes through the setter rather than the field so bound views are notified of the
            // initial text.
            CommandText = _command.Text;
        }

        private IPageSetEditor _editor;
        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                // Equals returns early for the same reference or two nulls, so no change is
                // raised.
                if (Equals(_editor, value))
                    return;
                _editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        /// <summary>
        /// Text value of the parent editor's title
        /// </summary>
        private string _parentTitle;
        public string ParentTitle
        {
            get { return _parentTitle; }
            private set
            {
                // string.Equals compares by value, so setting equal text again raises no change.
                if (string.Equals(_parentTitle, value))
                    return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        /// <summary>
        /// Localized text value for text label
        /// </summary>
        private string _textText;
        public string TextText
        {
            get { return _textText; }
            private set
            {
                if (string.Equals(_textText, value))
                    return;
                _textText = value;
                RaisePropertyChanged(() => TextText);
            }
        }

        /// <summary>
        /// Ui binding for the text input field.
        /// </summary>
        public string CommandText
        {
            get { return _commandText; }
            set
            {
                if (string.Equals(_commandText, value))
                    return;
                _commandText = value;
                RaisePropertyChanged(() => CommandText);
                // The command is updated after the notification, and any string, including empty
                // or null, is stored without checks.
                _command.Text = _commandText;
            }
        }

        public CommandHandler Command => _command;

        private string _pageTitleText;

        public string PageTitleText
        {
            get { return _pageTitleText; }
            private set
            {
                if (string.Equals(_pageTitleText, value))
                    return;
                _pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        public void Localize()
        {
            PageTitleText = Strings.AccessItSendTextCmdName;
            // Unlike the other labels, this title comes from a key passed in by the caller and is
            // resolved for the current Strings.Culture.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            TextText = Strings.ContentHeader_Text;
        }
    }
}
