/*
 * Checks that MainThreadDispatcher keeps the SynchronizationContext that is current when it is
 * built, and sends later work to that context. Each test installs an InlineContext only around the
 * constructor and then restores the previous one. Calls made afterwards from a pool thread can
 * therefore reach that context only through what the dispatcher captured. InlineContext runs
 * posted callbacks at once, as current context, and counts them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Views;
using Snap.Core;
using Snap.Core.ViewModels.Utilities;
using Xunit;

namespace Program.Tests.ViewModels
{
    /// <summary>
    /// The dispatcher the WinUI setup builds and registers as the MvvmCross, Snap.Core.Services and
    /// Snap.Core dispatchers: work from another thread goes to the captured main context.
    /// </summary>
    public class MainThreadDispatcherTests
    {
        [Fact]
        public async Task WorkFromAnotherThread_RunsOnTheCapturedContext()
        {
            var main = new InlineContext();
            IMvxViewDispatcher viewDispatcher;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(main);
            try
            {
                // The constructor runs while main is the current context, and that is the context
                // the test expects the dispatcher to use.
                viewDispatcher = new MainThreadDispatcher();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // Setup.cs registers the same object under the Snap.Core interface with an "as" cast.
            var dispatcher = viewDispatcher as IMainThreadAsyncDispatcher;
            Assert.NotNull(dispatcher);

            bool ranOnMain = false;
            // Task.Run makes the call from a pool thread, and IsOnMainThread is read inside the
            // callback. ranOnMain being true with exactly one Post shows the work went through
            // main.
            await Task.Run(() => dispatcher!.ExecuteOnMainThreadAsync(() => ranOnMain = viewDispatcher.IsOnMainThread));

            Assert.True(ranOnMain);
            Assert.Equal(1, main.Posts);
        }

        [Fact]
        public async Task AsyncWorkFromAnotherThread_IsAwaitedToItsEnd()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            MainThreadDispatcher dispatcher;
            try
            {
                dispatcher = new MainThreadDispatcher();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            var gate = new TaskCompletionSource();
            Task? work = null;
            // The delegate returns gate.Task, which is not yet complete. The work can only end
            // once the gate is set, which shows the returned task waits for the delegate's own
            // task.
            await Task.Run(() => { work = dispatcher.ExecuteOnMainThreadAsync(() => gate.Task); });

            // The null-forgiving operator is safe here because Task.Run has been awaited, so work
            // was assigned.
            Assert.False(work!.IsCompleted);
            gate.SetResult();
            await work;
        }

        /// <summary>
        /// Runs posted work at once, with itself as the current context.
        /// </summary>
        private sealed class InlineContext : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback d, object? state)
            {
                // Posts is counted before the callback, so a callback that throws is still
                // counted.
                Posts++;
                var previous = Current;
                // This context is made current while the callback runs, so code inside it sees
                // main. The previous context is restored even if the callback throws.
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }
}
