/*
 * Lets code post an action to run on the main thread.
 */
using System;

namespace Briteza.Sas
{
    public interface ISasMainThreadDispatcher
    {
        void RunOnMainThread(Action action);
    }
}
