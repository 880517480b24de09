/*
 * Reports the app id as the name of the running app package.
 */
using System.Resources;
using Windows.ApplicationModel;

using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

internal sealed class WinUiAppInfoProvider : IAppInfoProvider
{
    public string AppId { get; } = Package.Current.Id.Name;
}
