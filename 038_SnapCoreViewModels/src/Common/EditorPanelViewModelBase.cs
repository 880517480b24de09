/*
 * Base for editor panels whose list of enum-valued categories grows and shrinks, holding them in
 * an ObservableCollection and inserting or removing them by value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Snap.Core.ViewModels.Common
{
	public abstract class EditorPanelViewModelBase<T> : PropertyViewModel<EnumItem<T>> where T : Enum
	{
		protected EnumItem<T> _selectedCategory;

		public ObservableCollection<EnumItem<T>> Categories { get; } = new ObservableCollection<EnumItem<T>>();

		protected EditorPanelViewModelBase(object ownerInstance, string propertyName)
			: base(ownerInstance, propertyName)
		{
		}

		protected EditorPanelViewModelBase(object ownerInstance, PropertyInfo propertyInfo)
			: base(ownerInstance, propertyInfo)
		{
		}

		/// <summary>
		/// IndexOf gives -1 when the selected category is null or absent, so the index falls back
		/// to 0.
		/// </summary>
		public int SelectedCategoryIndex => Math.Max(Categories.IndexOf(_selectedCategory), 0);

		/// <summary>
		/// Call once per category in display order with one shared index: it moves past each
		/// category that stays, so a missing one is inserted right after those before it. [A, C]
		/// with A, B and C required becomes [A, B, C].
		/// </summary>
		protected void UpdateCategory(ref int index, T category, bool requiresCategory, Action onSelectedCategoryRemoved)
		{
			var hasCategory = HasCategory(category);
			if (!hasCategory && requiresCategory)
			{
				InsertCategory(index++, category);
			}
			else if (hasCategory && !requiresCategory)
			{
				RemoveCategory(category, onSelectedCategoryRemoved);
			}
			else if (hasCategory && requiresCategory)
			{
				index++;
			}
		}

		protected bool HasCategory(T category)
		{
			return Categories.FirstOrDefault(i => EqualityComparer<T>.Default.Equals(i.Value, category)) != null;
		}

		protected void InsertCategory(int index, T category)
		{
			Categories.Insert(index, new EnumItem<T>(category));
		}

		protected void RemoveCategory(T category, Action onSelectedCategoryRemoved)
		{
			var item = Categories.FirstOrDefault(i => EqualityComparer<T>.Default.Equals(i.Value, category));
			if (item != null)
			{
				Categories.Remove(item);
				if (item.IsSelected)
				{
					onSelectedCategoryRemoved?.Invoke();
				}
			}
		}
	}
}
