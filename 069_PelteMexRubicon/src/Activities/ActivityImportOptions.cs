namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Which activity file to bring into the open activity, into which folder, whether its media
    /// get new IDs, and the note kept with the import.
    /// </summary>
    public class ActivityImportOptions
    {
        public string SourcePath { get; set; }
        public int DestinationFolderId { get; set; }
        public bool ReassignMediaIDs { get; set; }
        public string Annotation { get; set; }
    }
}
