/*
 * Exposes an owner's DataContextHandler together with a HandleNewDataContext method that
 * implementers supply.
 */
namespace Snap.Windows.WinUI.Common;

public interface IDataContextHandlerOwner
{
    DataContextHandler DataContextHandler { get; }
    void HandleNewDataContext();
}
