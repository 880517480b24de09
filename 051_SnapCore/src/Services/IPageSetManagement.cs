/*
 * Manages one user's page sets: the open PageSet and an observable read-only list of descriptors,
 * plus calls to select, close, create, install, assign a new id to, add, delete, link and unlink
 * them. Most calls take or return IPageSetDescriptor, so descriptors, not loaded page sets,
 * identify entries.
 */
using Snap.Core.EntityModel;
using System.Collections.ObjectModel;

namespace Snap.Core.Services
{
    public interface IPageSetManagement
    {
        PageSet PageSet { get; }
        ReadOnlyObservableCollection<IPageSetDescriptor> PageSets { get; }

        bool SetCurrentPageSet(IPageSetDescriptor descriptor, PageSetMode mode = PageSetMode.Use);
        bool CloseCurrentPageSet();
        IPageSetDescriptor CreatePageSet(string pageSetName);
        IPageSetDescriptor InstallPageSet(IPageSetDescriptor descriptor, string newPageSetFriendlyName, bool runPageSetSetup, bool createTempFile);
        IPageSetDescriptor AssignNewPageSetId(IPageSetDescriptor descriptor);
        IPageSetDescriptor AddPageSet(IPageSetDescriptor descriptor);
        bool DeletePageSet(IPageSetDescriptor descriptor);
        void PowerUserLinkPageSet(IPageSetDescriptor descriptor);
        void PowerUserUnlinkPageSet(IPageSetDescriptor descriptor);
    }
}
