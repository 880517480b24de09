/*
 * Builds AtlasStateControlClass on the default theme, takes sub class 0, 0, and draws its parts
 * into ShapeDrawer lists. The test then reads back the shapes each part drew for a given
 * ControlState.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.RubiconThemes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// The theme engine: a themed state control's subclass reads the radio parts from its class,
    /// and each part draws the shapes the Atlas theme gives it for the control's state.
    /// </summary>
    public class ThemeTests
    {
        [Fact]
        public void AtlasRadioButton_DrawsItsPartsForTheState()
        {
            var themeClass = new AtlasStateControlClass(new BmsDfltTheme());
            // The sub class is chosen by group SubClass with both numbers 0.
            ThemeSubClass radio = themeClass.GetSubClass(new ThemeSubClassId(ThemeSubClassGroup.SubClass, 0, 0));
            var rect = new Rectangle(0, 0, 20, 20);

            // ShapeDrawer collects the drawn shapes into the given list, so each draw call can be
            // checked on its own.
            var on = new List<IDrawShape>();
            radio.DrawPart(new ShapeDrawer(on), (int)ThemeStateControlClassPart.AtlasStateRadio, rect, ControlState.on);
            var dot = Assert.IsType<EllipseDrawShape>(Assert.Single(on));
            Assert.Equal(Color.DarkBlue, dot.Fill.Color);

            var off = new List<IDrawShape>();
            radio.DrawPart(new ShapeDrawer(off), (int)ThemeStateControlClassPart.AtlasStateRadio, rect, ControlState.enabled);
            // A radio that is enabled but not on draws no dot at all.
            Assert.Empty(off);

            var frame = new List<IDrawShape>();
            radio.DrawPart(new ShapeDrawer(frame), (int)ThemeStateControlClassPart.AtlasStateRadioFrame, rect, ControlState.on);
            // The frame part draws at least two ellipses: the first has a gray outline, and the
            // second is 16 wide inside the 20-wide rectangle.
            Assert.Equal(Color.Gray, ((EllipseDrawShape)frame[0]).Outline.Color);
            Assert.Equal(16, ((EllipseDrawShape)frame[1]).Rect.Width);
            // The frame part reports a thickness of 10.
            Assert.Equal(10, radio.GetPartDimension((int)ThemeStateControlClassPart.AtlasStateRadioFrame, ThemePartDimension.Thickness));

            var background = new List<IDrawShape>();
            radio.Draw(new ShapeDrawer(background), rect, ControlState.pressed);
            // Drawing the sub class without a part, in the pressed state, gives one
            // transparent-filled rectangle.
            Assert.Equal(Color.Transparent, Assert.IsType<RectDrawShape>(Assert.Single(background)).Fill.Color);
        }
    }
}
