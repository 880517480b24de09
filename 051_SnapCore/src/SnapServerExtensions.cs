/*
 * Tells whether a server value is one of the two production environments.
 */
using Snap.Core.EntityModel;

namespace Snap.Core
{
	public static class SnapServerExtensions
	{
		public static bool UsesProductionLoginServer(this SnapServer snapServer)
		{
			return snapServer == SnapServer.New_Production || snapServer == SnapServer.Old_Production;
		}
	}
}
