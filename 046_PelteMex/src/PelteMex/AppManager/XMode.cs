using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The window modes CultureBoss names when it picks the search language: a window in Author
    /// (Design) mode searches in the current language, one in Search (Use) mode in the search
    /// language.
    /// </summary>
    public static class XMode
    {
        public const ApplicationMode Search = ApplicationMode.Use;
        public const ApplicationMode Author = ApplicationMode.Design;
    }
}
