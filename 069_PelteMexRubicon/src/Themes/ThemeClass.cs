using System.Collections.Generic;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// A theme's look for one kind of control: the parts the control is drawn with and the
	/// subclasses (named looks) registered in it, by group. A class made on a base class reads the
	/// base's parts where it has none of its own.
	/// </summary>
	public abstract class ThemeClass : IThemeClass
	{
		protected Theme _theme;
		protected ThemeClass _baseClass;
		protected List<ThemePart> _partList;
		protected PartCollection _parts;

		/// <summary>
		/// Whether controls of this class accept a style set.
		/// </summary>
		protected bool _supportsStyleSet;

		private readonly Dictionary<ThemeSubClassGroup, SubGroup> _groups = new Dictionary<ThemeSubClassGroup, SubGroup>();

		protected ThemeClass(Theme theme, ThemeClass baseClass)
		{
			_theme = theme;
			_baseClass = baseClass;
			_partList = new List<ThemePart>();
			_parts = new PartCollection(this);
		}

		public Theme Theme { get { return _theme; } }
		public PartCollection Parts { get { return _parts; } }

		/// <summary>
		/// Registers subClass in the group its id names.
		/// </summary>
		protected void AddSubClass(ThemeSubClass subClass)
		{
			if (!_groups.TryGetValue(subClass.Id.Group, out SubGroup group))
			{
				group = new SubGroup(subClass.Id.Group);
				_groups.Add(group.Group, group);
			}
			group.Add(subClass);
		}

		/// <summary>
		/// The first subclass registered under id, or null.
		/// </summary>
		public ThemeSubClass GetSubClass(ThemeSubClassId id)
		{
			return _groups.TryGetValue(id.Group, out SubGroup group) ? group.Find(id) : null;
		}

		//====================================================================
		public class SubGroup
		//====================================================================
		{
			private readonly List<ThemeSubClass> _subClasses = new List<ThemeSubClass>();

			internal SubGroup(ThemeSubClassGroup group)
			{
				Group = group;
			}

			public ThemeSubClassGroup Group { get; }

			internal void Add(ThemeSubClass subClass)
			{
				subClass._owner = this;
				_subClasses.Add(subClass);
			}

			internal ThemeSubClass Find(ThemeSubClassId id)
			{
				return _subClasses.Find(subClass => subClass.Id.Equals(id));
			}
		}

		//====================================================================
		public class PartCollection
		//====================================================================
		{
			private readonly ThemeClass _owner;

			internal PartCollection(ThemeClass owner)
			{
				_owner = owner;
			}

			public int Count { get { return _owner._partList.Count; } }

			/// <summary>
			/// An index outside this class's own parts reads the base class's parts; with no base
			/// class it gives null.
			/// </summary>
			public ThemePart this[int idx]
			{
				get
				{
					if (idx < 0 || idx >= _owner._partList.Count)
						return _owner._baseClass != null ? _owner._baseClass.Parts[idx] : null;
					return _owner._partList[idx];
				}
			}
		}
	}
}
