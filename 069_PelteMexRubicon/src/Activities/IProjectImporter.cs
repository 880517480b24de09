namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Brings another activity, or a page file, into the open activity; each gives the ID of what
    /// it added.
    /// </summary>
    public interface IProjectImporter
    {
        int ImportActivity(ActivityImportOptions options);
        int ImportPage(PageImportOptions options);
    }
}
