/*
 * A view model for choosing a page set's grid size. It offers the page set's preferred sizes, the
 * standard sizes not among them, and a custom rows and columns entry that opens a
 * GridDimensionCustomPickerViewModel as a sub-editor. The chosen size is stored in the base Value,
 * and while Value is null GridDimension falls back to the editor's page set. Rows and Columns each
 * build a new GridDimension from the other, current axis. GetGridInfo is a static helper that
 * computes the cell rectangles for drawing a grid preview.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.Logging;
using Snap.Core.ViewModels.Editor;

using System.Collections.Generic;

using Briteza.DataStructures;
using System.Linq;
using System;

namespace Snap.Core.ViewModels.Common
{
	public class GridDimensionPickerViewModel : LocalizablePropertyViewModel<GridDimension?>, IParentEditorViewModel
	{
		private IEnumerable<GridDimensionInfo> _optimizedGridDimensions;
		private string _optimizedGridSizesTitleLabel;
		private string _standardDimensionsTitleLabel;
		private string _customDimensionTitleLabel;
		private string _rowsTitleLabel;
		private string _columnsTitleLabel;
		private IPageSetEditor _editor;
		private bool _showNavBar = true;
		private MvvmCross.ViewModels.IMvxViewModel _subEditorViewModel;

		public GridDimensionPickerViewModel(
			IPageSetEditor editor,
			object ownerInstance,
			string propertyInfo,
			string titleKey = null,
			string parentTitleKey = null
			)
			:base(ownerInstance, propertyInfo, titleKey, parentTitleKey)
		{
			// Editor is assigned first, and its setter raises GridDimension, Rows and Columns
			// notifications.
			this.Editor = editor;
			// With no editor or page set, or no preferred list, an empty sequence is used, so
			// HasOptimizedGridDimension is false.
			OptimizedGridDimensions = editor?.PageSet?.PreferredGridDimensions ?? Enumerable.Empty<GridDimensionInfo>();
			
			Localize();
		}

		public IEnumerable<GridDimensionInfo> StandardGridDimensions {
			get {
				if (this.OptimizedGridDimensions != null) {
					// Membership uses the Contains equality of GridDimensionInfo. The query is
					// lazy and reflects the preferred list at the time it is enumerated.
					return GridDimensionInfo.StandardGridDimensions
						.Where(info => !this.OptimizedGridDimensions
							.Select(optInfo => optInfo)
							.Contains(info));
				}

				return GridDimensionInfo.StandardGridDimensions;
			} 
		}

		public IEnumerable<GridDimensionInfo> OptimizedGridDimensions {
			get => _optimizedGridDimensions;
			private set {
				if (Equals(_optimizedGridDimensions, value)) {
					return;
				}

				_optimizedGridDimensions = value;
				// StandardGridDimensions and HasOptimizedGridDimension are derived from this list,
				// so they are notified along with it.
				RaisePropertyChanged(() => StandardGridDimensions);
				RaisePropertyChanged(() => HasOptimizedGridDimension);
				RaisePropertyChanged(() => OptimizedGridDimensions);
			} 
		}

		public bool HasOptimizedGridDimension => OptimizedGridDimensions?.Any() == true;
		
		public GridDimension GridDimension {
			// When Value is null this needs a non-null Editor with a non-null PageSet.
			get => Value ??  Editor.PageSet.GridDimension;
			set {
				// Compares against the effective dimension, so assigning the page set's own size
				// while Value is null stores nothing.
				if (EqualityComparer<GridDimension>.Default.Equals(GridDimension, value)) {
					return;
				}

				Value = value;
				RaisePropertyChanged(() => Rows);
				RaisePropertyChanged(() => Columns);
				RaisePropertyChanged(() => GridDimension);
			}
		}

		public int Rows {
			get => GridDimension.Rows;
			set {
				if (Rows == value) {
					return;
				}

				// The constructor takes columns first, then rows: with 3 columns and 4 rows,
				// setting Rows to 5 gives new GridDimension(3, 5).
				this.GridDimension = new GridDimension(Columns, value);
				RaisePropertyChanged(() => Rows);
			}
		}

		public int Columns {
			get => GridDimension.Columns;
			set {
				if (Columns == value) {
					return;
				}

				// Keeps the current row count, so with 3 columns and 4 rows, setting Columns to 6
				// gives new GridDimension(6, 4).
				GridDimension = new GridDimension(value, Rows);
				RaisePropertyChanged(() => Columns);
			}
		}

		public string OptimizedGridSizesTitleLabel {
			get => _optimizedGridSizesTitleLabel;
			private set {
				if (string.Equals(_optimizedGridSizesTitleLabel, value)) {
					return;
				}
				_optimizedGridSizesTitleLabel = value;
				RaisePropertyChanged(() => OptimizedGridSizesTitleLabel);
			}
		}

		public string StandardDimensionsTitleLabel {
			get => _standardDimensionsTitleLabel;
			private set {
				if (string.Equals(_standardDimensionsTitleLabel, value)) {
					return;
				}
				_standardDimensionsTitleLabel = value;
				RaisePropertyChanged(() => StandardDimensionsTitleLabel);
			}
		}

		public string CustomDimensionTitleLabel{
			get => _customDimensionTitleLabel;
			private set {
				if (string.Equals(_customDimensionTitleLabel, value)) {
					return;
				}
				_customDimensionTitleLabel = value;
				RaisePropertyChanged(() => CustomDimensionTitleLabel);
			}
		}
		public string RowsTitleLabel {
			get => _rowsTitleLabel;
			private set {
				if (string.Equals(_rowsTitleLabel, value)){
					return;
				}
				_rowsTitleLabel = value;
				RaisePropertyChanged(() => RowsTitleLabel);
			}
		}
		public string ColumnsTitleLabel {
			get => _columnsTitleLabel;
			private set {
				if (string.Equals(_columnsTitleLabel, value)) {
					return;
				}
				_columnsTitleLabel = value;
				RaisePropertyChanged(() => ColumnsTitleLabel);
			}
		}
		public bool ShowNavBar {
			get => _showNavBar;
			set {
				if(_showNavBar == value) {
					return;
				}
				_showNavBar = value;
				RaisePropertyChanged(() => ShowNavBar);
			}
		}
		public IPageSetEditor Editor {
			get => _editor;
			set {
				if (Equals(_editor, value)) {
					return;
				}
				_editor = value;
				
				// A different editor can change the fallback dimension, so all three dimension
				// properties are announced.
				RaisePropertyChanged(() => GridDimension);
				RaisePropertyChanged(() => Rows);
				RaisePropertyChanged(() => Columns);
				
				RaisePropertyChanged(() => Editor);
			}
		}

		public MvvmCross.ViewModels.IMvxViewModel SubEditorViewModel {
			get => _subEditorViewModel;
			set {
				if (Equals(_subEditorViewModel, value)) {
					return;
				}
				_subEditorViewModel = value;
				RaisePropertyChanged(() => SubEditorViewModel);
			}
		}

		/// <summary>
		/// Fills this picker's section and field labels before the base localization runs.
		/// </summary>
		public override void Localize() {
			OptimizedGridSizesTitleLabel = Strings.OptimizedGridSizesLabel;
			StandardDimensionsTitleLabel = Strings.StandardDimensions;
			CustomDimensionTitleLabel = Strings.CustomDimension;
			RowsTitleLabel = Strings.Rows;
			ColumnsTitleLabel = Strings.Columns;

			base.Localize();
		}

		public void ShowSubEditor(GridDimensionPickerSubEditorType subEditor)
		{
			switch (subEditor)
			{
				case GridDimensionPickerSubEditorType.Rows:
					// The sub-editor binds to this object's Rows property by name. A value picked
					// there goes through the Rows setter here and rebuilds GridDimension. This
					// picker's title key becomes its parent title.
					SubEditorViewModel = new GridDimensionCustomPickerViewModel(
					this.Editor,
					this,
					$"Rows",
					"Rows",
					_titleKey
					);
					return;
				case GridDimensionPickerSubEditorType.Columns:
					// Same as the Rows case but bound to Columns. Any other enum value leaves
					// SubEditorViewModel unchanged.
					SubEditorViewModel = new GridDimensionCustomPickerViewModel(
					this.Editor,
					this,
					$"Columns",
					"Columns",
					_titleKey
					);
					return;

			}
		}

		/// <summary>
		/// Position, size and corner radius of one preview cell. The setters are private, so the
		/// values are fixed once it is built.
		/// </summary>
		public struct GridVisualInfo
		{
			public GridVisualInfo(float x, float y, float width, float height, float cornerRadius)
			{
				X = x;
				Y = y;
				Width = width;
				Height = height;
				CornerRadius = cornerRadius;
			}

			public float X { get; private set; }
			public float Y { get; private set; }
			public float Width { get; private set; }
			public float Height { get; private set; }
			public float CornerRadius { get; private set; }
		}
		/// <summary>
		/// Fits a rows by columns grid into size, with a margin of marginPercentage times a cell
		/// side around each cell. It returns the cells column by column, each column from top to
		/// bottom.
		/// </summary>
		public static List<GridVisualInfo> GetGridInfo(int rows, int columns, BritezaSize size, float marginPercentage)
		{

			var gridInfo = new List<GridVisualInfo>();

			var cellsWithoutMargin = rows;
			var rowsWithoutMargin = columns;
			// The names are crossed: w holds the height and h holds the width, and both are
			// truncated to whole units. Likewise cellsWithMargin holds the row count and
			// rowsWithMargin the column count.
			var w = (int)size.Height;
			var h = (int)size.Width;


			var rowsWithMargin = rowsWithoutMargin;
			var cellsWithMargin = cellsWithoutMargin;

			float cellWidth = 0;
			float cellHeight = 0;
			float cellMargin = 0;

			// Wider grids fill the height first: the height is split into rows cells plus rows
			// margins. Otherwise the width is split into columns cells plus columns margins, and
			// the other side is derived from it.
			if (columns > rows) {//maximize rows
				// Example: 2 rows, 3 columns, size 300 wide by 200 high, margin 0.1. cellHeight =
				// 200 / 2.2 ≈ 90.91, cellWidth = (300 − 0.3 × 90.91) / 3 ≈ 90.91, and cellMargin ≈
				// 9.09.
				cellHeight = w / (marginPercentage * cellsWithMargin + rows);
				cellWidth = (h - (marginPercentage * rowsWithMargin * cellHeight)) / columns;
				cellMargin = marginPercentage * cellHeight;
			} else {
				cellWidth = h / (marginPercentage * rowsWithMargin + columns);
				cellHeight = (w - (marginPercentage * cellsWithMargin * cellWidth)) / rows;
				cellMargin = marginPercentage * cellWidth;
			}

			// The radius is a tenth of the larger cell side, about 9.09 in the example.
			var cornerRadius = (float)Math.Max(cellWidth, cellHeight) / 10;
			var totalWidth = cellWidth * columns + rowsWithMargin * cellMargin;
			var totalHeight = cellHeight * rows + cellsWithMargin * cellMargin;

			//since we know the other one maximizes, we don't need to recalculate it.
			var initalLeft = (h - totalWidth) / 2 + cellMargin / 2;
			// Centres the grid and offsets it by half a margin. In the example both totals equal
			// the full size (300 by 200), so both starts are about 4.55.
			var initalTop = (w - totalHeight) / 2 + cellMargin / 2;

			// Each end bound is the floor of the last cell's far edge. In the example, left takes
			// 4.55, 104.55 and 204.55 (bound 295), and top takes 4.55 and 104.55 (bound 195),
			// giving 6 cells.
			for (var left = initalLeft; left < Math.Floor(initalLeft + totalWidth - cellMargin); left += cellMargin + cellWidth) { //flipped
				for (var top = initalTop; top < Math.Floor(initalTop + totalHeight - cellMargin); top += cellMargin + cellHeight) { //flipped
					gridInfo.Add(new GridVisualInfo(left, top, cellWidth, cellHeight, cornerRadius));
				}
			}
			return gridInfo;
		}

		/// <summary>
		/// Views bound to GridDimension re-read it whenever the base Value changes.
		/// </summary>
		protected override void OnValueChanged() {
			RaisePropertyChanged("GridDimension");

			base.OnValueChanged();
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		protected void OnLocalize() {
			this.Localize();
		}
	}
}
