/*
 * Tracks which selectable items are selected in a page set and owns the undo and redo context used
 * while editing it. Every selection change keeps each item's Selected flag in step with the
 * internal collection. It also announces itself through the editing-context service before the
 * collection changes, and it keeps out items that CanBeSelectedTogether rejects. Assigning PageSet
 * clears selection and history and weakly subscribes to the page set, its navigator's current page
 * and its current toolbar. Those notifications feed UpdateEditingContext, which passes the visible
 * page, toolbar and message bar to PageSetEditingContext so each keeps its own history.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PropertyChanged;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Common;
using Snap.Core.WeakSubscription;
using Briteza.DataStructures;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// The PropertyChanged attribute adds INotifyPropertyChanged notification to the public
    /// properties at build time.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class PageSetEditor : IPageSetEditor
    {
        /// <summary>
        /// Mutable backing list that callers see only through the read-only Selection wrapper.
        /// </summary>
        private readonly BatchObservableCollection<ISelectable> _selection;
        private readonly PageSetEditingContext _pageSetEditingContext = new PageSetEditingContext();
        private IDisposable _currentPageChangedSubscription;
        private IDisposable _currentToolBarChangedSubscription;
        private bool _multipleSelectionEnabled;
        private IPageSet _pageSet;
        private IDisposable _pageSetPropertiesSubscription;

        public PageSetEditor(IPageSetNavigator navigator)
        {
            _selection = new BatchObservableCollection<ISelectable>();
            Selection = new ReadOnlyObservableCollection<ISelectable>(_selection);

            // Goes through the setter, so the subscriptions and the editing-context stacks are set
            // up here.
            PageSet = navigator.PageSet;
        }

        //Returns all GridView selectables on the current XYZLayout.
        //  Note: Ignores XYLayout selectables (buttons on grid).
        private IEnumerable<ISelectable> GridViewSelectables => PageSet.Navigator.CurrentPage.CurrentLayout.ElementPlacements.Where(ep => ep.Element is ElementReference);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raised at the start of ClearSelection, while the items still report Selected.
        /// </summary>
        public event EventHandler WillClearSelection;

        #region IPageSetEditor Implementation

        /// <summary>
        /// Switching to a different page set drops the selection and all undo history, releases the
        /// old subscriptions and subscribes to the new set. Assigning the same instance does
        /// nothing.
        /// </summary>
        public IPageSet PageSet
        {
            get => _pageSet;
            private set
            {
                if(!ReferenceEquals(_pageSet, value))
                {
                    ClearSelection();
                    EditingContext.Clear();

                    _currentPageChangedSubscription?.Dispose();
                    _currentPageChangedSubscription = null;

					_currentToolBarChangedSubscription?.Dispose();
					_currentToolBarChangedSubscription = null;

                    _pageSetPropertiesSubscription?.Dispose();
                    _pageSetPropertiesSubscription = null;

                    _pageSet = value;

                    if(_pageSet != null)
                    {
                        _pageSetPropertiesSubscription = _pageSet.SafeWeakSubscribe(OnPageSetPropertiesChanged);
                        _currentPageChangedSubscription = _pageSet.Navigator.SafeWeakSubscribe<Page>(nameof(_pageSet.Navigator.CurrentPage), OnCurrentPageChanged);
                        _currentToolBarChangedSubscription = _pageSet.SafeWeakSubscribe<Page>(nameof(_pageSet.CurrentToolBar), OnCurrentToolBarChanged);

                        // Seeds the editing context with the pages visible right now, because the
                        // subscriptions report only later changes.
                        UpdateEditingContext();
                    }
                }
            }
        }

		/// <summary>
		/// Turning multiple selection off also turns marquee selection off and clears any existing
		/// selection. Turning it on leaves the selection as it is.
		/// </summary>
		public bool MultipleSelectionEnabled
		{
			get => _multipleSelectionEnabled;
			set
			{
				if(_multipleSelectionEnabled == value)
					return;

				_multipleSelectionEnabled = value;

				if(!_multipleSelectionEnabled)
				{
					MarqueeSelectEnabled = false;
					if(_selection.Count > 0)
						ClearSelection();
				}
			}
		}

        private bool _marqueeEnabled;
        public bool MarqueeSelectEnabled
        {
            get => _marqueeEnabled;
            set
            {
                if(_marqueeEnabled == value)
                    return;

                _marqueeEnabled = value;
            }
        }

        public IEditingContext EditingContext => _pageSetEditingContext;

        public ReadOnlyObservableCollection<ISelectable> Selection { get; private set; }

        /// <summary>
        /// Raises WillClearSelection first, then resets each item's flag, announces the change and
        /// finally empties the collection.
        /// </summary>
        public void ClearSelection()
        {
            WillClearSelection?.Invoke(this, null);

            foreach(var selected in _selection)
                selected.Selected = false;

            OnSelectionAboutToChange();

            _selection.Clear();
        }

        /// <summary>
        /// An item that is already selected is ignored and nothing is raised. In multiple mode, the
        /// existing selection survives only if every item in it can be selected together with the
        /// new one; in single mode, any existing selection is replaced.
        /// </summary>
        public void Select(ISelectable selectable)
        {
            if(_selection.Contains(selectable))
                return;

            OnSelectionAboutToChange();

            if(_multipleSelectionEnabled)
            {
                if(_selection.Any(existingSelectable => !CanBeSelectedTogether(selectable, existingSelectable)))
                {
                    ClearSelection();
                }
            }
            else
            {
                if(_selection.Count > 0)
                    ClearSelection();
            }

            selectable.Selected = true;
            _selection.Add(selectable);
        }

        /// <summary>
        /// Adds only items that are not yet selected and are compatible with every current item; if
        /// none remain, nothing is raised. The query is lazy, so it is evaluated again each time it
        /// is enumerated below.
        /// </summary>
        public void Select(IEnumerable<ISelectable> selectables)
        {
            var selection = selectables
                .Except(_selection)
                .Except(selectables.Where(s => _selection.Any(existingSelectable => !CanBeSelectedTogether(s, existingSelectable))));

            if(!selection.Any())
                return;

            OnSelectionAboutToChange();

            // in single selection mode dont raise multiple selection change multiple times.
            if(!_multipleSelectionEnabled)
            {
                // Adding more than one item, or adding to a non-empty selection, switches to
                // multiple mode. The setter leaves the current selection in place when turning the
                // mode on.
                if(selection.Count() > 1 || _selection.Count > 0)
                {
                    MultipleSelectionEnabled = true;
                }
            }

            foreach(var selectable in selection)
                selectable.Selected = true;

            _selection.Add(selection);
        }

        public void Deselect(ISelectable selectable)
        {
            if(!_selection.Contains(selectable))
                return;

            OnSelectionAboutToChange();

            selectable.Selected = false;
            _selection.Remove(selectable);
        }

        /// <summary>
        /// Only items that are currently selected are touched; if there are none, nothing is
        /// raised.
        /// </summary>
        public void Deselect(IEnumerable<ISelectable> selectables)
        {
            var deselection = selectables.Intersect(_selection);

            if(!deselection.Any())
                return;

            OnSelectionAboutToChange();

            foreach(var selectable in deselection)
                selectable.Selected = false;

            _selection.Remove(deselection);
        }

        /// <summary>
        /// Decides by the item's own Selected flag rather than by membership in the collection.
        /// </summary>
        public void ToggleSelection(ISelectable selectable)
        {
            if(selectable.Selected)
            {
                Deselect(selectable);
            }
            else
            {
                Select(selectable);
            }
        }

        /// <summary>
        /// Current items missing from the given set are deselected. New items are added only if
        /// they are compatible with the current selection, and that check includes the items about
        /// to be removed.
        /// </summary>
        public void SetSelection(IEnumerable<ISelectable> selectables)
        {
            var deselection = _selection.Except(selectables);
            var selection = selectables
                .Except(_selection)
                .Except(selectables.Where(s => _selection.Any(existingSelectable => !CanBeSelectedTogether(s, existingSelectable))));

            if(!selection.Any() && !deselection.Any())
                return;

            OnSelectionAboutToChange();

            // The difference plus the current count is the resulting size. For example, changing a
            // selection of A to A and B gives 1 - 0 + 1 = 2, which enables multiple mode.
            var selectionDifference = selection.Count() - deselection.Count();

            // in single selection mode dont raise multiple selection change multiple times.
            if(selectionDifference + _selection.Count > 1)
            {
                MultipleSelectionEnabled = true;
            }

            foreach(var selectable in selection)
                selectable.Selected = true;

            foreach(var selectable in deselection)
                selectable.Selected = false;

            _selection.Add(selection);
            _selection.Remove(deselection);
        }

        /// <summary>
        /// Works as a toggle. If every grid selectable is already selected, which is also true when
        /// there are none, it clears the selection and leaves multiple mode. Otherwise it sets the
        /// selection to the grid selectables.
        /// </summary>
        public void SelectAll()
        {
            IEnumerable<ISelectable> selectables = GridViewSelectables;

            if(selectables.All(s => s.Selected))
            {
                ClearSelection();
                MultipleSelectionEnabled = false;
            }
            else
            {
                MultipleSelectionEnabled = true;
                SetSelection(selectables);
            }
        }

        /// <summary>
        /// The Any check makes an empty layout report false, whereas the All test in SelectAll
        /// treats an empty layout as fully selected.
        /// </summary>
        public bool AreAllButtonsSelected()
        {
            IEnumerable<ISelectable> selectables = GridViewSelectables;

            //all all selectables must be selcted and there are selectables
            return selectables.All(p => p.Selected) && selectables.Any();
        }

        #endregion

        /// <summary>
        /// Removes the event handlers and releases the three weak subscriptions; the selection and
        /// history are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                WillClearSelection = null;

                _currentPageChangedSubscription?.Dispose();
                _currentPageChangedSubscription = null;

				_currentToolBarChangedSubscription?.Dispose();
				_currentToolBarChangedSubscription = null;

                _pageSetPropertiesSubscription?.Dispose();
                _pageSetPropertiesSubscription = null;
            }
        }

        /// <summary>
        /// Re-evaluates the visible pages for the editing context. In edit mode it also clears the
        /// selection, since the current page has changed.
        /// </summary>
        private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Our subscription might arrive after we're sender has been disposed
            if(sender is IPageSetNavigator)
            {
                UpdateEditingContext();

				if(_pageSet.Mode == PageSetMode.Edit)
					ClearSelection();
            }
        }

        private void OnCurrentToolBarChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateEditingContext();
        }

        /// <summary>
        /// Reacts by property name. Leaving edit mode ends both selection and marquee selection,
        /// while changes to toolbar location or message bar visibility change which bars count as
        /// visible for undo history.
        /// </summary>
        private void OnPageSetPropertiesChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if(propertyChangedEventArgs.PropertyName.Equals(nameof(PageSet.Mode), StringComparison.Ordinal))
            {
                if(_pageSet.Mode != PageSetMode.Edit)
                {
                    ClearSelection();
					MarqueeSelectEnabled = false;
                }
            }
            else if(propertyChangedEventArgs.PropertyName.Equals(nameof(PageSet.ActiveMessageBarVisible), StringComparison.Ordinal))
            {
                UpdateEditingContext();
            }
            else if(propertyChangedEventArgs.PropertyName.Equals(nameof(PageSet.ActiveToolBarLocation), StringComparison.Ordinal))
            {
                UpdateEditingContext();
            }
        }

        /// <summary>
        /// A toolbar counts only when its location is not Off, and a message bar only when it is
        /// visible. A slot that turns null makes PageSetEditingContext stash that slot's history
        /// under the bar that was hidden.
        /// </summary>
        private void UpdateEditingContext()
        {
            var visiblePage = PageSet.Navigator?.CurrentPage;
            var toolBar = PageSet.ActiveToolBarLocation == ToolbarLocation.Off ? null : PageSet.CurrentToolBar;
            var messageBar = PageSet.ActiveMessageBarVisible ? PageSet.MessageBar : null;
            _pageSetEditingContext.UpdateStacks(visiblePage, toolBar, messageBar);
        }

        /// <summary>
        /// Element placements combine only with other placements on the same non-null page. Any
        /// other item combines only with items of exactly the same runtime type, so a placement and
        /// a non-placement never mix.
        /// </summary>
        protected virtual bool CanBeSelectedTogether(ISelectable a, ISelectable b)
        {
            var aElementPlacement = a as ElementPlacement;
            if(aElementPlacement != null)
            {
                // if b isnt an element placement then they cant be selected together
                var bElementPlacement = b as ElementPlacement;
                if(bElementPlacement == null)
                    return false;

                // we can combine in a selection if the placements are on the same page.
                var apage = aElementPlacement.PageLayout.Page;
                var bpage = bElementPlacement.PageLayout.Page;
                return apage != null && ReferenceEquals(apage, bpage);
            }

            return a.GetType() == b.GetType();
        }

        private void OnSelectionAboutToChange()
        {
            // Resolves the service on each call. Callers invoke this before they change the
            // selection, so listeners see the state from before the change.
            CoreIoc.Provider.Resolve<IEditingContextService>().RaiseEditingContextAboutToChange(new EditingContextSelectionChangedArgs());
        }
    }
}
