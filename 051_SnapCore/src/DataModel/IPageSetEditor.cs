/*
 * Defines editing over an IPageSet: an undo context plus a selection of ISelectable items that
 * callers change through the select, deselect, toggle and set methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel
{
    public interface IPageSetEditor
    {
        IPageSet PageSet { get; }

        IEditingContext EditingContext { get; }

        bool MarqueeSelectEnabled { get; set; }

        bool MultipleSelectionEnabled { get; set; }

        /// <summary>
        /// Exposed read-only, so changes go through the methods below, and observers can watch it
        /// for collection changes.
        /// </summary>
        ReadOnlyObservableCollection<ISelectable> Selection { get; }

        event EventHandler WillClearSelection;

        void ClearSelection();

        void Select(ISelectable selectable);

        void Select(IEnumerable<ISelectable> selectables);

        void Deselect(ISelectable selectable);

        void Deselect(IEnumerable<ISelectable> selectables);

        void ToggleSelection(ISelectable selectable);

        void SetSelection(IEnumerable<ISelectable> selecteables);

        void SelectAll();

        bool AreAllButtonsSelected();
    }
}
