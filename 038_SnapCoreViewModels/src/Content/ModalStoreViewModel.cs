/*
 * Base for store dialogs that present one app-store product and close either when the user asks or
 * after an optional countdown. The constructor links the product view model to this dialog through
 * a one-way binding description that pairs three product values with private properties of the
 * same names. The setters of those properties recompute ShowBuyButton and the close-button label.
 * A one-second UITimer counts down the auto-close seconds; it stops when the user starts
 * interacting, and it is paused and resumed when the app resigns or regains activity. Restore
 * failures that were not already handled are shown in an alert, and Dispose detaches the timer,
 * binding, store event and app-event registration.
 */
namespace Snap.Core.ViewModels.Content
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Common;
    using Ioc;
    using Locale;
    using MvvmCross.Commands;
    using ProductManagement.Snap;
    using Services;
    using Snap.Core.Common;

    /// <summary>
    /// The viewmodel for the store dialogue.
    /// </summary>
    public abstract class ModalStoreViewModel : ModalViewModel, IDisposable, IApplicationEventHandler
    {
        #region Static Fields

        /// <summary>
        /// Built once in the static constructor and shared by every instance; it pairs
        /// IsUserInteracting, HasProductRequestError and ProductState here with the same-named
        /// members of StoreProductViewModel.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ModalStoreViewModel, StoreProductViewModel> BindingDescription;

        /// <summary>
        /// The static constructor sets both presenter fields to the same resolved instance;
        /// OnRestoreFailed shows the alert through one field and closes it through the other.
        /// </summary>
        private static IDialogPresenter DialogPresenter;
        private static IDialogPresenter _dialogPresenter;
        #endregion

        #region Fields

        /// <summary>
        /// Static and filled lazily through AppStore, so every store dialog shares a single
        /// SnapAppStore.
        /// </summary>
        private static SnapAppStore _appStore;
        private readonly IApplicationEventService _appEventService;
        private AlertDialogViewModel _alertDialogViewModel;

        /// <summary>
        /// Seconds left before auto-close; each timer tick lowers it by one, and the close-button
        /// label shows it.
        /// </summary>
        private int _autoCloseSecondsRemain;
        /// <summary>
        /// Null when auto-close is disabled and again after Dispose; UpdateCloseButtonText uses
        /// whether it is null to decide if the countdown is shown.
        /// </summary>
        private UITimer _autoCloseTimer;
        private SimpleOneWayBindingContext<ModalStoreViewModel, StoreProductViewModel> _bindingContext;

        /// <summary>
        /// Set in OnClosing so that the close command and the timer tick do not close the dialog a
        /// second time.
        /// </summary>
        private bool _hasClosed;
        private bool _hasProductRequestError;
        private bool _isUserInteracting;

        private StoreProductState _productState;
        private string _title;
        private string _closeButtonText;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ModalStoreViewModel"/> class.
        /// </summary>
        /// <param name="product">The relevant product.</param>
        /// <param name="resultAction">The result action.</param>
        /// <param name="autoCloseSeconds">[Optional] The close duration in seconds, &lt;= 0 to disable.</param>
        /// <param name="productViewModel">The product view model, it is passed as a parameter in order to avoid recreation.</param>
        protected ModalStoreViewModel(
            SnapAppStoreProductType product,
            Action<ModalResult> resultAction,
            int autoCloseSeconds = 0,
            StoreProductViewModel productViewModel = null)
            : base(resultAction)
        {
            // Register event listeners
            AppStore.RestoreFailed += OnRestoreFailed;

            // Register product view model
            StoreProductViewModel = productViewModel ?? FactoryProductViewModel(product);
            // A null product view model leaves _bindingContext null, so the three bound properties
            // keep their default values.
            if (StoreProductViewModel != null)
            {
                _bindingContext =
                    new SimpleOneWayBindingContext<ModalStoreViewModel, StoreProductViewModel>(this, StoreProductViewModel, BindingDescription, true);
            }

            // Register events and setup the close action
            _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            // This registration is what routes OnAppDidBecomeActive and OnAppWillResignActive here
            // so they can pause and resume the countdown; Dispose removes it.
            _appEventService.RegisterApplicationEventHandler(this);

            CloseCommand = new MvxCommand(() =>
            {
                // Avoid double calls in the event that the user closes the view while the auto close clock is ticking.
                if (_hasClosed)
                {
                    return;
                }

                Close(ModalResult.Cancel);
            });

            // Zero or negative disables auto-close. For example, with 10 the count drops 9, 8, …
            // to 0 on successive ticks, and the tenth tick, about ten seconds in, executes
            // CloseCommand.
            if (autoCloseSeconds > 0)
            {
                _autoCloseSecondsRemain = autoCloseSeconds;
                _autoCloseTimer = new UITimer(CoreIoc.Provider.Resolve<IMainThreadDispatcher>());
                _autoCloseTimer.Start(1000, OnTimerTick);
            }

            // Runs after the timer is created, so the first label already shows the starting
            // count, for example the not-now text followed by (10).
            Localize();
        }

        #region Public Properties

        /// <summary>
        /// Resolved on first use and cached in the static field.
        /// </summary>
        private static SnapAppStore AppStore => _appStore ??= CoreIoc.Provider.Resolve<SnapAppStore>();

        /// <summary>
        /// Gets the product view model.
        /// </summary>
        public StoreProductViewModel StoreProductViewModel { get; }

        /// <summary>
        /// Gets the title.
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
        /// Gets the title of the close button.
        /// </summary>
        public string CloseButtonText
        {
            get => _closeButtonText;
            protected set
            {
                if (string.Equals(_closeButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _closeButtonText = value;
                RaisePropertyChanged(() => CloseButtonText);
            }
        }

        public IMvxCommand CloseCommand { get; }

        /// <summary>
        /// Gets a value indicating whether the buy button should be visible.
        /// </summary>
        public bool ShowBuyButton => ProductState == StoreProductState.Available && !HasProductRequestError;

        /// <summary>
        /// Gets a value indicating whether the user is currently interacting with the buy/restore buttons.
        /// </summary>
        private bool IsUserInteracting
        {
            get => _isUserInteracting;

            set
            {
                if (_isUserInteracting == value)
                {
                    return;
                }

                _isUserInteracting = value;
                RaisePropertyChanged(() => IsUserInteracting);

                // Once interaction starts, the countdown stops and the label drops its count.
                // Turning interaction back off does not restart the timer here; only
                // OnAppDidBecomeActive does that.
                if (_isUserInteracting)
                {
                    _autoCloseTimer?.Stop();
                    CloseButtonText = Strings.NotNow;
                }
            }
        }

        /// <summary>
        /// A state change also raises ShowBuyButton, because that property is computed from this
        /// value and HasProductRequestError.
        /// </summary>
        private StoreProductState ProductState
        {
            get => _productState;

            set
            {
                if (_productState == value)
                {
                    return;
                }

                _productState = value;
                RaisePropertyChanged(() => ShowBuyButton);
                RaisePropertyChanged(() => ProductState);
                // A Purchased state switches the close label to the generic OK text.
                UpdateCloseButtonText();
            }
        }

        private bool HasProductRequestError
        {
            get => _hasProductRequestError;
            set
            {
                if (_hasProductRequestError == value)
                {
                    return;
                }

                _hasProductRequestError = value;
                RaisePropertyChanged(() => ShowBuyButton);
                RaisePropertyChanged(() => HasProductRequestError);

                UpdateCloseButtonText();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Restarts the one-second timer when the app returns to the foreground, unless the user is
        /// interacting; when auto-close is disabled nothing happens, because the timer is null.
        /// </summary>
        public Task OnAppDidBecomeActive()
        {
            if (!IsUserInteracting)
            {
                _autoCloseTimer?.Start(1000, OnTimerTick);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Pausing while the app is inactive keeps the countdown from running out in the
        /// background.
        /// </summary>
        public Task OnAppWillResignActive()
        {
            if (!IsUserInteracting)
            {
                _autoCloseTimer?.Stop();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the managed cleanup and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Localize()
        {
            Title = Strings.SystemSettingsCategory_Store;

            UpdateCloseButtonText();

            // Null-conditional because there may be no product view model.
            StoreProductViewModel?.TryLocalize();
        }

        /// <summary>
        /// Disposes all our controls / view models
        /// </summary>
        /// <param name="disposing">If true, called from disposal method, otherwise from the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed cleanup runs only on explicit disposal. The timer is stopped, disposed and
            // set to null, so UpdateCloseButtonText no longer shows a countdown.
            if (disposing)
            {
                // dispose of managed resources, e.g. controls or view models... unregister event handlers.

                if (_autoCloseTimer != null)
                {
                    _autoCloseTimer.Stop();
                    _autoCloseTimer.Dispose();
                    _autoCloseTimer = null;
                }

                _bindingContext?.Dispose();
                _bindingContext = null;

                // The shared static store keeps a reference to this dialog through the handler
                // until it is removed here.
                AppStore.RestoreFailed -= OnRestoreFailed;

                _appEventService?.UnRegisterApplicationEventHandler(this);
            }
        }

        /// <summary>
        /// Called from this constructor only when no productViewModel is passed in. It runs before
        /// any derived constructor body, so overrides cannot rely on fields that a derived
        /// constructor sets.
        /// </summary>
        protected abstract StoreProductViewModel FactoryProductViewModel(SnapAppStoreProductType product);

        /// <summary>
        /// Marks the dialog as closed before the base close logic runs, so a later timer tick or
        /// close command is ignored.
        /// </summary>
        protected override void OnClosing(ModalResult result)
        {
            _hasClosed = true;
            base.OnClosing(result);
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// The count is lowered and the label refreshed before the close check; for example, with 1
        /// remaining the tick shows 0 and then executes CloseCommand.
        /// </summary>
        private void OnTimerTick()
        {
            _autoCloseSecondsRemain--;
            UpdateCloseButtonText();

            if (_autoCloseSecondsRemain <= 0 && !_hasClosed)
            {
                CloseCommand.Execute();
            }
        }

        private void UpdateCloseButtonText()
        {
            // Order of precedence: a purchase or a request error shows OK; otherwise a running
            // countdown shows the not-now text with the seconds left; otherwise plain not-now
            // text.
            if (_productState == StoreProductState.Purchased || _hasProductRequestError)
            {
                CloseButtonText = Strings.GenericOK;
            }
            else if (_autoCloseTimer != null)
            {
                CloseButtonText = $"{Strings.NotNow} ({_autoCloseSecondsRemain})";
            }
            else
            {
                CloseButtonText = Strings.NotNow;
            }
        }

        private void OnRestoreFailed(string localizedError, bool errorHandled)
        {
            // Errors that were already handled elsewhere are not shown again.
            if (errorHandled)
            {
                return;
            }

            // Only the latest alert is kept; its result callback closes it and clears the field.
            _alertDialogViewModel = new AlertDialogViewModel(
                new DefaultLocalizedTextProvider("StoreError"),
                new StoreProductViewModel.PassthroughLocalizedTextProvider(localizedError),
                "GenericOK",
                null,
                modalResult =>
                {
                    DialogPresenter.CloseDialog(_alertDialogViewModel);
                    _alertDialogViewModel = null;
                });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_alertDialogViewModel));
        }
        #endregion

        /// <summary>
        /// Constructs the binding description and resolves the dialog presenter.
        /// </summary>
        static ModalStoreViewModel()
        {
            // The static constructor runs once per type before first use, so the binding
            // description and the presenter are shared by all instances and all derived dialogs.
            SimpleOneWayBindingDescription<ModalStoreViewModel, StoreProductViewModel> builder = new();

            builder.Add(vm => vm.IsUserInteracting, m => m.IsUserInteracting);
            builder.Add(vm => vm.HasProductRequestError, m => m.HasProductRequestError);
            builder.Add(vm => vm.ProductState, m => m.ProductState);

            BindingDescription = builder;
            // Resolves the presenter from the container once and stores the same instance in both
            // fields.
            DialogPresenter = _dialogPresenter ?? (_dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>());
        }
    }
}
