// Stand-in for a built-in Atlas theme (the theme data is not in the first commit): it differs from the others only in its id.
using System;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The theme of the system pages. Built-in theme in its plainest form: its own id; the
    /// product's theme data is not part of this build, so the built-in themes differ only in their
    /// ids.
    /// </summary>
    public class SystemPagesTheme : Theme
    {
        public SystemPagesTheme()
            : base(new Guid("df06309f-90b4-4baa-9062-b5e0956b64b9"))
        {
        }

        /// <summary>
        /// Made on the theme it is based on; the built-in themes are based on none (null), so
        /// the argument is not kept.
        /// </summary>
        public SystemPagesTheme(Theme baseTheme)
            : this()
        {
        }
    }
}
