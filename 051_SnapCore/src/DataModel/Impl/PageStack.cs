/*
 * Navigation stack of pages on an observable collection, with the top at index 0, plus an optional
 * bookmark that counts how many pages lie above a marked page. Push and Pop shift the bookmark so
 * it keeps pointing at the same page. The bulk operations suppress per-item notifications and
 * raise one collection event instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;
using Briteza.DataStructures;

namespace Snap.Core.DataModel.Impl
{
    public class PageStack : SuppressibleObservableCollection<Page>
    {
        /// <summary>
        /// -1 means no bookmark; otherwise it is the number of pages pushed above the bookmarked
        /// page.
        /// </summary>
        private int _bookmarkIndex = -1;
        public bool HasBookmark => _bookmarkIndex != -1;

        public void Push(Page page)
        {
            // A null page is ignored.
            if(page == null)
                return;
                
            Insert(0, page);
            if(HasBookmark)
                _bookmarkIndex++;
        }

        public Page Pop()
        {
            if(Count > 0)
            {
                var page = this[0];
                RemoveAt(0);
                // When the count reaches 0 the bookmarked page is back on top, so the bookmark is
                // dropped.
                if(HasBookmark)
                {
                    _bookmarkIndex--;
                    if(_bookmarkIndex == 0)
                        ClearBookmark();
                }

                return page;
            }

            return null;
        }

        /// <summary>
        /// Leaves only the bottom page.
        /// </summary>
        public void PopToBottom()
        {
            if(Count > 1)
            {
                PopToIndex(Count - 1);
            }
        }

        /// <summary>
        /// Empties the stack, puts the given page alone on it and raises a single Replace event at
        /// index 0 that lists all removed pages against it.
        /// </summary>
        public void Reset(Page topPage)
        {
            ClearBookmark();

            var oldItems = new List<Page>();
            var newItems = new List<Page> { topPage };

            SuppressNotification = true;
            while(Count > 0)
            {
                oldItems.Add(this[0]);
                RemoveAt(0);
            }
            Insert(0, topPage);
            SuppressNotification = false;

            var notification = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, newItems, oldItems, 0);

            OnCollectionChanged(notification);
        }

        public void SetBookmark()
        {
            _bookmarkIndex = 0;
        }

        public void ClearBookmark()
        {
            _bookmarkIndex = -1;
        }

        /// <summary>
        /// Pops the pages above the bookmark. For example, bookmark A, then push B and C: this pops
        /// C and B, leaves A on top and returns true. It returns false when the bookmark is already
        /// on top.
        /// </summary>
        public bool PopToBookmark()
        {
            if(HasBookmark)
            {
                var topPages = PopToIndex(_bookmarkIndex);

                ClearBookmark();

                return topPages.Count() != 0;
            }

            return false;
        }


        /// <summary>
        /// Pops index pages with notifications off, then raises one Remove event at index 0. The
        /// index must be between 1 and Count - 1, so the bottom page is never popped; any other
        /// index returns an empty list.
        /// </summary>
        private IEnumerable<Page> PopToIndex(int index)
        {
            var popped = new List<Page>();

            if(index > 0 && index < Count)
            {
                SuppressNotification = true;
                for(var i = index; i > 0; i--)
                {
                    popped.Add(Pop());
                }
                SuppressNotification = false;

                var notification = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, popped, 0);
				OnCollectionChanged(notification);
            }

	        return popped;

        }
    }
}
