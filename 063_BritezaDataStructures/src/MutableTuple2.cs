namespace Briteza.DataStructures
{
    /// <summary>
    /// A tuple whose items can be set, so a query can fill it by column name (Item1, Item2, ...)
    /// and callers can fill it with an object initializer.
    /// </summary>
    public class MutableTuple<T1, T2>
    {
        public T1 Item1 { get; set; }

        public T2 Item2 { get; set; }
    }
}
