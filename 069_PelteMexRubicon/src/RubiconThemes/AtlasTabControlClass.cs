/*
 * Tab control theme class. It registers one default sub-class, "Windows Tab Control", with id
 * (SubClass group, 2, 0). Its middle id value is 2, while the other Atlas classes here use 0.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasTabControlClass : ThemeTabControlClass
    {
        public AtlasTabControlClass(Theme theme) : base(theme, null)
        {
            AddSubClass(new WinTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.SubClass, 2, 0)));//BR16253. Default provided for moved elements.
        }

        private class WinTabControl : ThemedTabControl
        {
            public WinTabControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Windows Tab Control", id)
            {
            }
        }
    }
}
