/*
 * Keeps keyboard focus on the search-and-show rich edit box of the vocab planner's bottom bar, and
 * mirrors two view-model properties onto this view. A static binding description pairs the view
 * model's mask/show menu and quick-add expansion with view properties of the same names. Each new
 * data context rebuilds a one-way binding context from that description, and the view's setters
 * respond by opening the matching flyout or scheduling focus. The Enter key, quick-add clicks and
 * prediction selection all end in HandleFocus, while ArrangeOverride recomputes PredictionRect on
 * each arrange pass. Dispose detaches each handler the constructor attached and releases the
 * binding context.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.VocabPlanner;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner
{
    public sealed partial class VocabPlannerBottomBarView : IDataContextHandlerOwner, IFocusHandler, IDisposable
    {
        #region Fields

        /// <summary>
        /// These public names come from nameof on the XAML elements, so they stay in step if an
        /// element is renamed.
        /// </summary>
        public static readonly string VocabPlannerQuickAddAddButtonName = nameof(VocabPlannerQuickAddAddButton);

        public static readonly string VocabPlannerSearchAndShowTextBoxName = nameof(VocabPlannerSearchAndShowTextBox);

        public static readonly string VocabPlannerExpandQuickAddButtonName = nameof(VocabPlannerExpandQuickAddButton);

        public static readonly string VocabPlannerMacroMaskButtonName = nameof(VocabPlannerMacroMaskButton);

        public static readonly string VocabPlannerMacroShowButtonName = nameof(VocabPlannerMacroShowButton);

        /// <summary>
        ///   The binding description.
        /// </summary>
        private static readonly Snap.Core.Common.SimpleOneWayBindingDescription<VocabPlannerBottomBarView, Snap.Core.ViewModels.VocabPlanner.VocabPlannerBottomBarViewModel> BindingDescription;

        /// <summary>
        ///   The binding context I created.
        /// </summary>
        private Snap.Core.Common.SimpleOneWayBindingContext<VocabPlannerBottomBarView, Snap.Core.ViewModels.VocabPlanner.VocabPlannerBottomBarViewModel> _bindingContext;

        /// <summary>
        ///   The window this control is attached to
        /// </summary>
        private Window _window;

        #endregion

        #region Constructors

        static VocabPlannerBottomBarView()
        {
            var bindingDescription = new SimpleOneWayBindingDescription<VocabPlannerBottomBarView, VocabPlannerBottomBarViewModel>();
            // Each Add pairs a view property with the view-model property it mirrors; the
            // view-side setters below are where the pushed values take effect.
            bindingDescription.Add(v => v.VocabPlannerMaskShowMenuViewModel, vm => vm.VocabPlannerMaskShowMenuViewModel);
            bindingDescription.Add(v => v.QuickAddIsExpanded, vm => vm.QuickAddIsExpanded);
            BindingDescription = bindingDescription;
        }

        public VocabPlannerBottomBarView(VocabPlannerBottomBarViewModel viewModel)
        {
            // InitializeComponent must run first, because it creates the named elements that the
            // following lines subscribe to.
            InitializeComponent();

            Loaded += OnLoaded;
            VocabPlannerSearchAndShowTextBox.KeyDown += OnSearchAndShowTextBoxKeyDown;
            VocabPlannerSearchAndShowTextBox.GotFocus += OnSearchAndShowTextBoxGotFocus;
            VocabPlannerQuickAddAddButton.Click += OnQuickAddButtonClick;

            DataContextHandler = new DataContextHandler(this, viewModel);
            // ViewModel is a cast of DataContext, so this line depends on DataContext already
            // holding the view model at this point.
            ViewModel.PredictionSelected += OnPredictionSelected;
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets the view model.
        /// </summary>
        public VocabPlannerBottomBarViewModel ViewModel => (VocabPlannerBottomBarViewModel) DataContext;

        /// <summary>
        ///   Gets the text box prediction rect.
        /// </summary>
        public BritezaRect PredictionRect { get; private set; }

        /// <summary>
        ///   Gets or sets the vocab planner mask show menu.
        /// </summary>
        public VocabPlannerMaskShowMenuViewModel VocabPlannerMaskShowMenuViewModel
        {
            get => ViewModel?.VocabPlannerMaskShowMenuViewModel;
            set
            {
                // Both flyouts are closed before anything else, so any new value leaves at most
                // one open. A null value only closes them.
                if (ShowFlyout.IsOpen)
                {
                    ShowFlyout.Hide();
                }
                if (MaskFlyout.IsOpen)
                {
                    MaskFlyout.Hide();
                }
                if (value is null)
                {
                    return;
                }
                // AddShow opens the show flyout anchored on the show button; every other menu type
                // opens the mask flyout on the mask button.
                if (value.MenuType == VocabPlannerMaskShowMenuType.AddShow)
                {
                    ShowFlyout.ShowAt(VocabPlannerMacroShowButton);
                }
                else
                {
                    MaskFlyout.ShowAt(VocabPlannerMacroMaskButton);
                }
            }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether quick add is expanded.
        /// </summary>
        public bool QuickAddIsExpanded
        {
            get => _quickAddIsExpanded;
            set
            {
                _quickAddIsExpanded = value;
                // Only a change to true moves focus; collapsing quick add just stores the value.
                if (value)
                {
                    // Focus goes through HandleFocusAsync, which yields before focusing, so the
                    // focus request runs after this setter has returned.
                    HandleFocusAsync(FocusState.Programmatic).FireAndForget();
                }
            }
        }
        private bool _quickAddIsExpanded;

        /// <summary>
        /// Gets a reference to the <see cref="DataContextHandler"/>
        /// </summary>
        public DataContextHandler DataContextHandler { get; }

        #endregion

        #region Interface Implementations

        #region IDataContextHandlerOwner

        public void HandleNewDataContext()
        {
            //Create a programmatic binding
            _bindingContext?.Dispose();
            // The previous context is disposed before it is replaced, so only one binding context
            // is tied to this view at a time.
            _bindingContext =
                new SimpleOneWayBindingContext<VocabPlannerBottomBarView, VocabPlannerBottomBarViewModel>(this,
                    ViewModel, BindingDescription, true);
        }

        #endregion

        #region IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            Loaded -= OnLoaded;
            VocabPlannerSearchAndShowTextBox.KeyDown -= OnSearchAndShowTextBoxKeyDown;
            VocabPlannerSearchAndShowTextBox.GotFocus -= OnSearchAndShowTextBoxGotFocus;
            VocabPlannerQuickAddAddButton.Click -= OnQuickAddButtonClick;
            // This reads ViewModel through DataContext, so it relies on DataContext still being
            // set when Dispose runs.
            ViewModel.PredictionSelected -= OnPredictionSelected;

            _bindingContext?.Dispose();
            _bindingContext = null;
            DataContextHandler?.Dispose();
        }

        #endregion

        #region IFocusHandler

        public void HandleFocus(FocusState focusState)
        {
            VocabPlannerSearchAndShowTextBox.SafeFocus(focusState);
        }

        #endregion

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base arrange runs first, so the text box's ActualWidth and ActualHeight are read
            // after this layout pass has sized it.
            var rtn = base.ArrangeOverride(finalSize);

            //Get a reference to the window
            _window ??= this.GetParentWindow();

            //Get the position of the text box relative to the window content
            var relativePosition = VocabPlannerSearchAndShowTextBox.TransformToVisual(_window.Content)
                .TransformPoint(new Point(0, 0));
            // The rectangle is the text box's top-left corner in window-content coordinates, plus
            // its current size. For example, a box at (12, 400) sized 300 by 32 gives (12, 400,
            // 300, 32).
            PredictionRect = new BritezaRect(
                (float) relativePosition.X,
                (float) relativePosition.Y,
                (float) VocabPlannerSearchAndShowTextBox.ActualWidth,
                (float) VocabPlannerSearchAndShowTextBox.ActualHeight);

            return rtn;
        }

        /// <summary>
        /// Handles focus for the search and show text box;
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The key event args</param>
        private void OnSearchAndShowTextBoxKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // The command runs only for Enter and only when CanExecute allows it, but focus is
            // restored after every key.
            if (e.Key == VirtualKey.Enter && ViewModel.SearchAndShowCommand.CanExecute())
            {
                ViewModel.SearchAndShowCommand.Execute();
            }
            HandleFocus(FocusState.Programmatic);
        }

        private void OnQuickAddButtonClick(object sender, RoutedEventArgs e)
        {
            HandleFocus(FocusState.Programmatic);
        }

        private void OnPredictionSelected(object sender, EventArgs e)
        {
            HandleFocus(FocusState.Programmatic);
        }

        /// <summary>
        ///   Called when loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="routedEventArgs">The routed event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Passes this view's XamlRoot, which is available once the view is loaded.
            this.OnFocusHandlerLoaded(XamlRoot);
        }

        private void OnSearchAndShowTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Keyboard focus, such as tabbing in, returns early and leaves the caret where it is;
            // the handler also returns if the sender is not a RichEditBox.
            if (sender is not RichEditBox richEditBox || richEditBox.FocusState == FocusState.Keyboard)
            {
                return;
            }

            VocabPlannerSearchAndShowTextBox.Document.GetText(Microsoft.UI.Text.TextGetOptions.None, out var value);
            // The caret is moved to the end of the text; null text yields position 0.
            VocabPlannerSearchAndShowTextBox.Document.Selection.StartPosition = value?.Length ?? 0;
        }

        private async Task HandleFocusAsync(FocusState focusState)
        {
            // Yielding makes HandleFocus run in a later continuation rather than inline in the
            // caller.
            await Task.Yield();
            HandleFocus(focusState);
        }

        #endregion
    }
}
