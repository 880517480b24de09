/*
 * Carries the interaction-region id that maps back to an accessibility item.
 */
namespace Briteza.Access.BasicAccess
{
	public class GazeSelectionRegionEventArgs
	{
		public GazeSelectionRegionEventArgs(int id)
		{
			Id = id;
		}

		public int Id { get; }
	}
}
