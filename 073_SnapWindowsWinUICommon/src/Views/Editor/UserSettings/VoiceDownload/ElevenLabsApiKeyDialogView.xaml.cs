/*
 * Builds a dialog around an ElevenLabsApiKeyDialogViewModel by passing a named style key to the
 * base dialog, loading the XAML and attaching the view model to the DataContextHandler element.
 * The ViewModel property reads the view model back from that element.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Windows.WinUI.Common.Converters;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Text;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public sealed partial class ElevenLabsApiKeyDialogView : SnapDialog
{
    public ElevenLabsApiKeyDialogView(ElevenLabsApiKeyDialogViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        // InitializeComponent must run first, because DataContextHandler is only created when the
        // XAML loads.
        this.InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// Cast each time it is read, so it throws if DataContextHandler's DataContext is later
    /// replaced by an object of another type.
    /// </summary>
    public ElevenLabsApiKeyDialogViewModel ViewModel =>
        (ElevenLabsApiKeyDialogViewModel)DataContextHandler.DataContext;
}
