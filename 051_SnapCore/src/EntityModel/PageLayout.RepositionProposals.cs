using System;
using System.ComponentModel;
using System.Collections.Generic;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using System.Linq;


namespace Snap.Core.EntityModel
{
	public partial class PageLayout : IPersistable, INotifyPropertyChanged
	{
		/// <summary>
		/// Validates a same-size swap and returns the cursor, marked Invalid on refusal. The move
		/// lists are built only when the factory is invoked, from the grid as it is at that time.
		/// </summary>
		private GridCursorPosition ProposeRepositionOperation_Swap (GridPosition itemPosition, GridCursorPosition destination, string operationDescriptionKey, out Func<IEditOperation> operationFactory)
		{
			operationFactory = null;
			SpanningGridCollection<ElementPlacement> gridCollection = GetGridCollection ();
			ElementPlacement dragElementPlacement = gridCollection.Get (itemPosition);
			if (dragElementPlacement?.Element == null) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			if (destination.GridPosition.Equals (itemPosition)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			GridSpan dragSpan = dragElementPlacement.GridSpan;
			if (!dragSpan.Equals (destination.GridSpan)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			GridRect destinationGridRect = new GridRect (destination.GridPosition, destination.GridSpan);
			int destinationScreenIndex;
			// The destination rect must resolve to a single screen through GetScreen.
			if (!GetScreen (destinationGridRect, out destinationScreenIndex)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			HashSet<GridPosition> occupiedDestinationPositions = new HashSet<GridPosition> ();
			foreach (GridPosition destinationPosition in destinationGridRect) {
				GridPosition existingItemPosition;
				// Every destination cell must report an occupying item. A cell with no item
				// refuses the swap.
				if (!gridCollection.GetPositionOfOccupyingItem (destinationPosition, out existingItemPosition)) {
					destination.GridInsertionType = GridInsertionType.Invalid;
					return destination;
				}
				if (existingItemPosition.Equals (itemPosition)) {
					continue;
				}
				// Together with the check below, every item under the destination, apart from the
				// dragged one, must lie wholly inside the destination rect.
				if (!destinationGridRect.Contains (existingItemPosition)) {
					destination.GridInsertionType = GridInsertionType.Invalid;
					return destination;
				}
				occupiedDestinationPositions.Add (existingItemPosition);
			}
			foreach (ElementPlacement ep in occupiedDestinationPositions.Select (gp => gridCollection.Get (gp))) {
				if (!new GridRect (ep.GridPosition, ep.GridSpan).All (gp => destinationGridRect.Contains (gp))) {
					destination.GridInsertionType = GridInsertionType.Invalid;
					return destination;
				}
			}

			if (PageLayoutSetting.UseButtonNavigation) {
				// Screen 0 is never checked for an up button. On any later screen, covering that
				// cell is refused.
				if (destinationScreenIndex != 0 && destinationGridRect.Contains (UpButtonPosition (destinationScreenIndex))) {
					destination.GridInsertionType = GridInsertionType.Invalid;
					return destination;
				}
				GridPosition downButtonPosition = DownButtonPosition (destinationScreenIndex);
				if (destinationGridRect.Contains (downButtonPosition)) {
					ElementPlacement destinationBottomRightPosition = gridCollection.Get (downButtonPosition);
					int originScreenIdx;
					// The origin must also resolve to one screen before the screen indices can be
					// compared.
					if (!GetScreen (new GridRect(dragElementPlacement.GridPosition, dragElementPlacement.GridSpan), out originScreenIdx)) {
						destination.GridInsertionType = GridInsertionType.Invalid;
						return destination;
					}
					if (destinationBottomRightPosition != null && destinationBottomRightPosition.Element.Equals (ScrollingButton.ScrollDownButton)) {
						if (!dragElementPlacement.Visible | originScreenIdx <= destinationScreenIndex) {
							// Parking an invisible or an existing item on or past the lower-right corner of the destination
							// screen would require adding a phantom page to the destination screen.
							destination.GridInsertionType = GridInsertionType.Invalid;
							return destination;
						} else if (occupiedDestinationPositions.Select (gp => gridCollection.Get (gp)).Where (ep => ep.Element is ElementReference && ep.Visible).Any ()) {
							// Until this page has some empty space, there are no update actions we will undertake: we would 
							// not be able to move this item.
							destination.GridInsertionType = GridInsertionType.Invalid;
							return destination;
						}
						// This holds the first row of the screen after the destination. With 4
						// rows per screen and destination screen 1 it is 8.
						int destinationNextScreenIndex = (destinationScreenIndex + 1) * PageLayoutSetting.GridDimension.Rows;
						// Scans every full-width row from that row to TotalRows for visible
						// references other than the dragged one.
						if (gridCollection.GetIterator (new GridPosition (0, destinationNextScreenIndex), new GridDimension (PageLayoutSetting.GridDimension.Columns, gridCollection.TotalRows - destinationNextScreenIndex), true, true).Any (ep => ep.Element is ElementReference && ep.Visible && !ep.Equals (dragElementPlacement))) {
							// Moving this item onto the destination screen would have adverse consequences, so we disable the drop operation
							destination.GridInsertionType = GridInsertionType.Invalid;
							return destination;
						}
					} else if (originScreenIdx > destinationScreenIndex) {
						// Dragging any element from a screen index higher than the destination screen index would put
						// an element on the destination screen, in effect adding a phantom page to the destination screen.
						// In case of page layout with can-scroll-down, we do not allow this; we force users to drag
						// elements from any screen index greater than the destination screen into an empty spot on the
						// destination screen until the cascade has been resolved, and then move the items from the
						// destination screen to the screen they are supposed to be on.
						if (occupiedDestinationPositions.Select (gp => gridCollection.Get (gp)).Where (ep => ep.Element is ElementReference && ep.Visible).Any ()) {
							destination.GridInsertionType = GridInsertionType.Invalid;
							return destination;
						}
					}
				}
			}
			operationFactory = () => {

				int colOffSet = destination.GridPosition.Column - itemPosition.Column;
				int rowOffSet = destination.GridPosition.Row - itemPosition.Row;
				GridRect srcRect = new GridRect (itemPosition, destination.GridSpan);
				GridRect dstRect = new GridRect (destination.GridPosition, destination.GridSpan);

				List<GridPosition> displaceItemPositions = null;
				List<GridPosition> replacementPositions = null;

				if (destination.GridInsertionType == GridInsertionType.Swap) {
					GridRect dstOverlapRect = GridRect.Intersection (srcRect, dstRect);
					if (dstOverlapRect.IsEmpty) {
						displaceItemPositions = gridCollection.IntersectingItemPositions (dstRect).ToList ();
						replacementPositions = displaceItemPositions.Select (gp => new GridPosition (gp.Column - colOffSet, gp.Row - rowOffSet)).ToList ();
					} else {
						// An element spanning the drag source and destination has been involved in the move operation,
						// requiring up to two trailer displacements.

						// Location of rectangle occupied by the element sitting on the absent portion of the destination grid rect
						GridRect horizontalTrailer = (rowOffSet > 0) ?
							new GridRect (dstRect.GridPosition.Column, dstRect.GridPosition.Row + dstRect.GridSpan.RowSpan - rowOffSet, dstRect.GridSpan.ColumnSpan, rowOffSet) :
							new GridRect (dstRect.GridPosition.Column, dstRect.GridPosition.Row, dstRect.GridSpan.ColumnSpan, -rowOffSet);

						// Location of rectangle occupied by the element sitting on the absent portion of the destination grid rect
						GridRect verticalTrailer = (colOffSet > 0) ?
							new GridRect (dstRect.GridPosition.Column + dstRect.GridSpan.ColumnSpan - colOffSet, dstRect.GridPosition.Row, colOffSet, dstRect.GridSpan.RowSpan) :
							new GridRect (dstRect.GridPosition.Column, dstRect.GridPosition.Row, -colOffSet, dstRect.GridSpan.RowSpan);

						GridRect hTVOverlapRect = GridRect.Intersection (horizontalTrailer, verticalTrailer);
						int displaceHRectColOffset = -colOffSet;
						int displaceHRectRowOffset = (rowOffSet > 0) ? -dstRect.GridSpan.RowSpan : dstRect.GridSpan.RowSpan;
						int displaceVRectColOffset = (colOffSet > 0) ? -dstRect.GridSpan.ColumnSpan : dstRect.GridSpan.ColumnSpan;
						int displaceVRectRowOffset = -rowOffSet;

						// Both trailers lie inside dstRect, and each spans its full width or
						// height, so they only miss each other when one offset is zero.
						if (hTVOverlapRect.IsEmpty) {
							// At most one trailer is non-empty, so we displace it without resolving any conflict.
							if (horizontalTrailer.IsEmpty) {
								displaceItemPositions = gridCollection.IntersectingItemPositions (verticalTrailer).ToList ();
								replacementPositions = displaceItemPositions.Select (gp => new GridPosition (gp.Column + displaceVRectColOffset, gp.Row + displaceVRectRowOffset)).ToList ();
							} else {
								displaceItemPositions = gridCollection.IntersectingItemPositions (horizontalTrailer).ToList ();
								replacementPositions = displaceItemPositions.Select (gp => new GridPosition (gp.Column + displaceHRectColOffset, gp.Row + displaceHRectRowOffset)).ToList ();
							}
						} else {
							// We have two conflicting rectangles (up to two at a time) which we resolve by moving
							// back the self-containing rectangle.
							bool swapOccurred;
							bool reverseSwap;
							if (gridCollection.IsSelfContained (hTVOverlapRect)) {
								// On equal areas the horizontal trailer wins.
								reverseSwap = (horizontalTrailer.GridSpan.Area >= verticalTrailer.GridSpan.Area);
								swapOccurred = false;
							} else if (gridCollection.IsSelfContained (horizontalTrailer)) {
								reverseSwap = true;
								swapOccurred = false;
							} else if (gridCollection.IsSelfContained (verticalTrailer)) {
								reverseSwap = false;
								swapOccurred = false;
							} else {
								swapOccurred = true;
								reverseSwap = false;
							}

							if (swapOccurred) {
								// The mirror maps each item within the bounding box of source and
								// destination: an item's left edge goes to txCol minus its right
								// edge. With destination column 2, column span 3 and colOffSet 1,
								// the source starts at column 1, txCol is 6, and a one-column item
								// at column 4 lands at column 1.
								int txCol = 2 * dstRect.GridPosition.Column + dstRect.GridSpan.ColumnSpan - colOffSet;
								int txRow = 2 * dstRect.GridPosition.Row + dstRect.GridSpan.RowSpan - rowOffSet;


								Func<GridPosition, GridPosition> transformGridPosition = gp => {
									GridSpan spn = gridCollection.Get (gp).GridSpan;
									return new GridPosition (txCol - gp.Column - spn.ColumnSpan, txRow - gp.Row - spn.RowSpan);
								};
								// The dragged item is left out here because it is appended last
								// with its own target.
								displaceItemPositions = gridCollection.IntersectingItemPositions (dstRect).Where(gp => !gp.Equals (itemPosition)).ToList ();
								replacementPositions = displaceItemPositions.Select (transformGridPosition).ToList ();
							} else {
								Func<GridRect, GridPosition> vtrailerForHRect = (gr) => { return gr.GridPosition; };

								if (reverseSwap) {
									List<GridPosition> drectItemPositions = gridCollection.IntersectingItemPositions (horizontalTrailer).ToList ();

									List<GridPosition> vtrailerItemPositions = gridCollection.IntersectingItemPositions (verticalTrailer)
										.Select (gp => new GridRect (gp, gridCollection.Get (gp).GridSpan))
										.Where (gr => gr.All (gp => !hTVOverlapRect.Contains (gp))).Select (vtrailerForHRect).ToList ();
									IEnumerable<GridPosition> drectReplacementPositions = drectItemPositions.Select (
										gp => new GridPosition (gp.Column + displaceHRectColOffset, gp.Row + displaceHRectRowOffset)
										);

									IEnumerable<GridPosition> vtrailerReplacementPositions = vtrailerItemPositions.Select (
										gp => new GridPosition (
												gp.Column + displaceVRectColOffset,
												gp.Row + displaceVRectRowOffset + rowOffSet
											)
										);

									displaceItemPositions = drectItemPositions.Concat (vtrailerItemPositions).ToList ();
									replacementPositions = drectReplacementPositions.Concat (vtrailerReplacementPositions).ToList ();
								} else {
									
									List<GridPosition> vrectItemPositions = gridCollection.IntersectingItemPositions (horizontalTrailer)
										.Select (gp => new GridRect (gp, gridCollection.Get (gp).GridSpan))
										.Where (gr => gr.All (gp => !hTVOverlapRect.Contains (gp))).Select (vtrailerForHRect).ToList ();
									List<GridPosition> vtrailerItemPositions = gridCollection.IntersectingItemPositions (verticalTrailer).ToList ();

									IEnumerable<GridPosition> vrectReplacementPositions = vrectItemPositions.Select (
										gp => new GridPosition (gp.Column + displaceHRectColOffset + colOffSet, gp.Row + displaceHRectRowOffset)
										);

									IEnumerable<GridPosition> vtrailerReplacementPositions = vtrailerItemPositions.Select (
											gp => new GridPosition (
												gp.Column + displaceVRectColOffset,
												gp.Row + displaceVRectRowOffset
											)
										);
									displaceItemPositions = vrectItemPositions.Concat (vtrailerItemPositions).ToList ();
									replacementPositions = vrectReplacementPositions.Concat (vtrailerReplacementPositions).ToList ();
								}
							}
						}
					}
				}

				// Index i of displaceItemPositions pairs with index i of replacementPositions. The
				// dragged item always goes last.
				displaceItemPositions.Add(itemPosition);
				replacementPositions.Add(destination.GridPosition);

				ElementPlacementMoveOperation baseOperation = new ElementPlacementMoveOperation (this, displaceItemPositions, replacementPositions, itemPosition, operationDescriptionKey);

				if (PageLayoutSetting.UseButtonNavigation) {
					foreach (GridPosition position in displaceItemPositions) {
						// Only the first scroll-down button found adds a ghost placement at its
						// current cell. The ghost is listed ahead of the move in the batch.
						if (gridCollection.Get (position).Element == ScrollingButton.ScrollDownButton) {
							AddElementPlacementOperation ghostOperation = new AddElementPlacementOperation (
								this,
								FactoryGhostButtonElementPlacement (position, GhostButton.Instance),
								string.Empty);

							return new PageLayoutBatchEditOperation (this, new List<IEditOperation> () {
								ghostOperation,	baseOperation }, operationDescriptionKey);
						}
					}
				}

				return baseOperation;
			};
			return destination;
		}



		/// <summary>
		/// Moves the dragged item to the destination column and row. Items between the source and
		/// the destination column in the source's rows shift horizontally by the source's column
		/// span. Items in the destination column between the two rows shift vertically by its row
		/// span.
		/// </summary>
		private GridCursorPosition ProposeRepositionOperation_BeforeRowInsert (
			GridPosition itemPosition,
			GridCursorPosition destination,
			string operationDescriptionKey,
			out Func<IEditOperation> operationFactory)
		{
			operationFactory = null;
			SpanningGridCollection<ElementPlacement> gridCollection = GetGridCollection ();
			ElementPlacement dragElementPlacement = gridCollection.Get (itemPosition);
			if (dragElementPlacement?.Element == null) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			// Compare gridspans to prucdent user enabling of shift operation
			if (!dragElementPlacement.GridSpan.Equals (destination.GridSpan)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}

			int columnOffset;
			int rowOffset;
			GridRect displacingRect;
			GridRect verticalDisplacingRect;
			GridPosition displacedGridPosition;
			GridRect displacedGridRect;
			int displacedScreenIndex;
			if (dragElementPlacement.GridPosition.Column > destination.GridPosition.Column) {
				columnOffset = dragElementPlacement.GridSpan.ColumnSpan;

				displacingRect = new GridRect (
					destination.GridPosition.Column,
					dragElementPlacement.GridPosition.Row,
					dragElementPlacement.GridPosition.Column - destination.GridPosition.Column,
					dragElementPlacement.GridSpan.RowSpan);
				// Check if destination is on the row upwards of the source or if it is downwards of the source
				if (destination.GridPosition.Row > dragElementPlacement.GridPosition.Row) {
					// Example: a 1x1 source at (5,2) and a destination at (1,4). Items in columns
					// 1 to 4 of row 2 shift right by 1. Row 3 of column 1 shifts up by 1, and the
					// source lands at (1,3).
					rowOffset = -dragElementPlacement.GridSpan.RowSpan;
					int emptyRemainingRowsCount = destination.GridPosition.Row -
						(dragElementPlacement.GridPosition.Row + dragElementPlacement.GridSpan.RowSpan);
					// We cannot create an element placement beyond the row bounds of grid collection.
					if (emptyRemainingRowsCount < 0) {
						destination.GridInsertionType = GridInsertionType.Invalid;
						return destination;
					} else {
						verticalDisplacingRect = new GridRect (
							destination.GridPosition.Column,
							dragElementPlacement.GridPosition.Row + dragElementPlacement.GridSpan.RowSpan,
							dragElementPlacement.GridSpan.ColumnSpan,
							emptyRemainingRowsCount);

					}
					displacedGridPosition = new GridPosition (destination.GridPosition.Column,
						destination.GridPosition.Row - dragElementPlacement.GridSpan.RowSpan);
				} else {
					// When the destination is on the source's row, this rect has no height, so
					// nothing shifts vertically.
					rowOffset = dragElementPlacement.GridSpan.RowSpan;
					verticalDisplacingRect = new GridRect (
						destination.GridPosition.Column,
						destination.GridPosition.Row,
						dragElementPlacement.GridSpan.ColumnSpan,
						dragElementPlacement.GridPosition.Row - destination.GridPosition.Row);
					displacedGridPosition = destination.GridPosition;
				}

			} else {
				columnOffset = -dragElementPlacement.GridSpan.ColumnSpan;

				displacingRect = new GridRect (
					dragElementPlacement.GridPosition.Column + dragElementPlacement.GridSpan.ColumnSpan,
					dragElementPlacement.GridPosition.Row,
					destination.GridPosition.Column - dragElementPlacement.GridPosition.Column,
					dragElementPlacement.GridSpan.RowSpan);
				// Check if destination is on the row upwards of the source or if it is downwards of the source
				if (destination.GridPosition.Row > dragElementPlacement.GridPosition.Row) {
					rowOffset = -dragElementPlacement.GridSpan.RowSpan;
					int emptyRemainingRowsCount = destination.GridPosition.Row -
						(dragElementPlacement.GridPosition.Row + dragElementPlacement.GridSpan.RowSpan);
					// We cannot create an element placement beyond the row bounds of grid collection.
					if (emptyRemainingRowsCount < 0) {
						destination.GridInsertionType = GridInsertionType.Invalid;
						return destination;
					} else {
						verticalDisplacingRect = new GridRect (
							destination.GridPosition.Column,
							dragElementPlacement.GridPosition.Row + dragElementPlacement.GridSpan.RowSpan,
							dragElementPlacement.GridSpan.ColumnSpan,
							emptyRemainingRowsCount);

					}
					displacedGridPosition = new GridPosition (destination.GridPosition.Column,
						destination.GridPosition.Row - dragElementPlacement.GridSpan.RowSpan);
				} else {
					rowOffset = dragElementPlacement.GridSpan.RowSpan;
					verticalDisplacingRect = new GridRect (
						destination.GridPosition.Column,
						destination.GridPosition.Row,
						dragElementPlacement.GridSpan.ColumnSpan,
						dragElementPlacement.GridPosition.Row - destination.GridPosition.Row);
					displacedGridPosition = destination.GridPosition;
				}
			}
			// A target equal to the current position would move nothing.
			if (displacedGridPosition.Equals (dragElementPlacement.GridPosition)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			displacedGridRect = new GridRect (displacedGridPosition, dragElementPlacement.GridSpan);
			// GetScreen also ensures we get empty remaining rows when determining rowOffset.
			if (!GetScreen (displacedGridRect, out displacedScreenIndex)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			if (PageLayoutSetting.UseButtonNavigation) {
				// Any scrolling button under the target rect refuses the drop, whether it is up or
				// down.
				if (gridCollection.IntersectingItemPositions (displacedGridRect)
					.Where (gp => gridCollection.Get (gp).Element is ScrollingButton)
					.Any ()
				) {
					// There would be no space to drop scroll buttons so the displacement option is proscribed.
					destination.GridInsertionType = GridInsertionType.Invalid;
					return destination;
				} 
			}


			// Compute offsets caused by the conflict of item placement in the displacing grid rect
			IReadOnlyList<GridPosition> cgp0;
			IReadOnlyList<GridPosition> rgp0;
			// The shift helper returns matched from/to lists. A false return refuses the drop.
			if (!ComputeHorizontalGridRectShift (displacingRect, columnOffset, out cgp0, out rgp0)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}

			// Compute offsets caused by the conflict of item placement in the vertically displaced grid rect
			IReadOnlyList<GridPosition> cgp1;
			IReadOnlyList<GridPosition> rgp1;
			if (!ComputeVerticalGridRectShift (verticalDisplacingRect, rowOffset, out cgp1, out rgp1)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}

			// From and to lists pair by index, with the dragged item first here. Both are computed
			// at proposal time and captured by the factory.
			List<GridPosition> fromPositions = new List<GridPosition> () { dragElementPlacement.GridPosition };
			fromPositions.AddRange (cgp0);
			fromPositions.AddRange (cgp1);

			List<GridPosition> toPositions = new List<GridPosition> () { displacedGridPosition };
			toPositions.AddRange (rgp0);
			toPositions.AddRange (rgp1);
			operationFactory = () => {
				return new ElementPlacementMoveOperation (
					this, fromPositions, toPositions, itemPosition, operationDescriptionKey);
			};
			return destination;

		}

		/// <summary>
		/// Moves the dragged item along its own row. Items between the source and the destination
		/// column shift by the source's column span toward the cell it vacates.
		/// </summary>
		private GridCursorPosition ProposeRepositionOperation_RowSpannedBeforeColumnInsert (
			GridPosition itemPosition,
			GridCursorPosition destination,
			string operationDescriptionKey,
			out Func<IEditOperation> operationFactory)
		{
			operationFactory = null;
			SpanningGridCollection<ElementPlacement> gridCollection = GetGridCollection ();
			int columnsInRow = PageLayoutSetting.GridDimension.Columns;
			ElementPlacement dragElementPlacement = gridCollection.Get (itemPosition);
			if (dragElementPlacement?.Element == null) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			// Compare gridspans to prucdent user enabling of shift operation
			if (!dragElementPlacement.GridSpan.Equals (destination.GridSpan)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			// Only moves within the source's row are handled here.
			if (dragElementPlacement.GridPosition.Row != destination.GridPosition.Row) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}

			int columnOffset;
			GridPosition displacedGridPosition;
			GridRect displacingRect;
			if (dragElementPlacement.GridPosition.Column < destination.GridPosition.Column) {
				/*
				 *  RowSpanned HShift Case
				 *  
				 *			  + -------------------------------+	
				 *  S ------> |__Source__|  |__Destinatio__|    |
				 *            + -------------------------------+  
				 *  S means a proposed shift.
				 *  
				 *	+ is the boundary of Elementplacement being horizontally shifted: The drag source
				 *	
				 *  columnOffset = - source.column_span
				 *  displacedGridPosition = destination.column - source.column_span, destination.row
				 */
				columnOffset = -dragElementPlacement.GridSpan.ColumnSpan;
				// Example: a source at column 1 with span 2 and a destination at column 6. Columns
				// 3 to 5 shift left by 2, and the source lands at column 4.
				displacedGridPosition = new GridPosition (
					destination.GridPosition.Column - dragElementPlacement.GridSpan.ColumnSpan,
					destination.GridPosition.Row);
				displacingRect = new GridRect (
					dragElementPlacement.GridPosition.Column + dragElementPlacement.GridSpan.ColumnSpan,
					dragElementPlacement.GridPosition.Row,
					destination.GridPosition.Column - (dragElementPlacement.GridPosition.Column + dragElementPlacement.GridSpan.ColumnSpan),
					dragElementPlacement.GridSpan.RowSpan);
			} else {
				/*
				 *  RowSpanned HShift Case
				 *  
				 *            +  -------------------------------+
				 *  S ------> |__Destinatio__|  |__Source__|    |
				 *            + -------------------------------+  
				 *  S means a proposed shift.
				 *  
				 *	+ is the boundary of Elementplacement being horizontally shifted: The drag source
				 *	
				 *  columnOffset = source.column_span
				 *  displacedGridPosition= destination.column, destination.row 
				 */
				columnOffset = dragElementPlacement.GridSpan.ColumnSpan;
				displacedGridPosition = destination.GridPosition;
				displacingRect = new GridRect (
					destination.GridPosition.Column,
					dragElementPlacement.GridPosition.Row,
					dragElementPlacement.GridPosition.Column - destination.GridPosition.Column,
					dragElementPlacement.GridSpan.RowSpan);
			}
			// This catches a destination equal to the source column. It also catches a destination
			// right at the source's right edge, where the displacing rect has zero width.
			if (displacedGridPosition.Equals (dragElementPlacement.GridPosition)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}


			GridRect displacedGridRect = new GridRect (displacedGridPosition, dragElementPlacement.GridSpan);

			int displacedScreenIndex;
			if (!GetScreen (displacedGridRect, out displacedScreenIndex)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}
			if (PageLayoutSetting.UseButtonNavigation) {
				if (gridCollection.IntersectingItemPositions (displacedGridRect)
					.Where (gp => gridCollection.Get (gp).Element is ScrollingButton)
					.Any ()
					) {
					// There would be no space to drop scroll buttons so the displacement option is proscribed.
					destination.GridInsertionType = GridInsertionType.Invalid;
					return destination;
				} 
			}


			// Compute offsets caused by the conflict of item placement in the displacing grid rect
			IReadOnlyList<GridPosition> cgp0;
			IReadOnlyList<GridPosition> rgp0;
			if (!ComputeHorizontalGridRectShift (displacingRect, columnOffset, out cgp0, out rgp0)) {
				destination.GridInsertionType = GridInsertionType.Invalid;
				return destination;
			}

			// Shifted items come first and the dragged item last, pairing by index with
			// toPositions.
			List<GridPosition> fromPositions = new List<GridPosition> (cgp0);
			fromPositions.Add (dragElementPlacement.GridPosition);

			List<GridPosition> toPositions = new List<GridPosition> (rgp0);
			toPositions.Add (displacedGridPosition);
			operationFactory = () => {
				return new ElementPlacementMoveOperation (
					this, fromPositions, toPositions, itemPosition, operationDescriptionKey);
			};
			return destination;
		}
	}

}
