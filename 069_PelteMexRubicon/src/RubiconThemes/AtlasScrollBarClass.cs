/*
 * Scroll bar theme class. At construction it registers one default sub-class, a ThemedScrollBar
 * named "Windows ScrollBar" with id (SubClass group, 0, 0). The nested type adds nothing beyond
 * its name and id.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Drawing.Effects;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasScrollBarClass : ThemeScrollBarClass
    {
        public AtlasScrollBarClass(Theme theme)
            : base(theme, null)
        {
            AddSubClass(new WinScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.SubClass, 0, 0)));//BR16253. Default provided for moved elements.
        }

        private class WinScrollBar : ThemedScrollBar
        {
            public WinScrollBar(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Windows ScrollBar", id)
            {
            }
        }
    }
}
