using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

/// <summary>
/// The print wizard's notice that more pages are chosen than the warning threshold.
/// </summary>
public sealed partial class PagePrintingWarningView : WizardPageBase
{
    public PagePrintingWarningView() => InitializeComponent();

    public PagePrintingWarningViewModel ViewModel => (PagePrintingWarningViewModel)DataContext;
}
