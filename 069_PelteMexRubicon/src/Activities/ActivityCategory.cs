namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// A category an activity is filed under, with its sub-category ("Math\Fractions"); the
    /// sub-category is null when there is none.
    /// </summary>
    public class ActivityCategory
    {
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }
}
