/*
 * Keeps separate undo and redo history for the content page, toolbar and message bar on screen,
 * while operations with no recognised page stay shared. AddOperation wraps each operation in a
 * TaggedOperation that carries a rising sequence number and a scope taken from the context page's
 * type. When the editor reports that the visible pages changed, UpdateStacks moves the scoped
 * operations of each replaced page into a weak per-page stash. It then brings back whatever was
 * stashed for the page now shown and rebuilds both lists in sequence order. Adding a scoped
 * operation discards redo entries only for its own scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel.Impl
{
    public class PageSetEditingContext : EditingContext
    {
        private const int DefaultMaxUndoDepth = 100;
        private const int DefaultMaxRedoDepth = 100;

        /// <summary>
        /// Next sequence number to hand out. It orders operations when the lists are rebuilt after
        /// stashing and restoring, and Clear resets it to 0.
        /// </summary>
        private int _sequenceCounter;

        public PageSetEditingContext(int maxUndoDepth = DefaultMaxUndoDepth, int maxRedoDepth = DefaultMaxRedoDepth)
            : base(maxUndoDepth, maxRedoDepth)
        {
        }

        /// <summary>
        /// Pages last passed to UpdateStacks. A null value means nothing of that scope was shown,
        /// so nothing is stashed for that slot when it changes.
        /// </summary>
        private Page _visibleMessageBar;
        private Page _visiblePage;
        private Page _visibleToolBar;

        /// <summary>
        /// The visible slot an operation belongs to. Global operations are never stashed, so they
        /// stay in the lists across page changes.
        /// </summary>
        private enum EditingScope
        {
            Global,
            ContentPage,
            MessageBar,
            ToolBar
        }

        /// <summary>
        /// Forwards execution, persistence and description to the wrapped operation and adds the
        /// scope and sequence used for stashing and ordering. TryCombine succeeds only against
        /// another TaggedOperation and compares the wrapped operations, so the tags play no part in
        /// merging.
        /// </summary>
        private class TaggedOperation : IEditOperation
        {
            private readonly IEditOperation _internalOperation;
            public readonly EditingScope Scope;
            public readonly int Sequence;

            public TaggedOperation(IEditOperation operation, int sequence, EditingScope scope)
            {
                _internalOperation = operation;
                Scope = scope;
                Sequence = sequence;
            }

            public string DescriptionKey => _internalOperation.DescriptionKey;

            public void ExecuteAndInvert()
            {
                _internalOperation.ExecuteAndInvert();
            }

            public void Persist()
            {
                _internalOperation.Persist();
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return with is TaggedOperation taggedOperation && _internalOperation.TryCombine(taggedOperation._internalOperation, simulate);
            }
        }

        /// <summary>
        /// Undo and redo operations stashed for one page while it is not visible.
        /// </summary>
        private class OperationsSet
        {
            public HashSet<TaggedOperation> RedOperations;
            public HashSet<TaggedOperation> UndoOperations;
        }

        /// <summary>
        /// Keyed weakly by page, so a page that nothing else references drops its stashed history
        /// with it.
        /// </summary>
        private ConditionalWeakTable<Page, OperationsSet> _stashedOperations = new ConditionalWeakTable<Page, OperationsSet>();

        /// <summary>
        /// Called with the pages now visible and returns early when none of the three references
        /// changed. It works on set copies of the current lists: stashing removes operations from
        /// these working sets and restoring adds them back.
        /// </summary>
        public void UpdateStacks(Page visiblePage, Page visibleToolBar, Page visibleMessageBar)
        {
            var pageChanged = !ReferenceEquals(visiblePage, _visiblePage);
            var toolBarChanged = !ReferenceEquals(visibleToolBar, _visibleToolBar);
            var messageBarChanged = !ReferenceEquals(visibleMessageBar, _visibleMessageBar);
            if(!pageChanged && !toolBarChanged && !messageBarChanged)
                return;


            var undoOps = new HashSet<TaggedOperation>(UndoList.Cast<TaggedOperation>());
            var redoOps = new HashSet<TaggedOperation>(RedoList.Cast<TaggedOperation>());

            // Moves every operation of the given scope out of the working sets and into the stash,
            // keyed by the page being hidden.
            Action<Page, EditingScope> stashCurrentOperations = (page, scope) =>
            {
                var pageUndoOps = new HashSet<TaggedOperation>(undoOps.Where(op => op.Scope == scope));
                var pageRedoOps = new HashSet<TaggedOperation>(redoOps.Where(op => op.Scope == scope));

                _stashedOperations.Add(page, new OperationsSet { UndoOperations = pageUndoOps, RedOperations = pageRedoOps } );

                undoOps.ExceptWith(pageUndoOps);
                redoOps.ExceptWith(pageRedoOps);

            };

            // stash current stacks
            if(_visiblePage != null && pageChanged)
                stashCurrentOperations(_visiblePage, EditingScope.ContentPage);
            if(_visibleToolBar != null && toolBarChanged)
                stashCurrentOperations(_visibleToolBar, EditingScope.ToolBar);
            if(_visibleMessageBar != null && messageBarChanged)
                stashCurrentOperations(_visibleMessageBar, EditingScope.MessageBar);

            // The fields are updated only after stashing, because the stash step needs the old
            // pages as keys while the restore step below reads the new ones.
            _visiblePage = visiblePage;
            _visibleToolBar = visibleToolBar;
            _visibleMessageBar = visibleMessageBar;


            // Brings back a page's stashed sets and removes the entry, so the same operations are
            // not restored twice.
            Action<Page> restoreCurrentoperation = page =>
            {
                OperationsSet set;
                if(_stashedOperations.TryGetValue(page, out set))
                {
                    undoOps.UnionWith(set.UndoOperations);
                    redoOps.UnionWith(set.RedOperations);

                    _stashedOperations.Remove(page);
                }
            };

            // restore operations
            if(_visiblePage != null && pageChanged)
                restoreCurrentoperation(_visiblePage);
            if(_visibleToolBar != null && toolBarChanged)
                restoreCurrentoperation(_visibleToolBar);
            if(_visibleMessageBar != null && messageBarChanged)
                restoreCurrentoperation(_visibleMessageBar);

            // Sets lose order, so both lists are rebuilt from sequence numbers, undo descending
            // and redo ascending. For example, undo operations numbered 3, 7 and 5 come back as 7,
            // 5, 3.
            UndoList = new List<IEditOperation>(undoOps.OrderByDescending(op => op.Sequence));
            RedoList = new List<IEditOperation>(redoOps.OrderBy(op => op.Sequence));


            // Both lists were replaced outright, so the base state is recomputed for each.
            UpdateUndoState();
            UpdateRedoState();
        }

        /// <summary>
        /// Resets numbering to 0 and drops every stashed page history, then clears the base lists.
        /// </summary>
        public override void Clear()
        {
            _sequenceCounter = 0;
            _stashedOperations = new ConditionalWeakTable<Page, OperationsSet>();

            base.Clear();
        }

        /// <summary>
        /// Untagged operations fall back to the base behaviour. A Global operation empties the
        /// whole redo list, while a scoped one removes only redo entries of its own scope, so
        /// editing the content page keeps the toolbar's redo entries.
        /// </summary>
        protected override void UpdateRedoStackForAddedOperation(IEditOperation addedOperation)
        {
            var taggedOperation = addedOperation as TaggedOperation;
            if(taggedOperation == null)
            {
                base.UpdateRedoStackForAddedOperation(addedOperation);
                return;
            }

            if(taggedOperation.Scope == EditingScope.Global)
            {
                // delete all
                RedoList.Clear();
            }
            else
            {
                var cast = RedoList.Cast<TaggedOperation>();
                RedoList = new List<IEditOperation>(cast.Where(op => op.Scope != taggedOperation.Scope));
            }

            UpdateRedoState();
        }

        /// <summary>
        /// Grid pages, toolbars and message bars each get their own scope; a null page or any other
        /// page type is Global.
        /// </summary>
        private EditingScope ScopeForPage(Page page)
        {
            if(page != null)
            {
                switch(page.PageType)
                {
                    case PageType.Grid:
                        return EditingScope.ContentPage;
                    case PageType.ToolBar:
                        return EditingScope.ToolBar;
                    case PageType.MessageBar:
                        return EditingScope.MessageBar;
                }
            }

            return EditingScope.Global;
        }

        /// <summary>
        /// The context key is treated as the page the edit belongs to, so a key that is not a Page
        /// gives a Global operation.
        /// </summary>
        public override void AddOperation(IEditOperation editOperation, object contextKey, bool executeAndPersist)
        {
            var contextPage = contextKey as Page;

            // Before the counter would overflow, all history is cleared and numbering restarts at
            // 0, which keeps sequence order consistent.
            if(_sequenceCounter == int.MaxValue)
                Clear();

            var taggedOperation = new TaggedOperation(editOperation, _sequenceCounter++, ScopeForPage(contextPage));
            base.AddOperation(taggedOperation, contextKey, executeAndPersist);
        }
    }
}
