using System;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// A theme of the app, known by its own id. The app keeps its themes by that id.
    /// </summary>
    public abstract class Theme : ITheme
    {
        protected Theme(Guid uniqueID)
        {
            UniqueID = uniqueID;
        }

        public Guid UniqueID { get; }
    }
}
