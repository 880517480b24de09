// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The default theme; the app falls back to it for an unknown theme id. Built-in theme in its
    /// plainest form: its own id; the product's theme data is not part of this build, so the
    /// built-in themes differ only in their ids.
    /// </summary>
    public class BmsDfltTheme : Theme
    {
        public BmsDfltTheme()
            : base(new Guid("95f42e83-d669-49dd-9ce1-bc04a6361c08"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public BmsDfltTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
