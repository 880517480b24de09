/*
 * Infinite is 0, so One to Four take the values 1 to 4, matching their counts.
 */
namespace Briteza.Access.BasicAccess
{
    public enum ScanPasses
    {
        Infinite,
        One,
        Two,
        Three,
        Four,
    }
}
