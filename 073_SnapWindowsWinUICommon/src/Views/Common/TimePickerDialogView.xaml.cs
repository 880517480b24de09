/*
 * A dialog view for picking a time. The view model becomes its DataContext once the XAML is
 * loaded. The hour, minute and second choices come from static arrays on the view model type.
 */
using WinRT;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Snap.Core.ViewModels.ModalWindows;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class TimePickerDialogView
{
    public TimePickerDialogView(TimePickerDialogViewModel viewModel) : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    public int[] HoursList => TimePickerDialogViewModel.HoursList;
    public int[] MinutesList => TimePickerDialogViewModel.MinutesList;
    public int[] SecondsList => TimePickerDialogViewModel.SecondsList;

    /// <summary>
    /// This is null whenever DataContext holds anything other than a TimePickerDialogViewModel.
    /// </summary>
    public TimePickerDialogViewModel? ViewModel => DataContext as TimePickerDialogViewModel;
}
