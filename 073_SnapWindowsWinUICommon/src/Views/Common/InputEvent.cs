/*
 * Internal enum naming three pointer input stages: press, move and release. With no explicit
 * values they run from zero, with PointerPressed first.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.Utilities;
using System.Collections.Concurrent;
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    using Snap.Core.Logging;
    using Briteza.DataStructures;

    enum InputEvent
    {
        PointerPressed,
        PointerMoved,
        PointerReleased
    }
}
