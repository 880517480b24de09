/*
 * Exposes the async secondary display and an availability-change event.
 */
namespace Snap.Core.Services
{
    public interface ISecondaryDisplayService
    {
        ISnapSecondaryDisplayAsync Display { get; }

        event SecondaryDisplayAvailabilityChanged AvailabilityChanged;
    }
}
