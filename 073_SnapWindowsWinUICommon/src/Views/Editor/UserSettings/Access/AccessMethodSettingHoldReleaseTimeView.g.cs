#pragma warning disable 169 // The field '...' is never used
#pragma warning disable 219 // The variable '...' is assigned but its value is never used
#pragma warning disable 414 // The field '...' is assigned but its value is never used
#pragma warning disable 649 // Field '...' is never assigned to, and will always have its default value '...'
#pragma warning disable CS1591
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#nullable enable

using System;
using System.Linq;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    /// <summary>
    /// AccessMethodSettingHoldReleaseTimeView
    /// </summary>
    public sealed partial class AccessMethodSettingHoldReleaseTimeView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel> BindingDescription = CreateSimpleOneWayBindingDescription();

        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel>? _bindingContext;

        private static global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel> CreateSimpleOneWayBindingDescription()
        {
            var binding = new global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeView, global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel>();
            binding.Add(src => src.Value, dest => dest.Value);
            return binding;
        }

        private bool _internalSet;
        private int _value;
        /// <summary>
        /// Gets the <see cref="AccessMethodSettingHoldReleaseTimeViewModel"/> view model instance.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel ViewModel
        {
            get
            {
                return (global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel)base.DataContext;
            }
        }
                public int Value
                {
                    get => _value;
                    set
                    {
                        if (_value != value && !_internalSet)
                        {
                            _internalSet = true;
                            _value = value;
                            if(Math.Abs(_value - ViewModel.FastPreset) < 50)
                            {
                                FastItem.RightAdornmentVisibility = Visibility.Visible;
                                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                                SlowItem.RightAdornmentVisibility = Visibility.Collapsed;
                            }
                            else if(Math.Abs(_value - ViewModel.MediumPreset) < 50)
                            {
                                FastItem.RightAdornmentVisibility = Visibility.Collapsed;
                                MediumItem.RightAdornmentVisibility = Visibility.Visible;
                                SlowItem.RightAdornmentVisibility = Visibility.Collapsed;
                            }
                            else if(Math.Abs(_value - ViewModel.SlowPreset) < 50)
                            {
                                FastItem.RightAdornmentVisibility = Visibility.Collapsed;
                                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                                SlowItem.RightAdornmentVisibility = Visibility.Visible;
                            }
                            else
                            {
                                FastItem.RightAdornmentVisibility = Visibility.Collapsed;
                                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                                SlowItem.RightAdornmentVisibility = Visibility.Collapsed;
                            }
                            TimeSlider.Value = _value;
                            _internalSet = false;
                        }
                    }
                }
        /// <summary>
        /// AccessMethodSettingHoldReleaseTimeView
        /// </summary>
        public AccessMethodSettingHoldReleaseTimeView()
        {
            this.InitializeComponent();
            ListView.SelectionChanged += ListViewSelectionChanged;
                    TimeSlider.ValueChanged += TimeSliderValueChanged;
                    ValueTextBox.BeforeTextChanging += ValueTextBoxBeforeTextChanging;
        }

        protected override void InitializeBindings()
        {
            _bindingContext?.Dispose();
            _bindingContext = default;
            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<AccessMethodSettingHoldReleaseTimeView, Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;
                        TimeSlider.ValueChanged -= TimeSliderValueChanged;
                        ValueTextBox.BeforeTextChanging -= ValueTextBoxBeforeTextChanging;
                _bindingContext?.Dispose();
                _bindingContext = default;
            }
            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, global::Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            var item = e.AddedItems?.FirstOrDefault() as global::Microsoft.UI.Xaml.Controls.ListViewItem;
            if (item?.Tag == null)
                return;
            (item.Tag as System.Windows.Input.ICommand)?.Execute(null);
            item.IsSelected = false;
        }
        private void TimeSliderValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if(_internalSet || !IsLoaded)
                return;
            this.ViewModel.Value = Convert.ToInt32(e.NewValue);
        }
        private void ValueTextBoxBeforeTextChanging(Microsoft.UI.Xaml.Controls.TextBox sender, Microsoft.UI.Xaml.Controls.TextBoxBeforeTextChangingEventArgs args)
        {
            if(ViewModel is object && ViewModel.AllowValueInput(args.NewText) == false)
                args.Cancel = true;
        }
    }
}
#nullable restore
#pragma warning restore CS1591
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
#pragma warning restore 169 // The field '...' is never used
#pragma warning restore 219 // The variable '...' is assigned but its value is never used
#pragma warning restore 414 // The field '...' is assigned but its value is never used
#pragma warning restore 649 // Field '...' is never assigned to, and will always have its default value '...'
