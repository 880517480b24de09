/*
 * Disposable keyed cache of CanvasBitmap objects; Get takes a string key and an async factory for
 * creating the bitmap.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using System;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface IBitmapCache : IDisposable
    {
        Task<CanvasBitmap> Get(string key, Func<Task<CanvasBitmap>> createFunc);
    }
}
