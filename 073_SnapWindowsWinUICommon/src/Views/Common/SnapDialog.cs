using System;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Snap Dialog
    /// </summary>
    public abstract class SnapDialog : ContentControl, IDisposable, IDataContextHandlerOwner
    {
        #region Dependency Properties

        /// <summary>
        /// The Title dependency property
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(Title));

        /// <summary>
        /// The TitleMaxWidth property.
        /// </summary>
        public static readonly DependencyProperty TitleMaxWidthProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(TitleMaxWidth));

        /// <summary>
        /// The BackButton text dependency property.
        /// </summary>
        public static readonly DependencyProperty BackButtonTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(BackButtonText));

        /// <summary>
        /// The BackButton command dependency property.
        /// </summary>
        public static readonly DependencyProperty BackButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(BackButtonCommand));

        /// <summary>
        /// The BackButton visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty BackButtonVisibilityProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(BackButtonVisibility));

        /// <summary>
        /// The RightNavButton text dependency property.
        /// </summary>
        public static readonly DependencyProperty RightNavButtonTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(RightNavButtonText));

        /// <summary>
        /// The RightNavButton command dependency property.
        /// </summary>
        public static readonly DependencyProperty RightNavButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(RightNavButtonCommand));

        /// <summary>
        /// The RightNavButton symbol dependency property.
        /// </summary>
        public static readonly DependencyProperty RightNavButtonSymbolProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(RightNavButtonSymbol));

        /// <summary>
        /// The RightNavButton visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty RightNavButtonVisibilityProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(RightNavButtonVisibility));

        /// <summary>
        /// The UpperRightButton command dependency property.
        /// </summary>
        public static readonly DependencyProperty UpperRightButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(UpperRightButtonCommand));

        /// <summary>
        /// The UpperRightButton image dependency property.
        /// </summary>
        public static readonly DependencyProperty UpperRightButtonImageProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(UpperRightButtonImage));

        /// <summary>
        /// The UpperRightButton visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty UpperRightButtonVisibilityProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(UpperRightButtonVisibility));

        /// <summary>
        /// The PrimaryButton text dependency property.
        /// </summary>
        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(PrimaryButtonText));

        /// <summary>
        /// The PrimaryButton command dependency property.
        /// </summary>
        public static readonly DependencyProperty PrimaryButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(PrimaryButtonCommand));

        /// <summary>
        /// The PrimaryButton visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty PrimaryButtonVisibilityProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(PrimaryButtonVisibility), Visibility.Visible);

        /// <summary>
        /// The PrimaryButton AutomationID dependency property.
        /// </summary>
        public static readonly DependencyProperty PrimaryButtonAutomationProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(PrimaryButtonAutomationID));

        /// <summary>
        /// The SecondaryButton text dependency property.
        /// </summary>
        public static readonly DependencyProperty SecondaryButtonTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(SecondaryButtonText));

        /// <summary>
        /// The SecondaryButton command dependency property.
        /// </summary>
        public static readonly DependencyProperty SecondaryButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(SecondaryButtonCommand));

        /// <summary>
        /// The SecondaryButton visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty SecondaryButtonVisibilityProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(SecondaryButtonVisibility), Visibility.Visible);

        /// <summary>
        /// The SecondaryButton AutomationID dependency property.
        /// </summary>
        public static readonly DependencyProperty SecondaryButtonAutomationProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(SecondaryButtonAutomationID));

        /// <summary>
        /// The TertiaryButton text dependency property.
        /// </summary>
        public static readonly DependencyProperty TertiaryButtonTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(TertiaryButtonText));

        /// <summary>
        /// The TertiaryButton command dependency property.
        /// </summary>
        public static readonly DependencyProperty TertiaryButtonCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(TertiaryButtonCommand));

        /// <summary>
        /// The TertiaryButton visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty TertiaryButtonVisibilityProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(TertiaryButtonVisibility), Visibility.Collapsed);

        /// <summary>
        /// The BottomLeftContent dependency property.
        /// </summary>
        public static readonly DependencyProperty BottomLeftContentProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapDialog>(nameof(BottomLeftContent));

        #endregion


        #region Private Fields

        /// <summary>
        /// Template parts found by name in OnApplyTemplate. They stay null until a template is
        /// applied or if the template has no part of that name, so every reader must handle null.
        /// </summary>
        private FrameworkElement _backButton;
        private FrameworkElement _navigationBar;
        private FrameworkElement _rightNavButton;

        #endregion


        #region Constructor, Destructor

        ///<summary>
        /// Snap Dialog constructor.
        ///</summary>
        protected SnapDialog(string styleName = "SnapContentDialogStyle")
        {
            // A null style name leaves Style unset. The "as" cast also leaves Style null when the
            // resource is not a Style.
            if (styleName != null)
            {
                Style = Application.Current.Resources[styleName] as Style;
            }

            // LayoutUpdated runs after every layout pass. That keeps TitleMaxWidth in step with
            // the current widths of the navigation bar and its buttons.
            LayoutUpdated += OnLayoutUpdated;
            // The virtual handlers are subscribed here in the base constructor, so derived dialogs
            // override OnLoaded and OnUnloaded instead of subscribing themselves. The delegates
            // call the most derived override.
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
            // The handler is given this dialog as its owner. Its HandleNewDataContext callback
            // reruns InitializeBindings, so overrides may run more than once and must tolerate
            // that.
            DataContextHandler = new DataContextHandler(this);
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Gets or sets the BackButtonText.
        /// </summary>
        public string BackButtonText
        {
            get => (string)GetValue(BackButtonTextProperty);
            set => SetValue(BackButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the BackButtonCommand.
        /// </summary>
        public ICommand BackButtonCommand
        {
            get => (ICommand)GetValue(BackButtonCommandProperty);
            set => SetValue(BackButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the BackButtonVisibility.
        /// </summary>
        public Visibility BackButtonVisibility
        {
            get => (Visibility)GetValue(BackButtonVisibilityProperty);
            set => SetValue(BackButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the RightNavButtonText.
        /// </summary>
        public string RightNavButtonText
        {
            get => (string)GetValue(RightNavButtonTextProperty);
            set => SetValue(RightNavButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the RightNavButtonCommand.
        /// </summary>
        public ICommand RightNavButtonCommand
        {
            get => (ICommand)GetValue(RightNavButtonCommandProperty);
            set => SetValue(RightNavButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the RightNavButtonSymbol.
        /// </summary>
        public Symbol RightNavButtonSymbol
        {
            get => (Symbol)GetValue(RightNavButtonSymbolProperty);
            set => SetValue(RightNavButtonSymbolProperty, value);
        }

        /// <summary>
        /// Gets or sets the RightNavButtonVisibility.
        /// </summary>
        public Visibility RightNavButtonVisibility
        {
            get => (Visibility)GetValue(RightNavButtonVisibilityProperty);
            set => SetValue(RightNavButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the UpperRightButtonCommand.
        /// </summary>
        public ICommand UpperRightButtonCommand
        {
            get => (ICommand)GetValue(UpperRightButtonCommandProperty);
            set => SetValue(UpperRightButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the UpperRightButtonImage.
        /// </summary>
        public IBritezaImage UpperRightButtonImage
        {
            get => (IBritezaImage)GetValue(UpperRightButtonImageProperty);
            set => SetValue(UpperRightButtonImageProperty, value);
        }

        /// <summary>
        /// Gets or sets the UpperRightButtonVisibility.
        /// </summary>
        public Visibility UpperRightButtonVisibility
        {
            get => (Visibility)GetValue(UpperRightButtonVisibilityProperty);
            set => SetValue(UpperRightButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the PrimaryButtonText.
        /// </summary>
        public string PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set => SetValue(PrimaryButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the PrimaryButtonCommand.
        /// </summary>
        public ICommand PrimaryButtonCommand
        {
            get => (ICommand)GetValue(PrimaryButtonCommandProperty);
            set => SetValue(PrimaryButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the PrimaryButtonVisibility.
        /// </summary>
        public Visibility PrimaryButtonVisibility
        {
            get => (Visibility)GetValue(PrimaryButtonVisibilityProperty);
            set => SetValue(PrimaryButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the PrimaryButtonAutomationID.
        /// </summary>
        public string PrimaryButtonAutomationID
        {
            get => (string)GetValue(PrimaryButtonAutomationProperty);
            set => SetValue(PrimaryButtonAutomationProperty, value);
        }

        /// <summary>
        /// Gets or sets the SecondaryButtonAutomationID.
        /// </summary>
        public string SecondaryButtonAutomationID
        {
            get => (string)GetValue(SecondaryButtonAutomationProperty);
            set => SetValue(SecondaryButtonAutomationProperty, value);
        }


        /// <summary>
        /// Gets or sets the SecondaryButtonText.
        /// </summary>
        public string SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set => SetValue(SecondaryButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the SecondaryButtonCommand.
        /// </summary>
        public ICommand SecondaryButtonCommand
        {
            get => (ICommand)GetValue(SecondaryButtonCommandProperty);
            set => SetValue(SecondaryButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the SecondaryButtonVisibility.
        /// </summary>
        public Visibility SecondaryButtonVisibility
        {
            get => (Visibility)GetValue(SecondaryButtonVisibilityProperty);
            set => SetValue(SecondaryButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the TertiaryButtonText.
        /// </summary>
        public string TertiaryButtonText
        {
            get => (string)GetValue(TertiaryButtonTextProperty);
            set => SetValue(TertiaryButtonTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the TertiaryButtonCommand.
        /// </summary>
        public ICommand TertiaryButtonCommand
        {
            get => (ICommand)GetValue(TertiaryButtonCommandProperty);
            set => SetValue(TertiaryButtonCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the TertiaryButtonVisibility.
        /// </summary>
        public Visibility TertiaryButtonVisibility
        {
            get => (Visibility)GetValue(TertiaryButtonVisibilityProperty);
            set => SetValue(TertiaryButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets the BottomLeftContent.
        /// </summary>
        public object BottomLeftContent
        {
            get => GetValue(BottomLeftContentProperty);
            set => SetValue(BottomLeftContentProperty, value);
        }

        /// <summary>
        /// Gets or sets the TitleMaxWidth.
        /// </summary>
        public double TitleMaxWidth
        {
            get => (double)GetValue(TitleMaxWidthProperty);
            set => SetValue(TitleMaxWidthProperty, value);
        }

        /// <summary>
        /// Gets the DataContextHandler.
        /// </summary>
        public DataContextHandler DataContextHandler { get; }
        #endregion


        #region Public Methods

        /// <inheritdoc />
        public void HandleNewDataContext() => InitializeBindings();

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Releases the event subscriptions and the data context handler. SuppressFinalize
            // follows the standard dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        #region Protected Methods

        /// <inheritdoc/>
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // OnApplyTemplate can run again with a new template, so the part references are
            // replaced each time rather than cached once.
            _navigationBar = GetTemplateChild("NavigationBar") as FrameworkElement;
            _backButton = GetTemplateChild("BackButton") as FrameworkElement;
            _rightNavButton = GetTemplateChild("RightNavButton") as FrameworkElement;
        }

        /// <summary>
        /// Called when loaded.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        { }

        /// <summary>
        /// Called when unloaded.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        { }

        /// <summary>
        /// Called when disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed subscriptions and the handler are released, and these are touched only
            // on the explicit Dispose path, never from a finalizer.
            if (!disposing)
            {
                return;
            }

            // These remove exactly the handlers added in the constructor, so layout and load
            // events stop calling into the dialog.
            LayoutUpdated -= OnLayoutUpdated;
            Unloaded -= OnUnloaded;
            Loaded -= OnLoaded;
            DataContextHandler?.Dispose();
        }

        /// <summary>
        /// Called when initializing bindings.
        /// </summary>
        protected virtual void InitializeBindings()
        { }

        /// <summary>
        /// Called when updating title max width.
        /// </summary>
        protected virtual void UpdateTitleMaxWidth()
        {
            // Before the template is applied there is no bar to measure, so TitleMaxWidth keeps
            // its value.
            if (_navigationBar == null)
            {
                return;
            }

            // The wider of the two side buttons is reserved on both sides so the title stays
            // centered. A missing part counts as 0, as does a collapsed button, whose ActualWidth
            // is 0.
            var backOrNavWidth = Math.Max(_backButton?.ActualWidth ?? 0, _rightNavButton?.ActualWidth ?? 0);

            // Example: a 600 wide bar with a 80 wide back button and a 120 wide right button gives
            // 600 - 2 * 120 = 360.
            var total = _navigationBar.ActualWidth - 2 * backOrNavWidth;
            // Setting TitleMaxWidth can start another layout pass and so another LayoutUpdated.
            // Ignoring changes of 1 pixel or less stops repeated updates caused by rounding
            // jitter.
            if (Math.Abs(TitleMaxWidth - total) <= 1)
            {
                return;
            }

            TitleMaxWidth = total;
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Recomputes on every layout pass. The 1 pixel tolerance above keeps this from assigning
        /// on each pass.
        /// </summary>
        private void OnLayoutUpdated(object sender, object e) => UpdateTitleMaxWidth();

        #endregion
    }
}
