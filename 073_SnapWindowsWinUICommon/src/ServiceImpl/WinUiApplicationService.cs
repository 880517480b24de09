/*
 * Closes the app by calling the WinUI application's Exit, and always reports that closing is
 * allowed.
 */
using Microsoft.UI.Xaml;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiApplicationService : IApplicationService
{
    public bool CanCloseApplcation => true;
    public void CloseApplication()
    {
        Application.Current.Exit();
    }
}
