/*
 * Lets SAS code run an action through the application's main-thread dispatcher, which is resolved
 * from CoreIoc once at construction. Each request is made under a lock with the calling thread's
 * SynchronizationContext temporarily cleared.
 */
using System;
using System.Threading;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.Sas;

namespace Snap.Core.Tts
{
    public class SnapSasMainThreadDispatcher : ISasMainThreadDispatcher
    {
        private IMainThreadDispatcher _mainThreadDispatcher;
        private readonly object _syncLock = new object();

        public SnapSasMainThreadDispatcher()
        {
            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
        }
        
        /// <summary>
        /// The implementation of this should block until the provided <see cref="Action"/>
        /// is run on the Main Thread.
        /// </summary>
        /// <param name="action"></param>
        public void RunOnMainThread(Action action)
        {
            // The lock serialises callers, so only one thread at a time clears and restores its
            // context around a dispatch.
            lock (_syncLock)
            {
                var originalCtx = SynchronizationContext.Current;
                // The current context is cleared for the duration of the dispatch request. The
                // finally block restores the caller's context even if RequestMainThreadAction
                // throws.
                SynchronizationContext.SetSynchronizationContext(null);

                try
                {
                    _mainThreadDispatcher.RequestMainThreadAction(action);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(originalCtx);
                }
            }
        }
    }
}
