/*
 * Wraps a nested IEditOperation that changes element placements in a page layout, and adds
 * view-side effects around it. These effects are selecting or deselecting the affected placements
 * in the editor and passing grid positions to a callback that makes them visible. ExecuteAndInvert
 * alternates between a forward step (Do the first time, Redo afterwards) and Undo. Affected
 * positions come from a caller-supplied function and are computed lazily on first access, then
 * cached. Each subclass chooses whether to select before or after running the nested operation, so
 * the cache reflects the layout at the right moment.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.ViewModels
{
	public abstract class ViewModelElementPlacementsOperation :  IEditOperation
	{
		protected ViewModelElementPlacementsOperation( IEditOperation nestedOperation,
		    PageLayout affectedPageLayout, Func<IEnumerable<GridPosition>> elementPlacementPositionsFunc, 
            IPageSetEditor editor, Action<PageLayout, IEnumerable<GridPosition>> makeElementPlacementsVisibleAction)
			
		{
			NestedOperation = nestedOperation;
			AffectedPageLayout = affectedPageLayout;
            _affectedElementPlacementPositionsFunc = elementPlacementPositionsFunc;
            this.Editor = editor;
			MakeElementPlacementsVisibleAction = makeElementPlacementsVisibleAction;
		}

		/// <summary>
		/// Reading either this or AffectedGridPositions computes and caches both lists, so their
		/// content reflects the layout at the moment of that first read.
		/// </summary>
		protected IReadOnlyList<GridPosition> AffectedElementPlacementPositions
		{
			get
			{
				if (_affectedElementPlacementPositions == null)
					ComputeAffectedPositions();
				return _affectedElementPlacementPositions;
			}
		}

	   

        protected IReadOnlyList<GridPosition> AffectedGridPositions
		{
			get
			{
				if (_affectedGridPositions == null)
					ComputeAffectedPositions();
				return _affectedGridPositions;
			}
		}

        /// <summary>
        /// Description, persistence and combining are all delegated to the nested operation.
        /// </summary>
        public string DescriptionKey => NestedOperation.DescriptionKey;

        protected abstract void Do();

        public void Persist()
        {
            NestedOperation.Persist();
        }
        protected abstract void Redo();

        /// <summary>
        /// Trace: first call has _done and _executed false, so Do runs and both become true; the
        /// second call runs Undo and _done becomes false; the third call runs Redo and _done
        /// becomes true again.
        /// </summary>
        public void ExecuteAndInvert()
		{
			if (!_done)
			{
				if (!_executed)
				{
					Do();
					_executed = true;
				}
				else
					Redo();
			}
			else
				Undo();
			_done = !_done;
		}

		protected abstract void Undo();

        public virtual bool TryCombine(IEditOperation with, bool simulate=false)
        {
            // The other operation may be of any subclass; whether the two combine is decided
            // entirely by the nested operations.
            var that = with as ViewModelElementPlacementsOperation;
            if (that == null)
                return false;
            return NestedOperation.TryCombine(that.NestedOperation, simulate);
        }

        void ComputeAffectedPositions()
        {
            // A null function or a null result gives an empty list rather than failing.
            _affectedElementPlacementPositions = _affectedElementPlacementPositionsFunc?.Invoke()?.ToList() ?? new List<GridPosition>();
            // Expands each placement position into every cell of the GridRect of the placement
            // found there, so a placement covering several cells contributes all of them.
            _affectedGridPositions = _affectedElementPlacementPositions.SelectMany(gp =>
            (IEnumerable<GridPosition>)AffectedPageLayout.ElementPlacements.Get(gp).GridRect).ToList();
        }

        /// <summary>
        /// Default takes the cells from each placement's own GridRect; the sort subclass overrides
        /// this to locate placements in the layout instead.
        /// </summary>
        protected virtual IEnumerable<GridPosition> GetAffectedElementPlacementsCurrentGridPositions(HashSet<ElementPlacement> affectedElementPlacements) =>
            affectedElementPlacements.SelectMany(ep => ep.GridRect);		
       
        protected void SelectAffectedElementPlacements(bool? deselectOthers = default, IReadOnlyList<GridPosition> affectedGridPositions = null)
		{
            // The fallback is evaluated before the Editor check, so calling this method fills the
            // position cache even when there is no editor.
            var agp = affectedGridPositions ?? AffectedGridPositions;
            if (Editor == null)
                return;

            if (Editor.PageSet.Mode == PageSetMode.VocabPlannerEdit)
                // Can't select in this mode.
                return;

			// Positions that hold no placement yield null and are dropped.
			var result = AffectedPageLayout.ElementPlacements.Get(agp).Where(ep => ep != null).ToList();
			if (result.Count == 0)
                return;

            // Computed before multiple selection may be switched on below. Trace: with
            // deselectOthers left null, multiple selection off and three placements found,
            // deselect is true, multiple selection is turned on, the old selection is cleared and
            // all three are selected.
            var deselect = deselectOthers ?? !Editor.MultipleSelectionEnabled;

            // Enabling multiple selections as a side effect.  Remember to use DeselectAffectedElementPlacements
            // to revert.
            if (result.Count > 1 && !Editor.MultipleSelectionEnabled)
            {
                Editor.MultipleSelectionEnabled = true;
                // The flag records that this operation turned the setting on, so
                // DeselectAffectedElementPlacements only reverts a change it made.
                _didEnableMultipleSelections = true;
            }
            
            // If the selection already matches exactly, nothing further changes, although multiple
            // selection may already have been enabled above.
            if (new HashSet<ISelectable>(result).SetEquals(Editor.Selection))
                return;

            if (deselect && Editor.Selection.Count != 0)
                Editor.ClearSelection();
            
            foreach (var ep in result)
				Editor.Select(ep);
		}

	    protected void DeselectAffectedElementPlacements()
	    {
            if (Editor == null)
                return;
            // Always uses the cached AffectedGridPositions; there is no override list as in
            // selection.
            var result = AffectedPageLayout.ElementPlacements.Get(AffectedGridPositions).Where(ep => ep != null).ToList();
            if (result.Count == 0)
				return;
            foreach (var ep in result)
                Editor.Deselect(ep);

            // If we enabled multiple selections in our Do, revert here.
            if (_didEnableMultipleSelections)
            {
                Editor.MultipleSelectionEnabled = false;
                _didEnableMultipleSelections = false;
            }
        }

    	protected readonly PageLayout AffectedPageLayout;

        protected readonly IPageSetEditor Editor;
        protected readonly Action<PageLayout, IEnumerable<GridPosition>> MakeElementPlacementsVisibleAction;
        protected readonly IEditOperation NestedOperation;

        IReadOnlyList<GridPosition> _affectedElementPlacementPositions;
		Func<IEnumerable<GridPosition>> _affectedElementPlacementPositionsFunc;
		IReadOnlyList<GridPosition> _affectedGridPositions;
		/// <summary>
		/// Set only by SelectAffectedElementPlacements and cleared when deselection reverts the
		/// setting.
		/// </summary>
		bool _didEnableMultipleSelections;
		/// <summary>
		/// True while the operation stands applied; toggled by every ExecuteAndInvert.
		/// </summary>
		bool _done;
		/// <summary>
		/// Set after the first Do, so later forward steps run Redo instead.
		/// </summary>
		bool _executed;
	}

	public class ViewModelAddElementPlacementsOperation :  ViewModelElementPlacementsOperation
	{

        public ViewModelAddElementPlacementsOperation( IEditOperation nestedOperation,
            PageLayout affectedPageLayout, Func<IEnumerable<GridPosition>> elementPlacementPositionsFunc, IPageSetEditor editor, 
            Action<PageLayout, IEnumerable<GridPosition>> makeElementPlacementsVisibleAction)
			: base(nestedOperation, affectedPageLayout, elementPlacementPositionsFunc, editor, makeElementPlacementsVisibleAction)
        {
        }

        /// <summary>
        /// The nested operation runs first, so the positions are read after the add and the new
        /// placements can be found and selected.
        /// </summary>
        protected override void Do()
        {
            NestedOperation.ExecuteAndInvert();
            SelectAffectedElementPlacements();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }

        protected override void Redo()
        {
            NestedOperation.ExecuteAndInvert();
            SelectAffectedElementPlacements();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }

        protected override void Undo()
        {
            // Deselection runs before the nested undo, while the layout is still as the add left
            // it.
            DeselectAffectedElementPlacements();
			NestedOperation.ExecuteAndInvert();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }
    }

	public class ViewModelRemoveElementPlacementsOperation :  ViewModelElementPlacementsOperation
	{
         public ViewModelRemoveElementPlacementsOperation( IEditOperation nestedOperation, 
             PageLayout affectedPageLayout, Func<IEnumerable<GridPosition>> elementPlacementPositionsFunc, IPageSetEditor editor, 
             Action<PageLayout, IEnumerable<GridPosition>> makeElementPlacementsVisibleAction)
            : base(nestedOperation, affectedPageLayout, elementPlacementPositionsFunc, editor, makeElementPlacementsVisibleAction)
        {
        }

        protected override void Do()
        {
			// Deselection runs before the removal, which also fills the position cache while the
			// removed placements are still in the layout. Unlike Redo, Do does not call the
			// visibility callback.
			DeselectAffectedElementPlacements();
            NestedOperation.ExecuteAndInvert();
        }

        protected override void Redo()
        {
            DeselectAffectedElementPlacements();
			NestedOperation.ExecuteAndInvert();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }

        protected override void Undo()
        {
            // The placements are restored first, so selection by the cached positions can find
            // them.
            NestedOperation.ExecuteAndInvert();
            SelectAffectedElementPlacements();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }
    }


    public class ViewModelEditElementPlacementsOperation : ViewModelElementPlacementsOperation
    {
        public ViewModelEditElementPlacementsOperation(IEditOperation nestedOperation, 
            PageLayout affectedPageLayout, Func<IEnumerable<GridPosition>> elementPlacementPositionsFunc, IPageSetEditor editor, 
            Action<PageLayout, IEnumerable<GridPosition>> makeElementPlacementsVisibleAction)
            : base(nestedOperation, affectedPageLayout, elementPlacementPositionsFunc,  editor, makeElementPlacementsVisibleAction)
        {
        }

        protected override void Do()
        {
            // The first forward step changes nothing in the selection or the view; the position
            // cache is first filled when Undo selects after running the nested operation.
            NestedOperation.ExecuteAndInvert();
        }

        protected override void Redo()
        {
            NestedOperation.ExecuteAndInvert();
            SelectAffectedElementPlacements();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }

        protected override void Undo()
        {
            NestedOperation.ExecuteAndInvert();
            SelectAffectedElementPlacements();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }
    }

	public class ViewModelMoveElementPlacementsOperation : ViewModelElementPlacementsOperation
	{
		/// <summary>
		/// Cells recorded before the previous step, shown after the next one.
		/// </summary>
		private HashSet<ElementPlacement> _affectedElementPlacements;
		private IReadOnlyList<GridPosition> _restoreGridPositions;
        public ViewModelMoveElementPlacementsOperation(IEditOperation nestedOperation,
	        PageLayout affectedPageLayout, Func<IEnumerable<GridPosition>> elementPlacementPositionsFunc,
            Action<PageLayout, IEnumerable<GridPosition>> makeElementPlacementsVisibleAction)
            : base(nestedOperation, affectedPageLayout, elementPlacementPositionsFunc, null, makeElementPlacementsVisibleAction)
        {
        }

		protected override void Do()
		{
			// Reading AffectedElementPlacementPositions here fills both caches before the move, so
			// the AffectedGridPositions shown below were computed from the layout as it was before
			// the move.
			_affectedElementPlacements = new HashSet<ElementPlacement>( AffectedPageLayout.ElementPlacements.Get(AffectedElementPlacementPositions));
			_restoreGridPositions = GetAffectedElementPlacementsCurrentGridPositions(_affectedElementPlacements).ToList();
			NestedOperation.ExecuteAndInvert();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, AffectedGridPositions);
        }

		protected override void Redo()
		{
			// Records the cells before stepping and shows the cells recorded before the previous
			// step, then swaps them. For a placement moved between A and B: Do records A; Undo
			// records B, shows A and keeps B; Redo records A, shows B and keeps A.
			var tmp = GetAffectedElementPlacementsCurrentGridPositions(_affectedElementPlacements).ToList();
			NestedOperation.ExecuteAndInvert();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, _restoreGridPositions);

			_restoreGridPositions = tmp;
		}

		protected override void Undo()
		{
			var tmp = GetAffectedElementPlacementsCurrentGridPositions(_affectedElementPlacements).ToList();
			NestedOperation.ExecuteAndInvert();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, _restoreGridPositions);

			_restoreGridPositions = tmp;
		}
    }

	public class ViewModelSortElementPlacementsOperation : ViewModelElementPlacementsOperation
	{
		/// <summary>
		/// Captured once in Do and reused by Redo and Undo to find the same placement objects after
		/// each reordering.
		/// </summary>
		private HashSet<ElementPlacement> _affectedElementPlacements;

		public ViewModelSortElementPlacementsOperation(IEditOperation nestedOperation,
			PageLayout affectedPageLayout, Func<IEnumerable<GridPosition>> elementPlacementPositionsFunc, IPageSetEditor editor,
			Action<PageLayout, IEnumerable<GridPosition>> makeElementPlacementsVisibleAction)
			: base(nestedOperation, affectedPageLayout, elementPlacementPositionsFunc, editor, makeElementPlacementsVisibleAction)
		{
		}

		protected override void Do()
		{
			_affectedElementPlacements = new HashSet<ElementPlacement>(AffectedPageLayout.ElementPlacements.Get(AffectedElementPlacementPositions));
			// Do shows the cells the placements held before sorting and selects nothing.
			var gp = GetAffectedElementPlacementsCurrentGridPositions(_affectedElementPlacements).ToList();
			NestedOperation.ExecuteAndInvert();
			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, gp);
		}

		protected override void Redo()
		{
			NestedOperation.ExecuteAndInvert();

			var gp = GetAffectedElementPlacementsCurrentGridPositions(_affectedElementPlacements).ToList();
			// Upcast only to match the parameter type; passing an explicit list bypasses the
			// cached AffectedGridPositions, which would describe the order before sorting.
			IReadOnlyList<GridPosition> g = gp;
			SelectAffectedElementPlacements(default, g);

			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, gp);
		}

		protected override void Undo()
		{
			NestedOperation.ExecuteAndInvert();

			var gp = GetAffectedElementPlacementsCurrentGridPositions(_affectedElementPlacements).ToList();
			IReadOnlyList<GridPosition> g = gp;
			SelectAffectedElementPlacements(default, g);

			MakeElementPlacementsVisibleAction?.Invoke(AffectedPageLayout, gp);
		}

		protected override IEnumerable<GridPosition> GetAffectedElementPlacementsCurrentGridPositions(HashSet<ElementPlacement> affectedElementPlacements)
		{
			// For each placement, every layout position matching the predicate yields the cells of
			// a GridRect built from that position and the placement's GridSpan. A placement found
			// nowhere yields nothing, and one found at two positions yields both rectangles.
			foreach (var affectedElementPlacement in affectedElementPlacements)
			{
				foreach (var position in AffectedPageLayout.ElementPlacements.GetPositions(ep => ep == affectedElementPlacement))
				{
					foreach (var gp in new GridRect(position, affectedElementPlacement.GridSpan))
						yield return gp;
				}
			}
		}
	}
}
