/*
 * Lets the user choose what happens when a YouTube video finishes (play next, close, or do
 * nothing) from a three-item list, and marks the current choice with an adornment on its item. A
 * static one-way binding description maps the view model's VideoCompleteAction onto the view's
 * property of the same name, and each new data context builds a binding context from it. A tap on
 * a list item writes the matching action to the view model, and the binding carries that value
 * back into the view, whose setter refreshes the adornments. The list selection is cleared right
 * away, so the items behave like buttons rather than a persistent selection.
 */
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    /// <summary>
    /// The video url parameters view.
    /// </summary>
    public sealed partial class PlayYouTubeVideoParametersView
    {
        #region Private variables

        /// <summary>
        /// The binding description.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PlayYouTubeVideoParametersView, PlayYouTubeVideoParametersViewModel> _bindingDescription;

        /// <summary>
        /// The binding context.
        /// </summary>
        private SimpleOneWayBindingContext<PlayYouTubeVideoParametersView, PlayYouTubeVideoParametersViewModel> _bindingContext;

        /// <summary>
        /// The video action.
        /// </summary>
        private VideoCompleteAction _videoCompleteAction;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="PlayYouTubeVideoParametersView"/> class.
        /// </summary>
        static PlayYouTubeVideoParametersView()
        {
            _bindingDescription = new SimpleOneWayBindingDescription<PlayYouTubeVideoParametersView, PlayYouTubeVideoParametersViewModel>();
            // Built once in the static constructor and shared by every instance; only the
            // per-instance binding context differs.
            _bindingDescription.Add(v => v.VideoCompleteAction, m => m.VideoCompleteAction);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayYouTubeVideoParametersView"/> class.
        /// </summary>
        public PlayYouTubeVideoParametersView()
        {
            this.InitializeComponent();

            // Unsubscribed again in Dispose when disposing is true.
            this.ListView.SelectionChanged += this.ListViewSelectionChanged;
        }

        #endregion
        #region Public properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public PlayYouTubeVideoParametersViewModel ViewModel =>
            (PlayYouTubeVideoParametersViewModel)this.DataContext;

        /// <summary>
        /// Gets or sets the video action.
        /// </summary>
        public VideoCompleteAction VideoCompleteAction
        {
            get => this._videoCompleteAction;
            set
            {
                this._videoCompleteAction = value;
                // Setting the value through the binding also moves the adornment, so the marker
                // always follows the model.
                this.SelectVideoCompletedBehaviorItem(value);
            }
        }

        #endregion

        #region Public methods

        /// <inheritdoc />
        public override void HandleNewDataContext()
        {
            base.HandleNewDataContext();

            // A new context is built on every data context change, so the binding follows
            // whichever view model is current.
            this._bindingContext = new SimpleOneWayBindingContext<PlayYouTubeVideoParametersView, PlayYouTubeVideoParametersViewModel>(
                this,
                this.ViewModel,
                _bindingDescription,
                true);

            // The lambdas look the button up only when a dialog is requested, anchoring each time
            // picker popover on the button inside its switch list item.
            this.ViewModel.GetEndTimePickerDialogSource = () =>
                new PopoverDialogSource(this.EnableEndTimeSwitchListItem.FindChild<SnapButton>());

            this.ViewModel.GetStartTimePickerDialogSource = () =>
                new PopoverDialogSource(this.EnableStartTimeSwitchListItem.FindChild<SnapButton>());
        }
        #endregion

        #region Private methods

        /// <summary>
        /// The list view selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when nothing was added, including the deselection caused by clearing
            // IsSelected below, or when the added item is not a ListViewItem.
            if (e.AddedItems?.FirstOrDefault() is not ListViewItem selectedItem)
            {
                return;
            }

            if (selectedItem == this.AutoPlayItem)
            {
                this.ViewModel.VideoCompleteAction = VideoCompleteAction.PlayNext;
            }
            else if (selectedItem == this.AutoCloseItem)
            {
                this.ViewModel.VideoCompleteAction = VideoCompleteAction.Close;
            }
            else if (selectedItem == this.DoNothingItem)
            {
                this.ViewModel.VideoCompleteAction = VideoCompleteAction.None;
            }

            // Clearing the selection lets the same item be tapped again later; the resulting
            // SelectionChanged has no added items and exits at the first check.
            selectedItem.IsSelected = false;
        }

        /// <summary>
        /// Selects the behaviour item.
        /// </summary>
        /// <param name="videoCompleteAction">The video complete action.</param>
        private void SelectVideoCompletedBehaviorItem(VideoCompleteAction videoCompleteAction)
        {
            // For PlayNext, Close or None exactly one item shows its adornment; any other value
            // collapses all three.
            this.AutoPlayItem.RightAdornmentVisibility = videoCompleteAction == VideoCompleteAction.PlayNext ? Visibility.Visible : Visibility.Collapsed;
            this.AutoCloseItem.RightAdornmentVisibility = videoCompleteAction == VideoCompleteAction.Close ? Visibility.Visible : Visibility.Collapsed;
            this.DoNothingItem.RightAdornmentVisibility = videoCompleteAction == VideoCompleteAction.None ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false the handler is left attached.
            if (!disposing)
            {
                return;
            }

            this.ListView.SelectionChanged -= this.ListViewSelectionChanged;
        }
        #endregion
    }
}
