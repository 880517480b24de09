/*
 * Database connection for signal lookup. It runs queries with positional arguments and returns
 * mapped row lists, a single row or a scalar, and it can be closed or disposed. Row types need
 * parameterless constructors.
 */
using System;
using System.Collections.Generic;

namespace Briteza.IrAbstractionComponent.SignalLookup
{
    // ReSharper disable UnusedMethodReturnValue.Global

    public interface IIrSqliteNetConnection : IDisposable
    {
        List<T> Query<T>(string query, params object[] args) where T : new();

        T FindWithQuery<T>(string query, params object[] args) where T : new();

        T ExecuteScalar<T>(string query, params object[] args);

        void Close();
    }
}
