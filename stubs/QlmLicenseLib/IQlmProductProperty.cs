// Stand-in for the QLM licence client (not served): one licensed product property.
namespace QlmLicenseLib
{
    /// <summary>
    /// One property of a licensed product.
    /// </summary>
    public interface IQlmProductProperty
    {
        string ID { get; }
    }
}
