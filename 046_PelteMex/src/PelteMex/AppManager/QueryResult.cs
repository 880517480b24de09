namespace PelteMex.AppManager
{
    /// <summary>
    /// How the user closed a query: with a choice, or cancelled.
    /// </summary>
    public enum QueryResult
    {
        Ok,
        Cancel
    }
}
