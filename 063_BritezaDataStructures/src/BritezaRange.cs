/*
 * Immutable generic pair of a location and a length, set once through the constructor.
 */
namespace Briteza.DataStructures
{
    public struct BritezaRange<T>
    {
        public BritezaRange(T location, T length) : this()
        {
            Location = location;
            Length = length;
        }

        public T Location { get; }

        public T Length { get; }
    }
}
