/*
 * Adapts the app's progress callbacks to the TTS library's interfaces by wrapping either a plain
 * or a typed callback. Each notification is posted to the main thread through
 * IMainThreadDispatcher rather than run on the caller's thread. Each public constructor sets one
 * of WrappedCallback or WrappedTCallback, and the methods use whichever is set. The non-generic
 * subclass fixes T to int for plain callbacks, and the extension methods build either form.
 */
using System;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public static class ITtsOperationProgressCallbackExtensions
    {
        public static ITtsOperationProgressCallback ToTtsProgressCallback(this IOperationProgressCallback wrappedCallback)
        {
            return new SnapTtsOperationProgressCallbackWrapper(wrappedCallback);
        }

        public static ITtsOperationProgressCallback<T> ToTtsProgressCallbackT<T>(this IOperationProgressCallback<T> wrappedTCallback)
        {
            return new SnapTtsOperationProgressCallbackWrapper<T>(wrappedTCallback);
        }
    }
     
    public class SnapTtsOperationProgressCallbackWrapper<T> : ITtsOperationProgressCallback, ITtsOperationProgressCallback<T>
    {
        private readonly IMainThreadDispatcher _dispatcher;
        /// <summary>
        /// Only WrappedCallback is set; WrappedTCallback stays null.
        /// </summary>
        public SnapTtsOperationProgressCallbackWrapper(IOperationProgressCallback wrappedCallback) : this()
        {
            WrappedCallback = wrappedCallback;
        }

        public SnapTtsOperationProgressCallbackWrapper(IOperationProgressCallback<T> wrappedTCallback) : this()
        {
            WrappedTCallback = wrappedTCallback;
        }

        /// <summary>
        /// Runs first through this(), so the CoreIoc container must already provide a dispatcher
        /// before any wrapper is built.
        /// </summary>
        private SnapTtsOperationProgressCallbackWrapper()
        {
            _dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
        }

        public IOperationProgressCallback WrappedCallback { get; }

        public IOperationProgressCallback<T> WrappedTCallback { get; }

        /// <summary>
        /// The plain callback's ratio wins when present; otherwise the typed callback's is used.
        /// </summary>
        public float ProgressFrequencyRatio => WrappedCallback?.ProgressFrequencyRatio ?? WrappedTCallback.ProgressFrequencyRatio;

        public void OnProgressChanged(long unitsReceived, long totalUnits)
        {
            // The arguments are captured by the closure and delivered later, on the main thread.
            _dispatcher.RequestMainThreadAction(() =>
            {
                if (WrappedCallback != null)
                {
                    WrappedCallback.OnProgressChanged(unitsReceived, totalUnits);
                    return;
                }

                WrappedTCallback.OnProgressChanged(unitsReceived, totalUnits);
            });
        }

        public void OnOperationCompleted(bool wasCancelled, System.Exception error)
        {
            _dispatcher.RequestMainThreadAction(() =>
            {
                // Only the plain callback hears this overload; a wrapper around a typed callback
                // gets nothing from it.
                WrappedCallback?.OnOperationCompleted(wasCancelled, error);
            });
        }

        public void OnOperationCompleted(bool wasCancelled, System.Exception error, T returnObject)
        {
            _dispatcher.RequestMainThreadAction(() => 
            { 
                // Only the typed callback hears this overload, together with the result object.
                WrappedTCallback?.OnOperationCompleted(wasCancelled, error, returnObject);
            });
        }
    }

    /// <summary>
    /// Fixes T to int so plain callbacks need no type argument.
    /// </summary>
    public class SnapTtsOperationProgressCallbackWrapper : SnapTtsOperationProgressCallbackWrapper<int>
    {
        public SnapTtsOperationProgressCallbackWrapper(IOperationProgressCallback wrappedCallback) : base(wrappedCallback)
        {
        }
    }
}
