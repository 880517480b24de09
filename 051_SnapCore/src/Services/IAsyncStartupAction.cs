using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Work run once when the program has started; all registered actions run side by side.
    /// </summary>
    public interface IAsyncStartupAction
    {
        Task DoActionAsync();
    }
}
