using System;

namespace PelteMex.Themes
{
    /// <summary>
    /// A look for pages and their atoms. The app keeps its themes by UniqueID, so every theme has
    /// its own.
    /// </summary>
    public interface ITheme
    {
        Guid UniqueID { get; }
    }
}
