/*
 * Owns a TConnection and runs caller delegates with it through Execute, or without it through
 * ExecuteClosed, one overload of which returns an IDisposable instead of taking a delegate.
 */
using System;

namespace Snap.Core.DataModel
{
    public interface IConnectionOwner<TConnection> : IDisposable where TConnection : class
    {
        TResult Execute<TResult>(Func<TConnection, TResult> operation);

        void Execute(Action<TConnection> operation);

        TResult ExecuteClosed<TResult>(Func<TResult> operation);

        void ExecuteClosed(Action operation);

        IDisposable ExecuteClosed();
    }
}
