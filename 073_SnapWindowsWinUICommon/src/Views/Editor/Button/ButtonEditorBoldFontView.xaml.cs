using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

/// <summary>
///     Displays the font setting dialog to change the bold font to be used in the button.
///     If checked, the label font will be used for the bold setting.
/// </summary>
public sealed partial class ButtonEditorBoldFontView : EditorPage
{
    public ButtonEditorBoldFontView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The XAML x:Bind paths read this cast, so a DataContext of any other type throws
    /// InvalidCastException here.
    /// </summary>
    public ButtonEditorBoldFontViewModel ViewModel => (ButtonEditorBoldFontViewModel)DataContext;
}
