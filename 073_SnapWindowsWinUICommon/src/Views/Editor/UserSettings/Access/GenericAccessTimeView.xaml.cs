/*
 * Keeps a time value in step between a view model and three inputs: a slider, a list of preset
 * items and a text box. The view model's Value reaches the view's Value property through a one-way
 * binding, which marks the matching preset and moves the slider. Slider moves go back through
 * SetValueAndValueString, and preset taps run the command held in the item's Tag. Text edits are
 * cancelled unless the view model allows them. The Value setter and the slider handler share the
 * _internalSet flag, so a slider move made in code is not sent back to the view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using Thickness = Microsoft.UI.Xaml.Thickness;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Animation;
using WinFoundation = global::Windows.Foundation;
using Colors = Microsoft.UI.Colors;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using MvvmCross.ViewModels;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;
using MvvmCross.WeakSubscription;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public sealed partial class GenericAccessTimeView
{
    /// <summary>
    /// Built once in the static constructor and shared by every instance; it maps only the view
    /// model's Value onto the view's Value.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GenericAccessTimeView, GenericAccessTimeViewModel>
        BindingDescription;

    private SimpleOneWayBindingContext<GenericAccessTimeView, GenericAccessTimeViewModel> _bindingContext;

    /// <summary>
    /// True only while the Value setter runs. It makes nested sets return early and makes the
    /// slider handler ignore the ValueChanged that the setter itself raises.
    /// </summary>
    private bool _internalSet;

    private int _value;

    static GenericAccessTimeView()
    {
        var description = new SimpleOneWayBindingDescription<GenericAccessTimeView, GenericAccessTimeViewModel>();
        description.Add(v => v.Value, vm => vm.Value);
        BindingDescription = description;
    }

    public GenericAccessTimeView()
    {
        InitializeComponent();
        ListView.SelectionChanged += ListViewSelectionChanged;
        TimeSlider.ValueChanged += TimeSliderValueChanged;
        DwellTimeTextBox.BeforeTextChanging += DwellTimeTextBoxBeforeTextChanging;
    }

    public GenericAccessTimeViewModel ViewModel => (GenericAccessTimeViewModel)DataContext;

    public int Value
    {
        get => _value;
        set
        {
            if (_internalSet)
            {
                return;
            }

            _internalSet = true;
            _value = value;

            // A preset counts as matched when it lies within 49 either way. For example, with
            // FastPreset 500, a value of 530 gives a difference of 30 and marks Fast. Presets are
            // tested fast, then medium, then slow, so at most one adornment shows, and the earlier
            // preset wins if two lie within 50 of the value.
            if (Math.Abs(_value - ViewModel.FastPreset) < 50)
            {
                FastItem.RightAdornmentVisibility = Visibility.Visible;
                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                SlowItem.RightAdornmentVisibility = Visibility.Collapsed;
            }
            else if (Math.Abs(_value - ViewModel.MediumPreset) < 50)
            {
                FastItem.RightAdornmentVisibility = Visibility.Collapsed;
                MediumItem.RightAdornmentVisibility = Visibility.Visible;
                SlowItem.RightAdornmentVisibility = Visibility.Collapsed;
            }
            else if (Math.Abs(_value - ViewModel.SlowPreset) < 50)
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

            // Always set this value even if it gets clamped
            TimeSlider.Value = _value;
            // Cleared only after the slider update, so later slider moves by the user reach the
            // view model again.
            _internalSet = false;
        }
    }

    protected override void InitializeBindings()
    {
        // Disposing any earlier context first means repeated calls leave only one binding context
        // held by this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Removes the same three handlers the constructor added.
            ListView.SelectionChanged -= ListViewSelectionChanged;
            TimeSlider.ValueChanged -= TimeSliderValueChanged;
            DwellTimeTextBox.BeforeTextChanging -= DwellTimeTextBoxBeforeTextChanging;
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first newly selected item is handled, and items without a Tag are ignored.
        var listView = e.AddedItems?.FirstOrDefault() as ListViewItem;
        if (listView == null || listView.Tag == null)
        {
            return;
        }

        // An item whose Tag is not an ICommand runs nothing but is still deselected.
        var command = listView.Tag as ICommand;
        if (command != null)
        {
            command.Execute(null);
        }

        //Deselct the item in the list
        listView.IsSelected = false;
    }

    private void TimeSliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Skips slider changes raised by the Value setter, to avoid echoing them back, and changes
        // raised before the view is loaded.
        if (_internalSet || !IsLoaded)
        {
            return;
        }

        // Convert.ToInt32 rounds to the nearest whole number, with halves going to even, so 2.5
        // becomes 2.
        ViewModel.SetValueAndValueString(Convert.ToInt32(e.NewValue));
    }

    private void DwellTimeTextBoxBeforeTextChanging(Microsoft.UI.Xaml.Controls.TextBox sender,
        Microsoft.UI.Xaml.Controls.TextBoxBeforeTextChangingEventArgs args)
    {
        // With no view model every edit passes. Otherwise Cancel rejects the new text before the
        // text box shows it.
        if (ViewModel != null && !ViewModel.AllowValueInput(args.NewText))
        {
            args.Cancel = true;
        }
    }
}
