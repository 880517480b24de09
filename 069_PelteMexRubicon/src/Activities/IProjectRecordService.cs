namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Copies a project of the open activity, with its pages; gives the copy's ID.
    /// </summary>
    public interface IProjectRecordService
    {
        int DuplicateProject(int projectId);
    }
}
