/*
 * Lets the user pick which message-bar function a button should perform, with one labelled command
 * per Choice plus cancel. Each pick command stores its Choice in ButtonChoice and then closes with
 * Ok. Cancel stores None and closes with Cancel, so the result callback given to the constructor
 * can read ButtonChoice to learn what was picked. The vocabulary planner option is hidden, and its
 * command disabled, when the page set lacks that capability. Label texts come from the Strings
 * resources and are refreshed through Localize.
 */
using System;
using System.Windows.Input;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content;

public class MessageBarButtonChooserViewModel : ModalViewModel, ILocalizable
{
    /// <summary>
    /// The page set is queried only for its vocabulary planner capability.
    /// </summary>
    private readonly IPageSet _pageSet;

    private string _speakLabel;
    private string _clearLabel;
    private string _deleteLabel;
    private string _toggleChatLabel;
    private string _copyToLabel;
    private string _shareLabel;
    private string _undoLabel;
    private string _redoLabel;
    private string _pauseAccessMethodLabel;
    private string _toggleVocabularyPlannerLabel;
    private string _cancelLabel;

    /// <summary>
    /// The last picked option; it stays None until a command runs.
    /// </summary>
    private Choice _buttonChoice;

    /// <summary>
    /// Localize runs here so every label is filled before anything reads it.
    /// </summary>
    public MessageBarButtonChooserViewModel(IPageSet pageSet, Action<ModalResult> resultAction) : base(resultAction)
    {
        _pageSet = pageSet;
        Localize();
    }

    /// <summary>
    /// Each label setter compares ordinally and raises PropertyChanged only when the text actually
    /// changes, so repeating Localize with an unchanged culture sends no notifications.
    /// </summary>
    public string SpeakLabel
    {
        get => _speakLabel;
        private set
        {
            if (string.Equals(_speakLabel, value, StringComparison.Ordinal))
                return;
            _speakLabel = value;
            RaisePropertyChanged(nameof(SpeakLabel));
        }
    }

    public string ClearLabel
    {
        get => _clearLabel;
        private set
        {
            if (string.Equals(_clearLabel, value, StringComparison.Ordinal))
                return;
            _clearLabel = value;
            RaisePropertyChanged(nameof(ClearLabel));
        }
    }

    public string DeleteLabel
    {
        get => _deleteLabel;
        private set
        {
            if (string.Equals(_deleteLabel, value, StringComparison.Ordinal))
                return;
            _deleteLabel = value;
            RaisePropertyChanged(nameof(DeleteLabel));
        }
    }

    public string ToggleChatLabel
    {
        get => _toggleChatLabel;
        private set
        {
            if (string.Equals(_toggleChatLabel, value, StringComparison.Ordinal))
                return;
            _toggleChatLabel = value;
            RaisePropertyChanged(nameof(ToggleChatLabel));
        }
    }

    public string CopyToLabel
    {
        get => _copyToLabel;
        private set
        {
            if (string.Equals(_copyToLabel, value, StringComparison.Ordinal))
                return;
            _copyToLabel = value;
            RaisePropertyChanged(nameof(CopyToLabel));
        }
    }

    public string ShareLabel
    {
        get => _shareLabel;
        private set
        {
            if (string.Equals(_shareLabel, value, StringComparison.Ordinal))
                return;
            _shareLabel = value;
            RaisePropertyChanged(nameof(ShareLabel));
        }
    }

    public string UndoLabel
    {
        get => _undoLabel;
        private set
        {
            if (string.Equals(_undoLabel, value, StringComparison.Ordinal))
                return;
            _undoLabel = value;
            RaisePropertyChanged(nameof(UndoLabel));
        }
    }

    public string RedoLabel
    {
        get => _redoLabel;
        private set
        {
            if (string.Equals(_redoLabel, value, StringComparison.Ordinal))
                return;
            _redoLabel = value;
            RaisePropertyChanged(nameof(RedoLabel));
        }
    }

    public string PauseAccessMethodLabel
    {
        get => _pauseAccessMethodLabel;
        private set
        {
            if (string.Equals(_pauseAccessMethodLabel, value, StringComparison.Ordinal))
                return;
            _pauseAccessMethodLabel = value;
            RaisePropertyChanged(nameof(PauseAccessMethodLabel));
        }
    }

    public string ToggleVocabularyPlannerLabel
    {
        get => _toggleVocabularyPlannerLabel;
        private set
        {
            if (string.Equals(_toggleVocabularyPlannerLabel, value, StringComparison.Ordinal))
                return;
            _toggleVocabularyPlannerLabel = value;
            RaisePropertyChanged(nameof(ToggleVocabularyPlannerLabel));
        }
    }

    public string CancelLabel
    {
        get => _cancelLabel;
        private set
        {
            if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                return;
            _cancelLabel = value;
            RaisePropertyChanged(nameof(CancelLabel));
        }
    }

    /// <summary>
    /// Public setter with the same change check as the labels; the private Close overloads set it
    /// just before the dialog closes.
    /// </summary>
    public Choice ButtonChoice
    {
        get => _buttonChoice;
        set
        {
            if (_buttonChoice == value)
                return;
            _buttonChoice = value;
            RaisePropertyChanged(nameof(ButtonChoice));
        }
    }

    /// <summary>
    /// True when the page set lacks the vocabulary planner capability; it is computed on every
    /// read, so it follows the page set's current state.
    /// </summary>
    public bool ToggleVocabularyPlannerChoiceHidden => !_pageSet.HasVocabPlannerCapability;

    /// <summary>
    /// Each command getter asks Commands.Get for a command that calls Close with its Choice, and
    /// every such pick reports Ok.
    /// </summary>
    public ICommand SpeakCmd => Commands.Get(() => Close(Choice.Speak));

    public ICommand ClearCmd => Commands.Get(() => Close(Choice.Clear));

    public ICommand DeleteCmd => Commands.Get(() => Close(Choice.Delete));

    public ICommand ToggleChatCmd => Commands.Get(() => Close(Choice.ToggleChat));

    public ICommand CopyToCmd => Commands.Get(() => Close(Choice.CopyTo));

    public ICommand ShareCmd => Commands.Get(() => Close(Choice.Share));

    public ICommand UndoCmd => Commands.Get(() => Close(Choice.Undo));

    public ICommand RedoCmd => Commands.Get(() => Close(Choice.Redo));

    public ICommand PauseAccessMethodCmd => Commands.Get(() => Close(Choice.PauseAccessMethod));

    /// <summary>
    /// This is the only command with a can-execute check: the negation of
    /// ToggleVocabularyPlannerChoiceHidden, so it cannot run while the option is hidden.
    /// </summary>
    public ICommand ToggleVocabularyPlannerCmd => Commands.Get(() => Close(Choice.ToggleVocabularyPlanner), () => !ToggleVocabularyPlannerChoiceHidden);

    /// <summary>
    /// Cancel records None and reports Cancel, which the ghost button's callback treats as no
    /// selection.
    /// </summary>
    public ICommand CancelCmd => Commands.Get(() => Close(Choice.None, ModalResult.Cancel));

    public void Localize()
    {
        SpeakLabel = Strings.SpeakMessageBarButtonLabel;
        ClearLabel = Strings.ClearMessageBarButtonLabel;
        DeleteLabel = Strings.DeleteMessageBarButtonLabel;
        ToggleChatLabel = Strings.ToggleChatModeCmdNameKey;
        CopyToLabel = Strings.CopyToButton;
        ShareLabel = Strings.ShareMessageBarButtonLabel;
        UndoLabel = Strings.UndoButtonLabel;
        RedoLabel = Strings.RedoButtonLabel;
        PauseAccessMethodLabel = Strings.PauseAccessMethodCmdNameKey;
        ToggleVocabularyPlannerLabel = Strings.ToggleVocabularyFilterCmdNameKey;
        CancelLabel = Strings.GenericCancel;
    }

    /// <summary>
    /// Shorthand used by the pick commands: every real choice closes with Ok.
    /// </summary>
    private void Close(Choice choice) => Close(choice, ModalResult.Ok);

    /// <summary>
    /// ButtonChoice is set before Close so that, if the result callback runs during Close, it
    /// already sees the new choice; swapping the two lines would hand such a callback the previous
    /// value.
    /// </summary>
    private void Close(Choice choice, ModalResult result)
    {
        ButtonChoice = choice;
        Close(result);
    }

    /// <summary>
    /// Within this class None is recorded only by the cancel command; every other member has its
    /// own pick command and its own entry in the ghost button's ChoiceData table.
    /// </summary>
    public enum Choice
    {
        None,
        Speak,
        Clear,
        Delete,
        ToggleChat,
        CopyTo,
        Share,
        Undo,
        Redo,
        PauseAccessMethod,
        ToggleVocabularyPlanner
    }
}
