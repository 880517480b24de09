using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Web;

namespace Snap.Core.ViewModels.Content
{
  /// <summary>
  /// Prompts the user for an activation key
  /// </summary>
  public abstract class StoreActivationDialogViewModel : ModalViewModel, IUriHandler, ILocalizable, IDisposable
  {
    /// <summary>
    /// Static, so one resolved handler is shared by every activation dialog.
    /// </summary>
    private static OpenUriHandler _uriHandler;
    private string _activationKey;
    private string _title;
    private string _promptText;
    private string _doneButtonText;
    private string _cancelButtonText;

    /// <summary>
    /// Initializes the dialog
    /// </summary>
    /// <param name="resultAction"></param>
    /// <param name="activationKeySeed"></param>
    protected StoreActivationDialogViewModel(Action<ModalResult> resultAction, string activationKeySeed)
      : base(resultAction)
    {
      // Each dialog stays registered for redirect links until Dispose unregisters it.
      UriHandler.RegisterHandler(this);
      // Assigned through the property, so a non-null seed raises a change notification, while a
      // null seed leaves the key null and raises nothing.
      ActivationKey = activationKeySeed;
    }

    /// <summary>
    /// Gets the user defined activation key
    /// </summary>
    public string ActivationKey
    {
      get => _activationKey;
      set
      {
        // Ordinal comparison; assigning the current value raises no notification.
        if (string.Equals(_activationKey, value, StringComparison.Ordinal))
        {
          return;
        }
        _activationKey = value;
        RaisePropertyChanged(() => ActivationKey);
      }
    }

    /// <summary>
    /// Gets a command that is invoked when the user wants to save their settings
    /// </summary>
    public IMvxCommand DoneCommand => Commands.Get(() => Close(ModalResult.Ok), "DoneCommand");

    /// <summary>
    /// Gets a command that is invoked when the user wants to cancel their settings
    /// </summary>
    public IMvxCommand CancelCommand => Commands.Get(() => Close(ModalResult.Cancel), "CancelCommand");

    /// <summary>
    /// Gets the localized text for the dialog title
    /// </summary>
    public string Title
    {
      get => _title;
      protected set
      {
        if (string.Equals(_title, value, StringComparison.Ordinal))
        {
          return;
        }
        _title = value;
        RaisePropertyChanged(() => Title);
      }
    }

    /// <summary>
    /// Gets the localized text for the dialog prompt
    /// </summary>
    public string PromptText
    {
      get => _promptText;
      protected set
      {
        if (string.Equals(_promptText, value, StringComparison.Ordinal))
        {
          return;
        }
        _promptText = value;
        RaisePropertyChanged(() => PromptText);
      }
    }

    /// <summary>
    /// Gets the localized text for the dialog Done button
    /// </summary>
    public string DoneButtonText
    {
      get => _doneButtonText;
      private set
      {
        if (string.Equals(_doneButtonText, value, StringComparison.Ordinal))
        {
          return;
        }
        _doneButtonText = value;
        RaisePropertyChanged(() => DoneButtonText);
      }
    }

    /// <summary>
    /// Gets the localized text for the dialog Cancel button
    /// </summary>
    public string CancelButtonText
    {
      get => _cancelButtonText;
      private set
      {
        if (string.Equals(_cancelButtonText, value, StringComparison.Ordinal))
        {
          return;
        }
        _cancelButtonText = value;
        RaisePropertyChanged(() => CancelButtonText);
      }
    }
    /// <summary>
    /// Resolved on first access and then reused for all instances.
    /// </summary>
    private static OpenUriHandler UriHandler => _uriHandler ?? (_uriHandler = CoreIoc.Provider.Resolve<OpenUriHandler>());

    /// <summary>
    /// Invoked to release resources
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Localizes all the user visible strings
    /// </summary>
    public virtual void Localize()
    {
      Title = Strings.DoneShoppingTitle;
      CancelButtonText = Strings.GenericCancel;
      DoneButtonText = Strings.GenericDone;
    }

    /// <summary>
    /// Returns true if this handler can handle the specified URI
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public bool CanHandleUri(Uri uri)
    {
      // Matches when the redirect address appears anywhere in the absolute URI, not only at its
      // start.
      return uri.AbsoluteUri.Contains(SnapModel.FastSpringStoreRedirectUri);
    }

    /// <summary>
    /// Processes the uri if this handler can process the uri (<see cref="IUriHandler.CanHandleUri"/> returns true).
    /// </summary>
    /// <param name="uri"></param>
    public void HandleUri(Uri uri)
    {
      // A link without a query is ignored; the dialog stays open and the key is unchanged.
      if (string.IsNullOrWhiteSpace(uri.Query))
      {
        return;
      }

      var parameters = HttpUtility.ParseQueryString(uri.Query);
      // The key comes from the "code" query parameter; if it is missing or blank the link is
      // ignored.
      var activationKey = parameters.Get("code");
      if (string.IsNullOrWhiteSpace(activationKey))
      {
        return;
      }

      // The key is stored before closing so the result handler sees it when it receives Ok.
      ActivationKey = activationKey;
      Close(ModalResult.Ok);
    }

    /// <summary>
    /// Releases any resources cached by the view model when <see cref="Dispose()"/> is invoked
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // Unregistering happens only on an explicit Dispose; with no finalizer, disposing false does
      // nothing.
      if (disposing)
      {
        UriHandler.UnRegisterHandler(this);
      }
    }
  }
}
