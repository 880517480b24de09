/*
 * Edits the parameters of a FirstThen command in place. The title, the first and then button data
 * and the speak-headers flag are read from and written straight to the command object, with a
 * PropertyChanged notification after each change. Localized label texts are held in private-set
 * properties and refreshed by Localize, which the constructor calls last. Button data is edited in
 * a separate wizard dialog opened by ShowSubEditor; the wizard hands results back through
 * SaveButtonData, and its completion callback closes the dialog and forgets it. Preview runs the
 * command against the chosen language model.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
  public sealed class FirstThenParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, Snap.Core.ViewModels.Editor.IEditorViewModel, Snap.Core.Locale.ILocalizable
  {
    /// <summary>
    /// The command being edited; the value properties read and write it directly, and Command
    /// returns this same instance, so changes show up on the object the caller passed in.
    /// </summary>
    private readonly Snap.Core.Commands.FirstThen _command;

    private readonly Snap.Core.ViewModels.Common.IDialogPresenter _dialogPresenter;

    /// <summary>
    /// Localization key for the parent title, kept so each Localize call resolves it again in the
    /// current Strings.Culture.
    /// </summary>
    private readonly string _parentTitleKey;

    /// <summary>
    /// The open button editor wizard, or null; set by ShowSubEditor and cleared by the wizard's
    /// completion callback.
    /// </summary>
    private Snap.Core.ViewModels.Editor.Common.Command.FirstThenButtonEditorWizardViewModel _buttonEditorWizard;
    private string _parentTitle;
    private string _titleText;
    private string _firstTitleText;
    private string _thenTitleText;
    private string _speakHeadersTitleText;
    private string _previewText;
    private string _pageTitleText;
    private Snap.Core.DataModel.IPageSetEditor _editor;

    public FirstThenParametersViewModel(Snap.Core.Commands.FirstThen firstThenCommand, Snap.Core.EntityModel.IPageSet pageSet, string parentTitleKey)
    {
      this._command = firstThenCommand;
      this._parentTitleKey = parentTitleKey;
      this._dialogPresenter = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.ViewModels.Common.IDialogPresenter>();
      this.Editor = pageSet.Editor;
      // Uses the language model of the selected button placements when the helper finds one,
      // otherwise falls back to the page set's own language model.
      this.LanguageModel = Snap.Core.ViewModels.Editor.Common.Command.BehaviorSupportButtonEditorViewModel.SelectedButtonElementPlacementsLanguageModel(this.Editor.Selection) ?? pageSet.LanguageModel;
      Snap.Core.Services.IResourceService service = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IResourceService>();
      this.EditImage = service.GetImage("edit.emf");
      // Preview executes the edited command with the chosen language model, calling it through its
      // CommandHandler of ILanguageModel type.
      this.Preview = new MvxCommand(() =>
      {
        ((Snap.Core.Commands.CommandHandler<Briteza.LanguageModel.Core.ILanguageModel>)this._command).Execute(this.LanguageModel);
        return;
      }, null);
      // Runs after _parentTitleKey is assigned, because Localize resolves the parent title from
      // it.
      this.Localize();
    }

    /// <summary>
    /// Upper bound on TitleValueText length in characters; longer input is not stored.
    /// </summary>
    private static readonly int MaxTitleLength = 200;

    public string ParentTitle
    {
      get
      {
        return this._parentTitle;
      }
      private set
      {
        // Like the other label setters, this returns early on an ordinal match, so an unchanged
        // string raises no notification.
        if (string.Equals(this._parentTitle, value, System.StringComparison.Ordinal))
          return;
        this._parentTitle = value;
        this.RaisePropertyChanged(nameof(ParentTitle));
        return;
      }
    }

    public string TitleText
    {
      get
      {
        return this._titleText;
      }
      private set
      {
        if (string.Equals(this._titleText, value, System.StringComparison.Ordinal))
          return;
        this._titleText = value;
        this.RaisePropertyChanged(nameof(TitleText));
        return;
      }
    }

    public string TitleValueText
    {
      get
      {
        return this._command.Title;
      }
      set
      {
        // Compares against the title stored on the command, not a local copy.
        if (string.Equals(this.TitleValueText, value, System.StringComparison.Ordinal))
          return;
        // Null or a string of at most 200 characters is stored; a 201-character string is dropped,
        // but the notification below still fires, so a bound view reads the old title back.
        if (value == null || value.Length <= Snap.Core.ViewModels.Editor.Common.Command.FirstThenParametersViewModel.MaxTitleLength)
          this._command.Title = value;
        this.RaisePropertyChanged(nameof(TitleValueText));
        return;
      }
    }

    public Snap.Core.Common.IBritezaImage EditImage { get; }

    public string FirstTitleText
    {
      get
      {
        return this._firstTitleText;
      }
      private set
      {
        if (string.Equals(this._firstTitleText, value, System.StringComparison.Ordinal))
          return;
        this._firstTitleText = value;
        this.RaisePropertyChanged(nameof(FirstTitleText));
        return;
      }
    }

    public Snap.Core.Commands.BehaviorSupportButtonData FirstButtonData
    {
      get
      {
        return this._command.FirstButtonData;
      }
      set
      {
        // Uses object.Equals, so whether an equal but different data object counts as unchanged
        // depends on how BehaviorSupportButtonData defines equality.
        if (object.Equals(this.FirstButtonData, value))
          return;
        this._command.FirstButtonData = value;
        this.RaisePropertyChanged(nameof(FirstButtonData));
        return;
      }
    }

    public string ThenTitleText
    {
      get
      {
        return this._thenTitleText;
      }
      private set
      {
        if (string.Equals(this._thenTitleText, value, System.StringComparison.Ordinal))
          return;
        this._thenTitleText = value;
        this.RaisePropertyChanged(nameof(ThenTitleText));
        return;
      }
    }

    public Snap.Core.Commands.BehaviorSupportButtonData ThenButtonData
    {
      get
      {
        return this._command.ThenButtonData;
      }
      set
      {
        if (object.Equals(this.ThenButtonData, value))
          return;
        this._command.ThenButtonData = value;
        this.RaisePropertyChanged(nameof(ThenButtonData));
        return;
      }
    }

    public string SpeakHeadersTitleText
    {
      get
      {
        return this._speakHeadersTitleText;
      }
      private set
      {
        if (string.Equals(this._speakHeadersTitleText, value, System.StringComparison.Ordinal))
          return;
        this._speakHeadersTitleText = value;
        this.RaisePropertyChanged(nameof(SpeakHeadersTitleText));
        return;
      }
    }

    public bool SpeakHeaders
    {
      get
      {
        return this._command.SpeakHeaders;
      }
      set
      {
        if (this.SpeakHeaders == value)
          return;
        this._command.SpeakHeaders = value;
        this.RaisePropertyChanged(nameof(SpeakHeaders));
        return;
      }
    }

    public string PreviewText
    {
      get
      {
        return this._previewText;
      }
      private set
      {
        if (string.Equals(this._previewText, value, System.StringComparison.Ordinal))
          return;
        this._previewText = value;
        this.RaisePropertyChanged(nameof(PreviewText));
        return;
      }
    }

    public MvvmCross.Commands.IMvxCommand Preview { get; }

    public Briteza.LanguageModel.Core.ILanguageModel LanguageModel { get; }

    /// <summary>
    /// Returns the same command instance that the setters modify.
    /// </summary>
    public Snap.Core.Commands.CommandHandler Command
    {
      get
      {
        return this._command;
      }
    }

    public string PageTitleText
    {
      get
      {
        return this._pageTitleText;
      }
      private set
      {
        if (string.Equals(this._pageTitleText, value, System.StringComparison.Ordinal))
          return;
        this._pageTitleText = value;
        this.RaisePropertyChanged(nameof(PageTitleText));
        return;
      }
    }

    /// <summary>
    /// The class is sealed, so this is always FirstThenParametersViewModel.
    /// </summary>
    public System.Type ActualViewModelType
    {
      get
      {
        return base.GetType();
      }
    }

    public Snap.Core.DataModel.IPageSetEditor Editor
    {
      get
      {
        return this._editor;
      }
      set
      {
        if (object.Equals(this._editor, value))
          return;
        this._editor = value;
        this.RaisePropertyChanged(nameof(Editor));
        return;
      }
    }

    public void Localize()
    {
      // The parent title is looked up by key in the current culture; the other labels are read
      // from Strings properties directly.
      this.ParentTitle = Snap.Core.Locale.Localizer.Instance.Localize(this._parentTitleKey, Snap.Core.Locale.Strings.Culture);
      this.PageTitleText = Snap.Core.Locale.Strings.FirstThenCmdNameKey;
      this.TitleText = Snap.Core.Locale.Strings.Title;
      this.FirstTitleText = Snap.Core.Locale.Strings.First;
      this.ThenTitleText = Snap.Core.Locale.Strings.Then;
      this.SpeakHeadersTitleText = Snap.Core.Locale.Strings.SpeakHeaders;
      this.PreviewText = Snap.Core.Locale.Strings.Preview;
    }

    public void ShowSubEditor(Snap.Core.ViewModels.Editor.Common.Command.FirstThenParametersViewModel.FirstThenSubEditorType subEditor)
    {
      // Asking for None closes the wizard that is open; the field stays set until the wizard's own
      // completion callback clears it.
      if (subEditor == FirstThenSubEditorType.None && this._buttonEditorWizard != null)
      {
        this._dialogPresenter.CloseDialog(this._buttonEditorWizard);
        return;
      }
      // A new wizard is built for each request, sharing this command, language model and editor;
      // SaveButtonData is how it hands edited button data back, and the closing lambda closes the
      // dialog and clears the field.
      this._buttonEditorWizard = new Snap.Core.ViewModels.Editor.Common.Command.FirstThenButtonEditorWizardViewModel(this._command, subEditor, this.LanguageModel, new System.Action<Snap.Core.ViewModels.Editor.Common.Command.FirstThenParametersViewModel.FirstThenSubEditorType, Snap.Core.Commands.BehaviorSupportButtonData>(this.SaveButtonData), this.Editor, result =>
      {
        this._dialogPresenter.CloseDialog(this._buttonEditorWizard);
        this._buttonEditorWizard = null;
        return;
      });
      this._dialogPresenter.ShowDialog(new Snap.Core.ViewModels.Common.StandardDialogInfo(this._buttonEditorWizard, null));
    }

    /// <summary>
    /// Stores edited button data through the public setters so bindings are notified; None or any
    /// other value is ignored. For example, (Then, data) replaces ThenButtonData and leaves
    /// FirstButtonData as it was.
    /// </summary>
    private void SaveButtonData(Snap.Core.ViewModels.Editor.Common.Command.FirstThenParametersViewModel.FirstThenSubEditorType type, Snap.Core.Commands.BehaviorSupportButtonData buttonData)
    {
      switch (type)
      {
        case FirstThenSubEditorType.First:
          this.FirstButtonData = buttonData;
          return;
        case FirstThenSubEditorType.Then:
          this.ThenButtonData = buttonData;
          return;
        default:
          return;
      }
    }

    /// <summary>
    /// Selects which button the wizard edits; ShowSubEditor uses None to close an open wizard.
    /// </summary>
    public enum FirstThenSubEditorType
    {
      None,
      First,
      Then,
    }
  }
}
