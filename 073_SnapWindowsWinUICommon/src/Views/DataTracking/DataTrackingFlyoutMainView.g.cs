namespace Snap.Windows.WinUI.Common.Views.DataTracking
{
    public sealed partial class DataTrackingFlyoutMainView : global::Microsoft.UI.Xaml.Controls.Page, IDataContextHandlerOwner, global::System.IDisposable
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.DataTracking.DataTrackingFlyoutMainView, global::Snap.Core.ViewModels.DataTracking.DataTrackingViewModel> BindingDescription = new()
        {
            { v => v.ViewMode, vm => vm.ViewMode },
            { v => v.DataTrackingResetOptionsViewModel, vm => vm.DataTrackingResetOptionsViewModel }
        };

        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.DataTracking.DataTrackingFlyoutMainView, global::Snap.Core.ViewModels.DataTracking.DataTrackingViewModel> _bindingContext;
        private global::Snap.Windows.WinUI.Common.Views.DataTracking.DataTrackingFlyoutResetOptionsView _resetView;
        private global::Snap.Core.Common.ButtonUsageCountViewMode _usageViewMode;

        public DataTrackingFlyoutMainView()
        {
            this.InitializeComponent();

            ShowAllRadioButton.Checked += OnShowAllChecked;
            ShowRangeRadioButton.Checked += OnShowDateRangeChecked;
            StartDatePicker.Opened += DatePickerOpened;
            StartTimePicker.Tapped += OnTimePickerTapped;
            EndDatePicker.Opened += DatePickerOpened;
            EndTimePicker.Tapped += OnTimePickerTapped;

            DataContextHandler = new(this);
            
            NavigationCacheMode = global::Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Required;
        }

        public global::Snap.Core.ViewModels.DataTracking.DataTrackingViewModel ViewModel
        {
            get => (global::Snap.Core.ViewModels.DataTracking.DataTrackingViewModel)DataContextHandler.DataContext;
            set => DataContextHandler.DataContext = value;
        }

        public global::Snap.Core.Common.ButtonUsageCountViewMode ViewMode
        {
            get => _usageViewMode;
            set
            {
                _usageViewMode = value;
                switch (_usageViewMode)
                {
                    case global::Snap.Core.Common.ButtonUsageCountViewMode.Lifetime:
                        ShowAllRadioButton.IsChecked = true;
                        break;
                    case global::Snap.Core.Common.ButtonUsageCountViewMode.Range:
                        ShowRangeRadioButton.IsChecked = true;
                        break;
                }
            }
        }

        public global::Snap.Core.ViewModels.DataTracking.DataTrackingResetOptionsViewModel DataTrackingResetOptionsViewModel
        {
            get => _resetView?.ViewModel;
            set
            {
                if (_resetView is not null)
                {
                    _resetView.Dispose();
                    _resetView = null;
                    Frame.GoBack();
                }

                if (value is null)
                {
                    return;
                }

                DispatcherQueue.TryEnqueue(new global::Microsoft.UI.Dispatching.DispatcherQueueHandler(() =>
                {
                    Frame.Navigate(typeof(DataTrackingFlyoutResetOptionsView), value, new global::Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo());
                    _resetView = Frame.Content as DataTrackingFlyoutResetOptionsView;
                }));
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new(this, ViewModel, BindingDescription, true);
        }

        public void Dispose()
        {
            ShowAllRadioButton.Checked -= OnShowAllChecked;
            ShowRangeRadioButton.Checked -= OnShowDateRangeChecked;
            StartDatePicker.Opened -= DatePickerOpened;
            StartTimePicker.Tapped -= OnTimePickerTapped;
            EndDatePicker.Opened -= DatePickerOpened;
            EndTimePicker.Tapped -= OnTimePickerTapped;

            _bindingContext?.Dispose();
            _bindingContext = null;

            DataContextHandler?.Dispose();
            
            NavigationCacheMode = global::Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Disabled;
            if (_resetView is not null)
            {
                _resetView.Dispose();
                _resetView = null;

                if (Frame.CanGoBack)
                {
                    Frame.GoBack();
                }
            }
        }

        protected override void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            if (e.NavigationMode == global::Microsoft.UI.Xaml.Navigation.NavigationMode.New)
            {
                DataContextHandler.DataContext = e.Parameter;
            }

            base.OnNavigatedTo(e);
        }

        private void OnShowAllChecked(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Lifetime;
        }

        private void OnShowDateRangeChecked(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Range;
        }

        private void DatePickerOpened(object sender, object e)
        {
            ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Range;
        }

        private void OnTimePickerTapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ViewModel.ViewMode = global::Snap.Core.Common.ButtonUsageCountViewMode.Range;
        }
    }
}
