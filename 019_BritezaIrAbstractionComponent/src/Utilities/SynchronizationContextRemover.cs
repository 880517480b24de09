/*
 * Awaiting an instance continues the calling method with no SynchronizationContext set, so later
 * awaits in that method do not post back to it. If no context is present, the await completes at
 * once. Otherwise OnCompleted runs the continuation inline with the context cleared and restores
 * the previous context afterwards.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

#pragma warning disable SA1649 // File name should match first type name
    internal class SynchronizationContextRemover : INotifyCompletion {
#pragma warning restore SA1649 // File name should match first type name
        public bool IsCompleted {
            get { return SynchronizationContext.Current == null; }
        }

        public void OnCompleted(Action continuation) {
            var prevContext = SynchronizationContext.Current;
            try {
                SynchronizationContext.SetSynchronizationContext(null);
                continuation();
            } finally {
                SynchronizationContext.SetSynchronizationContext(prevContext);
            }
        }

        public SynchronizationContextRemover GetAwaiter() {
            return this;
        }

        public void GetResult() { }
    }
}
