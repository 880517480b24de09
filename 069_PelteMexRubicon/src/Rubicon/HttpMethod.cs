/*
 * The HTTP methods a script can name; only Get exists.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public enum HttpMethod
    {
        Get
    }
}
