using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// One drawn piece of a themed control, of a theme class or one of its subclasses. By default
	/// it draws its property's shape and text, and reserves its border width as its thickness.
	/// </summary>
	public class ThemePart : IThemePart
	{
		protected ThemeClass _class;
		protected string _name;
		protected ThemeProp _prop;

		public ThemePart(ThemeSubClass subClass, string name)
			: this(subClass.Class, name)
		{
		}

		public ThemePart(ThemeClass themeClass, string name)
		{
			_class = themeClass;
			_name = name;
			_prop = new ThemeProp(_class != null ? _class.Theme : null, null);
		}

		public string Name { get { return _name; } }

		internal void UpdateCurVal()
		{
			_prop.UpdateCurVal();
		}

		public virtual void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
		{
			ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
		}

		public virtual void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props,
			ControlState state, string text)
		{
			ThemeHelper.DrawText(drawer, rect, IThemeHelper.GetTextFormatting(_prop.Theme, _prop, props), text);
		}

		public virtual int GetPartThickness()
		{
			return _prop.BorderWidth;
		}

		public int GetDimension(ThemePartDimension dim)
		{
			switch (dim)
			{
				case ThemePartDimension.Thickness:
					return GetPartThickness();
				default:
					return 0;
			}
		}
	}
}
