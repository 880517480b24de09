using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace CommonRefactor.Base.Threading
{
    /// <summary>
    /// Runs calls on the synchronization context (the UI thread) that was current when it was
    /// made, as the synchronizing object of a timer or other component (the owner). Made where no
    /// context is current, it runs calls on the calling thread.
    /// </summary>
    public class SynchronizationContextInvoke : ISynchronizeInvoke
    {
        private readonly SynchronizationContext _context;

        public SynchronizationContextInvoke(object owner)
        {
            _context = SynchronizationContext.Current;
        }

        public bool InvokeRequired => _context != null && SynchronizationContext.Current != _context;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            TaskCompletionSource<object> completion = new TaskCompletionSource<object>();
            SendOrPostCallback call = _ =>
            {
                try
                {
                    completion.SetResult(method.DynamicInvoke(args));
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            };

            if (InvokeRequired)
                _context.Post(call, null);
            else
                call(null);

            return completion.Task;
        }

        public object EndInvoke(IAsyncResult result)
        {
            return ((Task<object>)result).GetAwaiter().GetResult();
        }

        public object Invoke(Delegate method, object[] args)
        {
            if (!InvokeRequired)
                return method.DynamicInvoke(args);

            object value = null;
            _context.Send(_ => value = method.DynamicInvoke(args), null);
            return value;
        }
    }
}
