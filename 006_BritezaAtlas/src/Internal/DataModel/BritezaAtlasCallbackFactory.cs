/*
 * Wraps every Rubicon callback shape in one BritezaAtlasActionCallback<T> that runs the delegate
 * and records that it ran.
 */
using PelteMex.Rubicon.Rubicon;
using System;
using System.Threading.Tasks;

namespace Briteza.Atlas.Internal.DataModel
{
    /// <summary>
    /// Every overload becomes a BritezaAtlasActionCallback. Returned values and tasks are
    /// discarded, and tasks are not awaited.
    /// </summary>
    internal class BritezaAtlasCallbackFactory : IRubiconCallbackFactory
    {
        public IRubiconCallback Create<T>(Action<T> action) => new BritezaAtlasActionCallback<T>(action);
        /// <summary>
        /// Parameterless delegates go through the object overloads, so the callback takes an object
        /// argument and ignores it.
        /// </summary>
        public IRubiconCallback Create(Func<Task> action) => Create<object>(_ => action());
        public IRubiconCallback Create<TReturn>(Func<TReturn> action) => Create<object, TReturn>(obj => action());
        public IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action) => Create<object, TReturn>(obj => action());
        public IRubiconCallback Create<T>(Func<T, Task> action) => new BritezaAtlasActionCallback<T>(o => action(o));
        public IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action) => new BritezaAtlasActionCallback<T>(o => action(o));

        public IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action) => new BritezaAtlasActionCallback<T>(o => action(o));
    }

    internal class BritezaAtlasActionCallback<T> : IRubiconCallback
    {
        private readonly Action<T> _action;

        public BritezaAtlasActionCallback(Action<T> action)
        {
            _action = action;
        }

        /// <summary>
        /// WasInvoked is set only after the action returns, so it stays false if the action throws;
        /// for task-returning delegates it marks that the task was started, not finished.
        /// </summary>
        public void Invoke(T obj)
        {
            _action?.Invoke(obj);
            WasInvoked = true;
        }

        /// <summary>
        /// Also becomes true when the action was null.
        /// </summary>
        public bool WasInvoked { get; private set; }
    }
}
