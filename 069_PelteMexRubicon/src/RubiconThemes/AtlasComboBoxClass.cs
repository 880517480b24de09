/*
 * Combo box theme class. At construction it registers one default sub-class, a ThemedComboBox
 * named "Windows Combo Box" with id (SubClass group, 0, 0). That nested type adds nothing beyond
 * its name and id.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Drawing.Effects;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class AtlasComboBoxClass : ThemeComboBoxClass
    {
        public AtlasComboBoxClass(Theme theme) : base(theme, null)
        {
            AddSubClass(new WinComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.SubClass, 0, 0)));//BR16253. Default provided for moved elements.
        }

        private class WinComboBox : ThemedComboBox
        {
            public WinComboBox(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Windows Combo Box", id)
            {
            }
        }
    }
}
