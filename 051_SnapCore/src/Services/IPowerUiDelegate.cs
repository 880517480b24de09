using System.Threading.Tasks;

namespace Snap.Core.Services
{
	/// <summary>
	/// IPowerService keeps one delegate in its settable Delegate property, so replacing it replaces
	/// the whole permission policy.
	/// </summary>
	public interface IPowerUiDelegate
	{
		/// <summary>
		/// Called by IPowerService implementations prior to a power action occurring, asking the delegate for permission to perform the given action.
		/// Implementations of this method should return a value indicating whether the delegate will allow the action to proceed.
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		Task<bool> CanDoOperation(PowerOperation action);
	}
}
