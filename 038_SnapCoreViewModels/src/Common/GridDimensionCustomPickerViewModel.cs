/*
 * Picker for one integer grid dimension, bound through the base class to a named property on
 * another object. GridDimensions lists each distinct row count from
 * GridDimensionInfo.GridDimensions, in the order first seen, then keeps only the counts the
 * optional filter accepts.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.ViewModels.Common {
	public class GridDimensionCustomPickerViewModel : LocalizablePropertyViewModel<int>, IEditorViewModel
	{
		private IPageSetEditor _editor;
		private readonly Func<int, bool> _gridDimensionFilter;

		public GridDimensionCustomPickerViewModel(
			IPageSetEditor editor,
			object propertyObject,
			string dimensionPropertyName,
			string titleKey,
			string parentTitleKey,
			Func<int, bool> gridDimensionFilter = null
		)
			:base(propertyObject, dimensionPropertyName, titleKey,parentTitleKey)
		{
			Localize();
			Editor = editor;
			// A null filter becomes one that accepts every count.
			this._gridDimensionFilter = gridDimensionFilter ?? ((dim) => true);
		}

		/// <summary>
		/// Grouping by Rows and taking each group's first entry removes duplicates. The list is
		/// rebuilt on every enumeration, and it uses row counts whichever property the picker is
		/// bound to.
		/// </summary>
		public IEnumerable<int> GridDimensions => GridDimensionInfo.GridDimensions
			.GroupBy(r => r.GridDimension.Rows)
			.Select(grp => grp.First().GridDimension.Rows)
			.Where(dim => _gridDimensionFilter(dim));

		public IPageSetEditor Editor {
			get => _editor;
			set {
				if (Equals(_editor, value)) {
					return;
				}
				_editor = value;
				RaisePropertyChanged(() => Editor);
			}
		}
	}
}
