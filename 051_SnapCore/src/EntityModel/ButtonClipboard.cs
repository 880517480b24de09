using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// The editor's clipboard for buttons. Copy keeps unsaved copies of the copied elements with
    /// their grid places, so later edits of the originals don't reach the clipboard. Each paste
    /// adds fresh copies of them, so the same items can be pasted again.
    /// </summary>
    public class ButtonClipboard : INotifyPropertyChanged
    {
        private IReadOnlyList<ClipboardItem> _items = Array.Empty<ClipboardItem>();
        private PageType _pasteablePageType;

        /// <summary>
        /// The number of elements held.
        /// </summary>
        public int NumItems => _items.Count;

        /// <summary>
        /// The type of page the held elements were copied from; None while nothing is held.
        /// </summary>
        public PageType PasteablePageType
        {
            get { return _pasteablePageType; }
            private set
            {
                if (_pasteablePageType == value)
                {
                    return;
                }

                _pasteablePageType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaces the held elements with copies of the given placements' elements. Placements
        /// that hold no element reference (ghost buttons) are skipped. The first placement's page
        /// decides the pasteable page type.
        /// </summary>
        public void Copy(IEnumerable<ElementPlacement> elementPlacements)
        {
            var placements = elementPlacements.Where(ep => ep?.Element is ElementReference).ToList();

            _items = placements
                .Select(ep => new ClipboardItem(((ElementReference)ep.Element).DeepCopy(), ep.GridPosition, ep.GridSpan, ep.Visible))
                .ToList();
            PasteablePageType = placements.FirstOrDefault()?.PageLayout?.Page?.PageType ?? PageType.None;
            OnPropertyChanged(nameof(NumItems));
        }

        /// <summary>
        /// Builds one undoable operation that adds copies of the held elements to the layout's
        /// page, each at its copied grid position or the nearest free cell. After each run the
        /// pasted cells of the layout are handed to makeGridPositionsVisible. Returns null when
        /// nothing is held or when a layout of the page has fewer free cells than the elements
        /// cover.
        /// </summary>
        public IEditOperation FactoryPasteOperation(PageLayout pageLayout, string descriptionKey,
            Action<PageLayout, IEnumerable<GridPosition>> makeGridPositionsVisible)
        {
            var page = pageLayout?.Page;
            if (page == null || _items.Count == 0)
            {
                return null;
            }

            // The layouts place each element on a ghost button cell, so every layout of the page
            // needs at least as many of them as the elements cover.
            var cellsNeeded = _items.Sum(item => item.GridSpan.Area);
            if (page.PageLayouts.Any(layout =>
                    layout.ElementPlacements.GetPositions(ep => ep?.Element == GhostButton.Instance).Count() < cellsNeeded))
            {
                return null;
            }

            var references = new List<ElementReference>();
            var addOperations = new List<IEditOperation>();
            foreach (var item in _items)
            {
                var reference = item.Reference.DeepCopy();
                references.Add(reference);
                addOperations.Add(page.FactoryAddElementReferenceOperation(reference, item.GridPosition, item.GridSpan, item.Visible, string.Empty));
            }

            return new PasteOperation(pageLayout, page.FactoryBatchEditOperation(addOperations, descriptionKey), references, makeGridPositionsVisible);
        }

        #region Events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Events

        private class ClipboardItem
        {
            public ClipboardItem(ElementReference reference, GridPosition gridPosition, GridSpan gridSpan, bool visible)
            {
                Reference = reference;
                GridPosition = gridPosition;
                GridSpan = gridSpan;
                Visible = visible;
            }

            public ElementReference Reference { get; }

            public GridPosition GridPosition { get; }

            public GridSpan GridSpan { get; }

            public bool Visible { get; }
        }

        /// <summary>
        /// Runs the batch of additions and then shows the pasted cells. The cells are found after
        /// the first run, while the pasted placements exist, and the same cells are shown after
        /// every undo and redo.
        /// </summary>
        private class PasteOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly IEditOperation _addOperation;
            private readonly IReadOnlyList<ElementReference> _references;
            private readonly Action<PageLayout, IEnumerable<GridPosition>> _makeGridPositionsVisible;
            private IReadOnlyList<GridPosition> _pastedGridPositions;

            public PasteOperation(PageLayout pageLayout, IEditOperation addOperation, IReadOnlyList<ElementReference> references,
                Action<PageLayout, IEnumerable<GridPosition>> makeGridPositionsVisible)
            {
                _pageLayout = pageLayout;
                _addOperation = addOperation;
                _references = references;
                _makeGridPositionsVisible = makeGridPositionsVisible;
            }

            public string DescriptionKey => _addOperation.DescriptionKey;

            public void ExecuteAndInvert()
            {
                _addOperation.ExecuteAndInvert();

                _pastedGridPositions ??= _pageLayout.ElementPlacements.GetIterator()
                    .Where(ep => ep?.Element is ElementReference reference && _references.Contains(reference))
                    .SelectMany(ep => (IEnumerable<GridPosition>)ep.GridRect)
                    .Distinct()
                    .ToList();
                _makeGridPositionsVisible?.Invoke(_pageLayout, _pastedGridPositions);
            }

            public void Persist()
            {
                _addOperation.Persist();
            }

            public bool TryCombine(IEditOperation op, bool simulate = false)
            {
                return false;
            }
        }
    }
}
