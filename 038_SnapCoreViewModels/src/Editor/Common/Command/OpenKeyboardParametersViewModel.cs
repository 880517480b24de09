/*
 * Parameter editor for an OpenKeyboard command. The IsVisit property has no backing field of its
 * own and edits the command directly, so changes need no separate save. The constructor stores the
 * parent title key and calls Localize, which turns that key into text in the current culture and
 * sets the page title and option label.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
  public class OpenKeyboardParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
  {
    private readonly OpenKeyboard _command;
    private readonly string _parentTitleKey;
    private string? _parentTitle;
    private string? _visitPageText;
    private string? _pageTitleText;

    public OpenKeyboardParametersViewModel(OpenKeyboard openKeyboardCommand, string parentTitleKey)
    {
      _command = openKeyboardCommand;

      _parentTitleKey = parentTitleKey;
      Localize();
    }
    #region Localized
    public string? ParentTitle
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

    public string? VisitPageText
    {
      get => _visitPageText;
      private set
      {
        if (string.Equals(_visitPageText, value, StringComparison.Ordinal))
        {
          return;
        }

        _visitPageText = value;
        RaisePropertyChanged(nameof(VisitPageText));
      }
    }
    #endregion Localized

    #region Command Properties
    public bool IsVisit
    {
      // Backed by the command itself, so the view and the command can never disagree.
      get => _command.IsVisit;
      set
      {
        // An unchanged value returns early without touching the command or raising a notification.
        if (IsVisit == value)
        {
          return;
        }

        _command.IsVisit = value;
        RaisePropertyChanged(nameof(IsVisit));
      }
    }
    #endregion Command Properties
    public CommandHandler Command => _command;

    public Type ActualViewModelType => GetType();

    public string? PageTitleText
    {
      get => _pageTitleText;
      private set
      {
        if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
        {
          return;
        }

        _pageTitleText = value;
        RaisePropertyChanged(nameof(PageTitleText));
      }
    }

    public void Localize()
    {
      // Re-resolves the stored key on every call, so a later Localize after a culture change
      // updates the title; equal text raises nothing.
      ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
      PageTitleText = Strings.OpenKeyboardCmdNameKey;
      VisitPageText = Strings.OpenKeyboardCmdParamIsVisitNameKey;
    }
  }
}
