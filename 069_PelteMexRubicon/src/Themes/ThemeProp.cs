using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The drawing properties of a theme subclass or part: background, border, shape and text.
	/// A property not set here takes the attached parent's value, else its default; the current
	/// values are worked out again by UpdateCurVal, which setting a property or attaching does.
	/// </summary>
	public class ThemeProp
	{
		private ThemeProp _parent;
		private Values _own = new Values();
		private Values _cur;

		public ThemeProp(Theme theme, ThemeProp parent)
		{
			Theme = theme;
			_parent = parent;
			UpdateCurVal();
		}

		public Theme Theme { get; }

		public ThemeColorRef BgColor { get { return _cur.BgColor; } set { _own.BgColor = value; UpdateCurVal(); } }
		public ThemeGradient BgGradient { get { return _cur.BgGradient.Value; } set { _own.BgGradient = value; UpdateCurVal(); } }
		public ThemeColorRef BgGradientColor { get { return _cur.BgGradientColor; } set { _own.BgGradientColor = value; UpdateCurVal(); } }
		public ThemeColorRef BorderColor { get { return _cur.BorderColor; } set { _own.BorderColor = value; UpdateCurVal(); } }
		public int BorderWidth { get { return _cur.BorderWidth.Value; } set { _own.BorderWidth = value; UpdateCurVal(); } }
		public ShapeType Shape { get { return _cur.Shape.Value; } set { _own.Shape = value; UpdateCurVal(); } }
		public ThemeColorRef TextColor { get { return _cur.TextColor; } set { _own.TextColor = value; UpdateCurVal(); } }
		public AtomFont Font { get { return _cur.Font; } set { _own.Font = value; UpdateCurVal(); } }

		/// <summary>
		/// Makes prop the parent whose values fill in the ones not set here.
		/// </summary>
		public void Attach(ThemeProp prop)
		{
			_parent = prop;
			UpdateCurVal();
		}

		/// <summary>
		/// Reads the parent's current values, so a parent is updated before the props attached to it.
		/// </summary>
		public void UpdateCurVal()
		{
			_cur = _own.Over(_parent != null ? _parent._cur : Values.Defaults);
		}

		/// <summary>
		/// These values with the ones props sets itself laid over them, as when an atom's own
		/// properties override its theme; a null props gives this property unchanged.
		/// </summary>
		internal ThemeProp With(ThemeProp props)
		{
			if (props == null)
				return this;

			ThemeProp merged = new ThemeProp(Theme, this);
			merged._own = props._own;
			merged.UpdateCurVal();
			return merged;
		}

		/// <summary>
		/// One set of property values; null is not set. Font null is the default font.
		/// </summary>
		private class Values
		{
			public ThemeColorRef BgColor;
			public ThemeGradient? BgGradient;
			public ThemeColorRef BgGradientColor;
			public ThemeColorRef BorderColor;
			public int? BorderWidth;
			public ShapeType? Shape;
			public ThemeColorRef TextColor;
			public AtomFont Font;

			/// <summary>
			/// No fill and no border, a rectangle with black text.
			/// </summary>
			public static readonly Values Defaults = new Values
			{
				BgColor = new ThemeColorRef(),
				BgGradient = ThemeGradient.None,
				BgGradientColor = new ThemeColorRef(),
				BorderColor = new ThemeColorRef(),
				BorderWidth = 0,
				Shape = ShapeType.Rectangle,
				TextColor = Color.Black
			};

			public Values Over(Values under)
			{
				return new Values
				{
					BgColor = BgColor ?? under.BgColor,
					BgGradient = BgGradient ?? under.BgGradient,
					BgGradientColor = BgGradientColor ?? under.BgGradientColor,
					BorderColor = BorderColor ?? under.BorderColor,
					BorderWidth = BorderWidth ?? under.BorderWidth,
					Shape = Shape ?? under.Shape,
					TextColor = TextColor ?? under.TextColor,
					Font = Font ?? under.Font
				};
			}
		}
	}
}
