using System;
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content
{
  /// <summary>
  /// Prompts the user for an activation key
  /// </summary>
  public class StoreActivationKeyDialogViewModel : StoreActivationDialogViewModel
  {
    private string _activationKeyLabel;
    /// <summary>
    /// Holds this dialog's own paste command, separate from the base command set.
    /// </summary>
    private readonly CommandDictionary _commands;
    private readonly bool _openedStore;

    /// <summary>
    /// Initializes the dialog
    /// </summary>
    /// <param name="resultAction"></param>
    /// <param name="activationKeySeed"></param>
    /// <param name="openedStore"></param>
    public StoreActivationKeyDialogViewModel(Action<ModalResult> resultAction, string activationKeySeed, bool openedStore)
      : base(resultAction, activationKeySeed)
    {
      // Must be set before Localize runs, because Localize reads it to pick the title and prompt.
      _openedStore = openedStore;
      _commands = new CommandDictionary();
      // The base constructor never localizes, so each derived constructor calls Localize once its
      // fields are ready.
      Localize();
    }

    /// <summary>
    /// Gets the localized text for the activation key label
    /// </summary>
    public string ActivationKeyLabel
    {
      get { return _activationKeyLabel; }
      private set
      {
        if (string.Equals(_activationKeyLabel, value, StringComparison.Ordinal))
        {
          return;
        }
        _activationKeyLabel = value;
        RaisePropertyChanged(() => ActivationKeyLabel);
      }
    }

    /// <summary>
    /// Gets a command that when invoked will retrieve the activation key from the clipboard
    /// </summary>
    public IMvxCommand PasteActivationKeyCommand
    {
      get
      {
        return _commands.Get(async () =>
                             {
                               try
                               {
                                 var text = await CoreIoc.Provider.Resolve<IClipboard>().GetTextAsync();
                                 // An empty or null clipboard keeps the current key;
                                 // whitespace-only text is still taken as is.
                                 if (!string.IsNullOrEmpty(text))
                                 {
                                   ActivationKey = text;
                                 }
                               }
                               catch (Exception)
                               {

                               }
                             }, "PasteActivationKeyCommand");
      }
    }

    /// <summary>
    /// Localizes all the user visible strings
    /// </summary>
    public override void Localize()
    {
      base.Localize();
      // Replaces the base title: true means the store was just opened, false means purchases are
      // being restored.
      Title = _openedStore ? Strings.DoneShoppingTitle : Strings.RestorePurchasesTitle;
      PromptText = _openedStore ? Strings.EnterActivationKeyPrompt : Strings.EnterActivationKeyRestorePrompt;
      ActivationKeyLabel = Strings.ActivationKey;
    }
  }
}
