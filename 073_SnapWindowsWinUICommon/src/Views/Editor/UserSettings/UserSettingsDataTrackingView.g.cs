using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings
{
    public sealed partial class UserSettingsDataTrackingView : global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<UserSettingsDataTrackingView, global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel> BindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<UserSettingsDataTrackingView, global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel>()
        {
            { v => v.ViewMode, vm => vm.ViewMode },
            { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
        };

        private global::Snap.Core.Common.SimpleOneWayBindingContext<UserSettingsDataTrackingView, global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel> _bindingContext;
        private global::Snap.Core.Common.ButtonUsageCountViewMode _usageViewMode;

        /// <summary>
        /// UserSettingsDataTrackingView constructor
        /// </summary>
        public UserSettingsDataTrackingView()
        {
            this.InitializeComponent();
            this.ListView.SelectionChanged += OnListViewSelectionChanged;
            this.ShowAllRadioButton.Checked += OnShowAllChecked;
            this.ShowRangeRadioButton.Checked += OnShowDateRangeChecked;
            this.CalendarPicker.Opened += OnDatePickerOpened;
            this.TimePickerControl.Tapped += OnTimePickerTapped;
        }

        /// <summary>
        /// The view model as a UserSettingsDataTrackingViewModel.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel ViewModel
        {
            get { return (global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel)DataContext; }
        }

        /// <summary>
        /// Gets or sets how the button usage count data should be displayed (all that has ever been recorded or only for a specified time period)
        /// </summary>
        public global::Snap.Core.Common.ButtonUsageCountViewMode ViewMode
        {
            get { return _usageViewMode; }
            set
            {
                _usageViewMode = value;
                switch (_usageViewMode)
                {
                    case global::Snap.Core.Common.ButtonUsageCountViewMode.Lifetime:
                        this.ShowAllRadioButton.IsChecked = true;
                        break;

                    case global::Snap.Core.Common.ButtonUsageCountViewMode.Range:
                        this.ShowRangeRadioButton.IsChecked = true;
                        break;
                }
            }
        }

        /// <inheritdoc />
        public override void HandleNewDataContext()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<UserSettingsDataTrackingView, global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel>(this, ViewModel, BindingDescription, true);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ListView.SelectionChanged -= OnListViewSelectionChanged;
                this.ShowAllRadioButton.Checked -= OnShowAllChecked;
                this.ShowRangeRadioButton.Checked -= OnShowDateRangeChecked;
                this.CalendarPicker.Opened -= OnDatePickerOpened;
                this.TimePickerControl.Tapped -= OnTimePickerTapped;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override global::System.Type GetViewTypeFromViewModel(global::MvvmCross.ViewModels.IMvxViewModel viewModel)
        {
            if (viewModel.GetType() == typeof(global::Snap.Core.ViewModels.DataTracking.DataTrackingResetOptionsViewModel))
            {
                return typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsDataTrackingResetOptionsView);
            }

            return global::Snap.Windows.WinUI.Common.Common.PanelLoadingViewHelper.GetViewTypeFromViewModel(this._subEditorViewModel);
        }

        private void OnShowAllChecked(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this.ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Lifetime;
        }

        private void OnShowDateRangeChecked(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this.ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Range;
        }

        private void OnDatePickerOpened(object sender, object e)
        {
            this.ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Range;
        }

        private void OnTimePickerTapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            this.ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Range;
        }

        private void OnListViewSelectionChanged(object sender, global::Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems?.FirstOrDefault() is not global::Microsoft.UI.Xaml.Controls.ListViewItem item)
            {
                return;
            }

            if (item == this.ResetOptionsListViewItem)
            {
                this.ViewModel.ShowResetOptions();
            }

            item.IsSelected = false;
        }
    }
}
