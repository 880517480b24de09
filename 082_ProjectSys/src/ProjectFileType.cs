namespace ProjectSys
{
    /// <summary>
    /// The kind of project file: a project, a template new projects are made from, or a gadget.
    /// </summary>
    public enum ProjectFileType
    {
        Project,
        ProjectTemplate,
        Gadget
    }
}
