/*
 * Extends IWindowRoot with a read-only SnapWindow property.
 */
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface ISnapWindowRoot : IWindowRoot
    {
        SnapWindow SnapWindow { get; }
    }
}
