/*
 * Internal contract, visible only inside its assembly because it has no access modifier, for a
 * view with a gettable and settable rectangular Frame.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.Logging;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    interface IFrameView
    {
        BritezaRect Frame { get; set; }
    }
}
