namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// PerPage turns the paper to match each page's shape.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape,
        PerPage
    }
}
