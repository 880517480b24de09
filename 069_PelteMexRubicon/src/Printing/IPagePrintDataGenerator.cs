namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Makes the print data of one page, by the page's id.
    /// </summary>
    public interface IPagePrintDataGenerator
    {
        PrintPageRenderData PrintPage(string pageId);
    }
}
