/*
 * Pairs a page id with its measured print size.
 */
namespace PelteMex.Rubicon.Printing
{
    public class AtomSizeInfo
    {
        public string Id { get; set; }
        public PrintSize Size { get; set; }
    }
}
