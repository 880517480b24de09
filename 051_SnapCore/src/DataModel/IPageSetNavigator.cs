/*
 * Defines page navigation for an IPageSet: the current page, an observable stack of pages, and
 * moves home, back, to a page, the dashboard or the keyboard, several with visit flags.
 */
using System;
using System.Collections.ObjectModel;
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel
{
    public interface IPageSetNavigator : IDisposable
    {
        IPageSet PageSet { get; }

        Page CurrentPage { get; }

        ObservableCollection<Page> NavigationStack { get; }

        bool InVisitMode { get; }

        bool IsOnPageSetHome { get; }

        bool IsOnPageSetKeyboard { get; }

        void GoHome();

        void GotoPageUniqueId(Guid pageUniqueId, bool visit);

        void GotoPage(Page page, bool visit);

        void GoBack();

        bool CanNavigateHome();

        bool CanNavigateBack();

        /// <summary>
        /// Returns an int id, while GotoPageUniqueId takes a Guid.
        /// </summary>
        int GetPreviousPageId();

        void ReturnFromVisit();


        void CancelVisit();

        bool IsOnDashboard();

        void OpenDashboard(bool isVisit);

        void OpenKeyboard(bool isVisit);

        void RemovePage(Page page);

        void ReloadPage(Page oldPage);
    }
}
