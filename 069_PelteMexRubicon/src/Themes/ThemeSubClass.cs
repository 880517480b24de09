/*
 * An abstract base for one named theme subclass. It holds its owning theme class and theme, its
 * own ThemeProp and a list of parts. Drawing, text, rectangle, formatting and clipping calls go to
 * ThemeHelper with this subclass's property set plus an optional caller-supplied one. The shorter
 * overloads fill in null props and ControlState.Normal. Part lookups go through
 * ThemePartCollection, whose indexer falls back to the owning class's parts for an index outside
 * the local list. UpdateCurVal refreshes the property set first and then each local part.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;

using PelteMex.Themes;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;

//============================================================================
namespace PelteMex.Rubicon.Themes
//============================================================================
{
	//========================================================================
	public abstract class ThemeSubClass : IThemeSubClass
	//========================================================================
	{
		#region Private Members

		internal ThemeClass.SubGroup _owner;

		protected Theme _theme;
		protected ThemeClass _class;
		protected string _name;
		protected ThemeSubClassId _id;
		/// <summary>
		/// The subclass's own property set, built in the constructor over the theme. AttachProp
		/// links more properties into it, and every drawing helper gets it along with the caller's
		/// props.
		/// </summary>
		protected ThemeProp _prop;

		/// <summary>
		/// The backing list that _parts wraps by reference, so parts added here show up through
		/// Parts.
		/// </summary>
		protected List<ThemePart> _partList;
		protected ThemePartCollection _parts;

		#endregion

		#region IThemeSubClass Accessors

		ITheme IThemeSubClass.Theme { get { return _theme; } }
		IThemeClass IThemeSubClass.Class { get { return _class; } }
		IThemePartCollection IThemeSubClass.Parts { get { return _parts; } }
		
		#endregion

		#region Public Accessors

		public ThemeSubClassId Id { get { return _id; } }
		public string Name { get { return _name; } }
		public Theme Theme { get { return _theme; } }
		public ThemeClass Class { get { return _class; } }
		public ThemePartCollection Parts { get { return _parts; } }

		public virtual bool UsesPartsToDraw { get { return false; } }
		#endregion

		#region Constructors

		/// <summary>
		/// A derived class cannot call this, so every instance goes through the public constructor.
		/// </summary>
		private ThemeSubClass() { }

		/// <summary>
		/// A null themeClass is allowed and leaves _theme null. The property set and the part
		/// collection are still created.
		/// </summary>
		public ThemeSubClass(ThemeClass themeClass, string name, ThemeSubClassId id)
		{
			_class = themeClass;
			_theme = _class != null ? _class.Theme : null;
			_name = name;
			_id = id;
			_prop = new ThemeProp(_theme, null);
			_partList = new List<ThemePart>();
			_parts = new ThemePartCollection(this, _partList);
		}

		#endregion Constructors


		#region Theme Prop Accessors

		public void AttachProp(ThemeProp prop) { _prop.Attach(prop); }

		#endregion


		#region ThemeUpdate Implementation

		/// <summary>
		/// Refreshes the subclass's property set before its parts, in list order, and skips null
		/// slots.
		/// </summary>
		internal void UpdateCurVal()
		{
			_prop.UpdateCurVal();

			for (int i = 0; i < _partList.Count; ++i)
				_partList[i]?.UpdateCurVal();
		}

		#endregion	//	ThemeUpdate Implementation


		#region Drawing

		public void Draw(ShapeDrawer drawer, Rectangle rect)
		{ Draw(drawer, rect, null, ControlState.Normal); }
		public void Draw(ShapeDrawer drawer, Rectangle rect, ControlState state)
		{ Draw(drawer, rect, null, state); }
		/// <summary>
		/// The override point for whole-shape drawing. The two overloads above come here with null
		/// props and the Normal state.
		/// </summary>
		public virtual void Draw(ShapeDrawer drawer, Rectangle rect,
			ThemeProp props, ControlState state)
		{ ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state); }
		public virtual void DrawPreview(ShapeDrawer drawer, Rectangle rect,
			ThemeProp props, ControlState state)
		{ ThemeHelper.DrawThemeShapePreview(drawer, rect, _prop, props, state); }


		public void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect)
		{ DrawPart(drawer, partIdx, rect, null, ControlState.Normal); }
		public void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect,
			ControlState state)
		{ DrawPart(drawer, partIdx, rect, null, state); }
		/// <summary>
		/// Gets the part through Parts, so an out-of-range index is looked up in the owning class.
		/// A null part is drawn as ThemeHelper's unknown shape.
		/// </summary>
		public virtual void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect,
			ThemeProp props, ControlState state)
		{
			ThemePart part = Parts[partIdx];
			if (part == null)
				ThemeHelper.DrawUnknownShape(drawer, rect);
			else
				part.Draw(drawer, rect, props, state);
		}

		public void DrawText(ShapeDrawer drawer, Rectangle rect, string text)
		{ DrawText(drawer, rect, ControlState.Normal, text); }
		public void DrawText(ShapeDrawer drawer, Rectangle rect, ControlState state,
			string text)
		{ DrawText(drawer, rect, null, state, text); }
		/// <summary>
		/// The base version ignores props and state.
		/// </summary>
		public virtual void DrawText(ShapeDrawer drawer, Rectangle rect,
			ThemeProp props, ControlState state, string text)
		{ ThemeHelper.DrawDefaultText(drawer, rect, text); }

		/// <summary>
		/// Draws nothing in the base class.
		/// </summary>
		public virtual void DrawLine(ShapeDrawer drawer,
			Point p1, Point p2, ThemeProp props, ControlState state)
		{
		}


		public void DrawPartText(ShapeDrawer drawer, int partIdx, Rectangle rect,
			string text)
		{ DrawPartText(drawer, partIdx, rect, null, ControlState.Normal, text); }
		public void DrawPartText(ShapeDrawer drawer, int partIdx, Rectangle rect,
			ControlState state, string text)
		{ DrawPartText(drawer, partIdx, rect, null, state, text); }
		/// <summary>
		/// A null part falls back to default text drawing, with no part styling.
		/// </summary>
		public virtual void DrawPartText(ShapeDrawer drawer, int partIdx,
			Rectangle rect, ThemeProp props, ControlState state, string text)
		{
			ThemePart part = Parts[partIdx];
			if (part == null)
				ThemeHelper.DrawDefaultText(drawer, rect, text);
			else
				part.DrawText(drawer, rect, props, state, text);
		}

		#endregion


		#region	Rects and Text Metrics

		public virtual Rectangle GetRect(ThemeRect rectType,
			Rectangle rect, ThemeProp props) {
			return ThemeHelper.GetRect(rectType, rect, _prop, props);
		}

		public virtual TextFormatting GetTextFormatting(ThemeProp props) {
			return IThemeHelper.GetTextFormatting(_theme, _prop, props);
		}

		/// <summary>
		/// Gives 0 when no part is found for the index.
		/// </summary>
		public virtual int GetPartDimension(int partIdx, ThemePartDimension dim)
		{
			IThemePart part = Parts[partIdx];
			if (part == null)
				return 0;
			return part.GetDimension(dim);
		}

		#endregion


		#region Clipping

		public virtual bool SetClientClipping(AtomDC dc, AtomMatrix transform,
			Size clipSize, int clipMargin, ThemeClipContent clipContent, ThemeProp props)
		{
			return ThemeHelper.SetClientClipping(dc, transform, clipSize, clipMargin,
				clipContent, _prop, props);
		}

		#endregion


		#region ThemePartCollection Class

		//====================================================================
		public class ThemePartCollection : IThemePartCollection
		//====================================================================
		{
			private ThemeSubClass _owner;
			protected List<ThemePart> _list;

			private ThemePartCollection(ThemeSubClass owner) { _owner = owner; }
			internal ThemePartCollection(ThemeSubClass owner, List<ThemePart> list)
				: this(owner)
			{ _list = list; }

			/// <summary>
			/// Counts only the local list. Indexes that the indexer resolves through the class are
			/// not counted, and enumeration likewise covers only local parts.
			/// </summary>
			public int Count { get { return _list.Count; } }
			public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

			/// <summary>
			/// Indexes inside the local list read from it. Any other index goes to the owning
			/// class's Parts. For example, with two local parts, index 2 or -1 is looked up in
			/// _class.Parts.
			/// </summary>
			public ThemePart this[int idx]
			{
				get
				{
					if (idx < 0 || idx >= _list.Count)
						return _owner._class.Parts[idx];
					return _list[idx];
				}
			}

			IThemePart IThemePartCollection.this[int idx]
			{
				get { return this[idx]; }
			}
		}

		#endregion
	}
	//========================================================================
}
//============================================================================
