/*
 * Carries a region id; only code in this assembly can reassign Id.
 */
namespace Snap.Core.Services
{
    public sealed class RegionEventArgs
    {
        public RegionEventArgs(int id)
        {
            Id = id;
        }

        public int Id { get; internal set; }
    }
}
