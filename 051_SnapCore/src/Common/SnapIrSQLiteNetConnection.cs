/*
 * Implements the IR signal-lookup connection with no behavior: Close and Dispose do nothing, and
 * every query returns default, so lists come back null and scalars zero or null.
 */
using System.Collections.Generic;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Core.Common
{
  public class SnapIrSqliteNetConnection : IIrSqliteNetConnection
  {
    public void Close()
    {
    }

    public void Dispose()
    {
    }

    public T ExecuteScalar<T>(string query, params object[] args)
    {
      return default;
    }

    public T FindWithQuery<T>(string query, params object[] args) where T : new()
    {
      return default;
    }

    public List<T> Query<T>(string query, params object[] args) where T : new()
    {
      return default;
    }
  }
}
