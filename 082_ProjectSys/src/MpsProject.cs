namespace ProjectSys
{
    /// <summary>
    /// One project of a project store, known by its name.
    /// </summary>
    public class MpsProject
    {
        public string Name { get; set; }
    }
}
