using System;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// A connection owner whose connections are opened by the given function.
    /// </summary>
    public sealed class ConcreteConnectionOwner<TConnection> : ConnectionOwner<TConnection>
        where TConnection : class
    {
        private readonly Func<TConnection> _openConnection;

        public ConcreteConnectionOwner(Func<TConnection> openConnection)
        {
            _openConnection = openConnection ?? throw new ArgumentNullException(nameof(openConnection));
        }

        protected override TConnection OpenConnection()
        {
            return _openConnection();
        }
    }
}
