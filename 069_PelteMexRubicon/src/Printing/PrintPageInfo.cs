/*
 * Names one printable page; Id holds the page record's id as text.
 */
namespace PelteMex.Rubicon.Printing
{
    public class PrintPageInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
