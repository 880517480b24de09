/*
 * Shows a page set's page, toolbar and message bar scan groups as a list sorted by scan order, and
 * lets callers reorder them. A one-way binding copies Editor from the parent editor view model.
 * The Editor setter caches the page set and opens a second binding that copies the three scan
 * groups. Any change to one of those groups rebuilds PageSetScanGroupInfos, disposing the old
 * entries first. Reordering does not edit the groups directly; it queues one page-set operation
 * per new order on the editing context.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using PropertyChanged;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class PageSetScanGroupSettingsViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        private static readonly SimpleOneWayBindingDescription<PageSetScanGroupSettingsViewModel, IEditorViewModel>
            EditorViewModelBindingDescription = new SimpleOneWayBindingDescription<
            PageSetScanGroupSettingsViewModel, IEditorViewModel>
            {
                { vm => vm.Editor, m => m.Editor }
            };

        private static readonly SimpleOneWayBindingDescription<PageSetScanGroupSettingsViewModel, IPageSet>
            PageSetBindingDescription = new SimpleOneWayBindingDescription<
            PageSetScanGroupSettingsViewModel, IPageSet>
            {
                { vm => vm.PagePageSetScanGroup, m => m.PagePageSetScanGroup },
                { vm => vm.ToolbarPageSetScanGroup, m => m.ToolbarPageSetScanGroup },
                { vm => vm.MessageBarPageSetScanGroup, m => m.MessageBarPageSetScanGroup }
            };

        private IPageSetEditor _editor;
        private SimpleOneWayBindingContext<PageSetScanGroupSettingsViewModel, IEditorViewModel> _editorViewModelBinding;
        /// <summary>
        /// Copies of the page set's three groups, which only the page-set binding fills.
        /// </summary>
        private PageSetScanGroup _messageBarPageSetScanGroup;
        private PageSetScanGroup _pagePageSetScanGroup;
        private IPageSet _pageSet;
        private SimpleOneWayBindingContext<PageSetScanGroupSettingsViewModel, IPageSet> _pageSetBinding;
        private PageSetScanGroup _toolbarPageSetScanGroup;
        /// <summary>
        /// Null until a page set is bound, then rebuilt in scan order on every group change.
        /// </summary>
        private ObservableCollection<PageSetScanGroupInfo> _pageSetScanGroupInfos;
        private string _parentTitle;
        private string _title;

        public PageSetScanGroupSettingsViewModel(IEditorViewModel parentEditorViewModel)
        {
            // The binding is created here and released in Dispose. Localize then sets the titles
            // before any page set arrives.
            _editorViewModelBinding = new SimpleOneWayBindingContext
                <PageSetScanGroupSettingsViewModel, IEditorViewModel>
                (this, parentEditorViewModel, EditorViewModelBindingDescription);
            Localize();
        }

        

        [DoNotNotify]
        [DisallowNull]
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                // Dropping the old page-set binding and its entries before switching editors keeps
                // entries from the previous page set from lingering.
                _pageSetBinding?.Dispose();
                _pageSetBinding = null;

                ClearPageSetScanGroupInfos();
                // Set to null so Localize and the clear helper skip the list until a page set is
                // bound again.
                PageSetScanGroupInfos = null;

                _editor = value;
                RaisePropertyChanged(() => Editor);
                // _pageSet is stored before the binding is built, because the binding's scan-group
                // setters call RefreshPageSetScanGroups, which reads _pageSet.
                _pageSet = _editor?.PageSet;
                if (_pageSet is null)
                {
                    return;
                }

                _pageSetBinding = new SimpleOneWayBindingContext
                    <PageSetScanGroupSettingsViewModel, IPageSet>
                    (this, _pageSet, PageSetBindingDescription, true);
            }
        }

        [DoNotNotify]
        [DisallowNull]
        public PageSetScanGroup PagePageSetScanGroup
        {
            get => _pagePageSetScanGroup;
            set
            {
                if (Equals(_pagePageSetScanGroup, value))
                {
                    return;
                }

                _pagePageSetScanGroup = value;
                RaisePropertyChanged(() => PagePageSetScanGroup);

                // Any change to a group, including its first non-null value, rebuilds the whole
                // list.
                RefreshPageSetScanGroups();
            }
        }

        [DoNotNotify]
        [DisallowNull]
        public PageSetScanGroup ToolbarPageSetScanGroup
        {
            get => _toolbarPageSetScanGroup;
            set
            {
                if (Equals(_toolbarPageSetScanGroup, value))
                {
                    return;
                }

                _toolbarPageSetScanGroup = value;
                RaisePropertyChanged(() => ToolbarPageSetScanGroup);

                RefreshPageSetScanGroups();
            }
        }

        [DoNotNotify]
        [DisallowNull]
        public PageSetScanGroup MessageBarPageSetScanGroup
        {
            get => _messageBarPageSetScanGroup;
            set
            {
                if (Equals(_messageBarPageSetScanGroup, value))
                {
                    return;
                }

                _messageBarPageSetScanGroup = value;
                RaisePropertyChanged(() => MessageBarPageSetScanGroup);

                RefreshPageSetScanGroups();
            }
        }

        public ObservableCollection<PageSetScanGroupInfo> PageSetScanGroupInfos
        {
            get => _pageSetScanGroupInfos;
            private set
            {
                if (Equals(_pageSetScanGroupInfos, value))
                {
                    return;
                }

                _pageSetScanGroupInfos = value;
                RaisePropertyChanged(() => PageSetScanGroupInfos);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            ParentTitle = Strings.PageSetSettingsCategory_Preferences;
            Title = Strings.PageSetScanGroupsTitle;

            // Before a page set is bound the list is null, so only the titles are set.
            if (PageSetScanGroupInfos is null)
            {
                return;
            }

            foreach (var pageSetScanGroupInfo in PageSetScanGroupInfos)
            {
                pageSetScanGroupInfo.Localize();
            }
        }

        public void UpdateScanGroupOrder(IEnumerable<Tuple<PageSetScanGroup, int>> newOrders)
        {
            // With no page set bound, reordering is ignored.
            if (_pageSet == null)
            {
                return;
            }
            
            // Each tuple pairs a group with its new scan order and becomes a separate operation.
            // For example, swapping page (1) and toolbar (2) takes two tuples and queues two
            // operations.
            foreach (var newOrder in newOrders)
            {
                (PageSetScanGroup scanGroup, int order) = newOrder;
                var editOp = _pageSet.FactoryUpdatePageSetScanGroupOrderOperation(scanGroup, order, 
                    Strings.PageSetUpdatePageSetScanGroupOrderOperationDescription);
                Editor.EditingContext.AddOperation(editOp, _pageSet);
            }
        }

        private void Dispose(bool disposing)
        {
            if(!disposing)
            {
                return;
            }

            // The bindings are released first so no further scan-group updates arrive; then the
            // entries are disposed and cleared.
            _pageSetBinding?.Dispose();
            _pageSetBinding = null;

            _editorViewModelBinding?.Dispose();
            _editorViewModelBinding = null;

            ClearPageSetScanGroupInfos();
        }

        private void RefreshPageSetScanGroups()
        {
            ClearPageSetScanGroupInfos();
            // A new collection instance is assigned on each rebuild, so views bound to the
            // property get a property change for the new list.
            PageSetScanGroupInfos = new ObservableCollection<PageSetScanGroupInfo>();

            //These little index safe insertions are all to make sure we
            //insert the attributes IN ORDER. This lets anyone else iterate through
            //in the order innately. This is not required for correctness.
            var pageSetScanGroup = GetPageSetScanGroupAtOrder(1);
            if (pageSetScanGroup is not null)
            {
                PageSetScanGroupInfos.Add(new PageSetScanGroupInfo(Editor, pageSetScanGroup));
            }

            pageSetScanGroup = GetPageSetScanGroupAtOrder(2);
            if (pageSetScanGroup is not null)
            {
                PageSetScanGroupInfos.Add(new PageSetScanGroupInfo(Editor, pageSetScanGroup));
            }

            pageSetScanGroup = GetPageSetScanGroupAtOrder(3);
            if (pageSetScanGroup is not null)
            {
                PageSetScanGroupInfos.Add(new PageSetScanGroupInfo(Editor, pageSetScanGroup));
            }

            // Localize also re-localizes each new entry after the titles.
            Localize();
        }

        private void ClearPageSetScanGroupInfos()
        {
            if (PageSetScanGroupInfos is null)
            {
                return;
            }

            // Entries are disposed and the old collection is emptied before it is replaced, so
            // anything still holding the old instance sees it empty.
            foreach (var info in PageSetScanGroupInfos)
            {
                info.Dispose();
            }

            PageSetScanGroupInfos.Clear();
        }


        /// <summary>
        /// Returns the first group whose ScanOrder equals order, checking page, then toolbar, then
        /// message bar. Toolbar and message bar count only when the page set has that capability.
        /// If two groups share an order, only the first in this check is listed, and orders outside
        /// 1 to 3 are never listed. Example: page at 2, toolbar at 1 and no message bar give
        /// [toolbar, page].
        /// </summary>
        private PageSetScanGroup GetPageSetScanGroupAtOrder(int order)
        {
            if (_pageSet.PagePageSetScanGroup.ScanOrder == order)
            {
                return _pageSet.PagePageSetScanGroup;
            }
            if (_pageSet.HasToolBarCapability && _pageSet.ToolbarPageSetScanGroup.ScanOrder == order)
            {
                return _pageSet.ToolbarPageSetScanGroup;
            }
            if (_pageSet.HasMessageBarCapability && _pageSet.MessageBarPageSetScanGroup.ScanOrder == order)
            {
                return _pageSet.MessageBarPageSetScanGroup;
            }

            return null;
        }
    }
}
