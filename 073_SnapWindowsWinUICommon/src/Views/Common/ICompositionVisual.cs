/*
 * Disposable wrapper pairing a composition Visual with a settable rectangular Frame.
 */
using System;
using Microsoft.UI.Composition;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface ICompositionVisual: IDisposable
    {
        Visual Visual { get; }

        BritezaRect Frame { get; set; }
    }

}
