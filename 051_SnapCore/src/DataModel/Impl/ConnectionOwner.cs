using System;
using System.Threading;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// Owns one database connection, opened on first use by <see cref="OpenConnection"/> and kept
    /// open until it is closed (ExecuteClosed) or the owner is disposed. Operations run one at a
    /// time; a thread may nest them. While a closed scope is held, operations of other threads wait
    /// until it is disposed (from any thread).
    /// </summary>
    public abstract class ConnectionOwner<TConnection> : IConnectionOwner<TConnection>, IDisposable
        where TConnection : class
    {
        private readonly object _connectionLock = new object();
        private TConnection _connection;
        private int _closedScopes;
        private int _closingThreadId;
        private bool _disposed;

        /// <summary>
        /// Creates a new, open connection to the owned database.
        /// </summary>
        protected abstract TConnection OpenConnection();

        public TResult Execute<TResult>(Func<TConnection, TResult> operation)
        {
            lock (_connectionLock)
            {
                return operation(GetConnection());
            }
        }

        public void Execute(Action<TConnection> operation)
        {
            lock (_connectionLock)
            {
                operation(GetConnection());
            }
        }

        /// <summary>
        /// Closes the connection and runs the operation while it is closed (e.g. to copy or replace
        /// the database file); the next Execute opens a new connection.
        /// </summary>
        public TResult ExecuteClosed<TResult>(Func<TResult> operation)
        {
            using (ExecuteClosed())
            {
                return operation();
            }
        }

        public void ExecuteClosed(Action operation)
        {
            using (ExecuteClosed())
            {
                operation();
            }
        }

        /// <summary>
        /// Closes the connection and keeps it closed for other threads until the result is disposed.
        /// </summary>
        public IDisposable ExecuteClosed()
        {
            lock (_connectionLock)
            {
                WaitWhileClosedByOtherThread();
                CloseConnection();
                _closedScopes++;
                _closingThreadId = Environment.CurrentManagedThreadId;
            }

            return new ClosedScope(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_connectionLock)
                {
                    CloseConnection();
                    _disposed = true;
                }
            }
        }

        private TConnection GetConnection()
        {
            WaitWhileClosedByOtherThread();
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            return _connection ?? (_connection = OpenConnection());
        }

        /// <summary>
        /// Called holding the lock; waits (releasing it) until no other thread keeps the connection closed.
        /// </summary>
        private void WaitWhileClosedByOtherThread()
        {
            while (_closedScopes > 0 && _closingThreadId != Environment.CurrentManagedThreadId)
            {
                Monitor.Wait(_connectionLock);
            }
        }

        private void CloseConnection()
        {
            var connection = _connection;
            _connection = null;
            (connection as IDisposable)?.Dispose();
        }

        private void EndClosedScope()
        {
            lock (_connectionLock)
            {
                _closedScopes--;
                Monitor.PulseAll(_connectionLock);
            }
        }

        private sealed class ClosedScope : IDisposable
        {
            private ConnectionOwner<TConnection> _owner;

            public ClosedScope(ConnectionOwner<TConnection> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _owner, null)?.EndClosedScope();
            }
        }
    }
}
