namespace PelteMex.Core
{
    /// <summary>
    /// The file extensions of the app's file types, with the leading dot. Projects are ".bpf"
    /// files; the template and gadget extensions are shown nowhere, so they follow that form
    /// (".bpt", ".bpg").
    /// </summary>
    public static class FileExtensionManager
    {
        public static string GetDefaultExtension(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ProjectTemplate:
                    return ".bpt";

                case FileType.Gadget:
                    return ".bpg";

                default:
                    return ".bpf";
            }
        }
    }
}
