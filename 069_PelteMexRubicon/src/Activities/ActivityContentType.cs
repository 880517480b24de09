namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// What an activity is made for: use on screen or printing; NotSet when its project does not
    /// say.
    /// </summary>
    public enum ActivityContentType
    {
        NotSet,
        Onscreen,
        Print
    }
}
