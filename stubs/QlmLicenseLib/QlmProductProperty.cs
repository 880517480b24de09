// Stand-in for the QLM licence client (not served): one licensed product property.
namespace QlmLicenseLib
{
    /// <summary>
    /// One property of a licensed product: its ID, value and whether it has expired.
    /// </summary>
    public class QlmProductProperty : IQlmProductProperty
    {
        public string ID { get; set; }

        public object PropValue { get; set; }

        public bool Expired { get; set; }
    }
}
