// Stand-in for the QLM licence client (not served): the product properties read from a receipt.
using System.Collections.Generic;

namespace QlmLicenseLib
{
    /// <summary>
    /// The properties of the licensed products.
    /// </summary>
    public class QlmProductProperties
    {
        public List<IQlmProductProperty> Properties { get; } = new List<IQlmProductProperty>();
    }
}
