/*
 * Carries the scale, paper and preview sizes, orientation and scaling mode handed to print data
 * generation.
 */
namespace PelteMex.Rubicon.Printing
{
    public class PagePrintOptions
    {
        public float PrintScale { get; set; }
        public PrintSize PaperSize { get; set; }
        public PrintSize PreviewSize { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public PrintPageScaling PrintPageScaling { get; set; }
    }
}
