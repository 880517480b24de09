/*
 * Provides one shared element instance whose element type is always Transient.
 */
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel.Impl
{
	public class GhostButton : IElement
	{
		public static readonly GhostButton Instance = new GhostButton();

		public ElementType ElementType => ElementType.Transient;
	}
}
