/*
 * Edits the settings of a MiniSchedule command: a title, four button-data slots (first, next,
 * then, last) and a speak-headers flag. Each editable property reads and writes the command
 * directly and raises change notification only when the value differs. Localize fills the label
 * texts; the constructor calls it, and it can be called again later. ShowSubEditor opens a wizard
 * dialog for one slot, the wizard hands its result back through SaveButtonData, and a completion
 * callback closes the dialog and drops the wizard reference. Preview runs the command against the
 * resolved language model.
 */
using MvvmCross.Commands;
using System;
using Snap.Core.Commands;
using Snap.Core.ViewModels.Common;
using Snap.Core.EntityModel;
using Briteza.LanguageModel.Core;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Common;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public sealed class MiniScheduleParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
    {

        #region private variables
        /// <summary>
        /// The TitleValueText setter ignores any title longer than this many characters.
        /// </summary>
        private static readonly int MaxTitleLength = 200;
        private readonly MiniSchedule _command;
        /// <summary>
        /// Holds the open wizard dialog, or null after its completion callback has run;
        /// ShowSubEditor checks it to decide whether a None request should close a dialog.
        /// </summary>
        private MiniScheduleButtonEditorWizardViewModel _buttonEditorWizard;
        private readonly IDialogPresenter _dialogPresenter;
        /// <summary>
        /// Kept as a key rather than as text, so every Localize call resolves it again against the
        /// current culture.
        /// </summary>
        private readonly string _parentTitleKey;
        #endregion

        #region constructor
        public MiniScheduleParametersViewModel(MiniSchedule miniScheduleCommand, IPageSet pageSet, string parentTitleKey)
        {
            _command = miniScheduleCommand;
            _parentTitleKey = parentTitleKey;
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            Editor = pageSet.Editor;
            // Uses the language model of the elements placed on the selected button when that
            // helper returns one, and otherwise falls back to the page set's model.
            LanguageModel = BehaviorSupportButtonEditorViewModel.SelectedButtonElementPlacementsLanguageModel(Editor.Selection) ?? pageSet.LanguageModel;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            EditImage = resourceService.GetImage("edit.emf");

            // Executes the edited command itself, so a preview uses whatever values have been set
            // through these properties so far.
            Preview = new MvxCommand(() => _command.Execute(LanguageModel));

            // Runs after _parentTitleKey is assigned, because Localize resolves ParentTitle from
            // that key.
            Localize();
        }
        #endregion

        #region ISnapViewModel members

        public string ParentTitle
        {
            get => parentTitle;
            private set
            {
                if (string.Equals(parentTitle, value, StringComparison.Ordinal)) return;
                parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }
        private string parentTitle;

        public string TitleText
        {
            get => titleText;
            private set
            {
                if (string.Equals(titleText, value, StringComparison.Ordinal)) return;
                titleText = value;
                RaisePropertyChanged(() => TitleText);
            }
        }
        private string titleText;

        public string TitleValueText
        {
            // Has no backing field; the title lives on the command, so edits take effect on it at
            // once.
            get => _command.Title;
            set
            {
                if (string.Equals(TitleValueText, value, StringComparison.Ordinal)) return;
                // A null title is stored; a title over 200 characters leaves the command
                // unchanged, but the notification still fires, so a bound view reads the getter
                // again and gets the previous title back.
                if (value is null || value.Length <= MaxTitleLength) _command.Title = value;
                RaisePropertyChanged(() => TitleValueText);
            }
        }

        public IBritezaImage EditImage { get; }

        public string FirstTitleText
        {
            get => firstTitleText;
            private set
            {
                if (string.Equals(firstTitleText, value, StringComparison.Ordinal)) return;
                firstTitleText = value;
                RaisePropertyChanged(() => FirstTitleText);
            }
        }
        private string firstTitleText;

        public BehaviorSupportButtonData FirstButtonData
        {
            get => _command.FirstButtonData;
            set
            {
                // Static object.Equals tolerates nulls on either side and uses whatever equality
                // BehaviorSupportButtonData defines.
                if (Equals(FirstButtonData, value)) return;
                _command.FirstButtonData = value;
                RaisePropertyChanged(() => FirstButtonData);
            }
        }

        public string NextTitleText
        {
            get => nextTitleText;
            private set
            {
                if (string.Equals(nextTitleText, value, StringComparison.Ordinal)) return;
                nextTitleText = value;
                RaisePropertyChanged(() => NextTitleText);
            }
        }
        private string nextTitleText;


        public BehaviorSupportButtonData NextButtonData
        {
            get => _command.NextButtonData;
            set
            {
                if (Equals(NextButtonData, value)) return;
                _command.NextButtonData = value;
                RaisePropertyChanged(() => NextButtonData);
            }
        }

        public string ThenTitleText
        {
            get => thenTitleText;
            private set
            {
                if (string.Equals(thenTitleText, value, StringComparison.Ordinal)) return;
                thenTitleText = value;
                RaisePropertyChanged(() => ThenTitleText);
            }
        }
        private string thenTitleText;

        public BehaviorSupportButtonData ThenButtonData
        {
            get => _command.ThenButtonData;
            set
            {
                if (Equals(ThenButtonData, value)) return;
                _command.ThenButtonData = value;
                RaisePropertyChanged(() => ThenButtonData);
            }
        }

        public string LastTitleText
        {
            get => lastTitleText;
            private set
            {
                if (string.Equals(lastTitleText, value, StringComparison.Ordinal)) return;
                lastTitleText = value;
                RaisePropertyChanged(() => LastTitleText);
            }
        }
        private string lastTitleText;

        public BehaviorSupportButtonData LastButtonData
        {
            get => _command.LastButtonData;
            set
            {
                if (Equals(LastButtonData, value)) return;
                _command.LastButtonData = value;
                RaisePropertyChanged(() => LastButtonData);
            }
        }

        public string SpeakHeadersTitleText
        {
            get => speakHeadersTitleText;
            private set
            {
                if (string.Equals(speakHeadersTitleText, value, StringComparison.Ordinal)) return;
                speakHeadersTitleText = value;
                RaisePropertyChanged(() => SpeakHeadersTitleText);
            }
        }
        private string speakHeadersTitleText;

        public bool SpeakHeaders
        {
            // Stored on the command like the other editable values, with no copy kept here.
            get => _command.SpeakHeaders;
            set
            {
                if (SpeakHeaders == value) return;
                _command.SpeakHeaders = value;
                RaisePropertyChanged(() => SpeakHeaders);
            }
        }

        public string PreviewText
        {
            get => previewText;
            private set
            {
                if (string.Equals(previewText, value, StringComparison.Ordinal)) return;
                previewText = value;
                RaisePropertyChanged(() => PreviewText);
            }
        }
        private string previewText;
        public IMvxCommand Preview { get; }

        public ILanguageModel LanguageModel { get; }

        #endregion

        #region ICommandParametersEditorViewModel members
        /// <summary>
        /// Exposes the same MiniSchedule instance that these properties edit.
        /// </summary>
        public CommandHandler Command => _command;

        public string PageTitleText
        {
            get => pageTitleText;
            private set
            {
                if (string.Equals(pageTitleText, value, StringComparison.Ordinal)) return;
                pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }
        private string pageTitleText;

        public Type ActualViewModelType => GetType();
        #endregion

        #region public methods
        public void Localize()
        {
            // ParentTitle is looked up from the stored key in the Strings culture; the other
            // labels are read straight from Strings properties.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText = Strings.MiniScheduleCmdNameKey;
            
            TitleText = Strings.Title;
            FirstTitleText = Strings.First;
            NextTitleText = Strings.MiniScheduleNext;
            ThenTitleText = Strings.MiniScheduleThen;
            LastTitleText = Strings.Last;
            SpeakHeadersTitleText = Strings.SpeakHeaders;
            PreviewText = Strings.Preview;
        }

        /// <summary>
        /// None names no slot; passed to ShowSubEditor while a wizard is open, it closes that
        /// wizard.
        /// </summary>
        public enum MiniScheduleSubEditorType
        {
            None,
            First,
            Next,
            Then,
            Last
        }
        public void ShowSubEditor(MiniScheduleSubEditorType subEditor)
        {
            //if the wizard editor is open and they tried to open it again, just close it
            if (subEditor == MiniScheduleSubEditorType.None && _buttonEditorWizard is not null)
            {
                _dialogPresenter.CloseDialog(_buttonEditorWizard);
                // Returns without creating a new wizard.
                return;
            }

            // Passed to the wizard as its completion callback; clearing the reference keeps a
            // later None request from targeting a dialog that is already closed.
            void perform(ModalResult result)
            {
                _dialogPresenter.CloseDialog(_buttonEditorWizard);
                _buttonEditorWizard = null;
            }
            // Only one wizard reference is kept, so opening a second wizard replaces the stored
            // reference.
            _buttonEditorWizard = new MiniScheduleButtonEditorWizardViewModel(_command, subEditor, LanguageModel, SaveButtonData, Editor, perform);
            var dialogInfo = new StandardDialogInfo(_buttonEditorWizard, null);
            _dialogPresenter.ShowDialog(dialogInfo);
        }

        /// <summary>
        /// Routes the result through the public setters so that both the command and the bindings
        /// are updated; None and any other value reach the default branch and change nothing.
        /// </summary>
        private void SaveButtonData(MiniScheduleSubEditorType type, BehaviorSupportButtonData buttonData)
        {
            switch (type)
            {
                default:
                    break;
                case MiniScheduleSubEditorType.First:
                    FirstButtonData = buttonData;
                    break;
                case MiniScheduleSubEditorType.Next:
                    NextButtonData = buttonData;
                    break;
                case MiniScheduleSubEditorType.Then:
                    ThenButtonData = buttonData;
                    break;
                case MiniScheduleSubEditorType.Last:
                    LastButtonData = buttonData;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Assigned from pageSet.Editor in the constructor; the setter skips equal values and
        /// notifies otherwise.
        /// </summary>
        public IPageSetEditor Editor {
            get => editor;
            set {
                if (Equals(editor, value)) return;
                editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }
        private IPageSetEditor editor;
    }
}
