using System;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content
{
  /// <summary>
  /// Prompts the user for an activation key to refresh their key
  /// </summary>
  public class StoreActivationRefreshDialogViewModel : StoreActivationDialogViewModel
  {

    /// <summary>
    /// Initializes the dialog
    /// </summary>
    /// <param name="resultAction"></param>
    public StoreActivationRefreshDialogViewModel(Action<ModalResult> resultAction)
      : base(resultAction, null)
    {
      // The base receives a null seed, so the key starts empty; Localize runs here because the
      // base never calls it.
      Localize();
    }

    /// <summary>
    /// Localizes all the user visible strings
    /// </summary>
    public override void Localize()
    {
      base.Localize();
      // Keeps the base title and button texts; only the prompt differs.
      PromptText = Strings.RefreshedKeyPrompt;
    }
  }
}
