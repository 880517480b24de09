/*
 * Length of a subscription as a unit and a count; a NumberOfUnits of 3 means three of that unit.
 */
namespace Snap.Core.Services
{
    public readonly struct SubscriptionPeriod
    {
        public SubscriptionPeriod(SubscriptionPeriodUnit unit, int numberOfUnits)
        {
            Unit = unit;
            NumberOfUnits = numberOfUnits;
        }

        public SubscriptionPeriodUnit Unit { get; }
        public int NumberOfUnits { get; }
    }
}
