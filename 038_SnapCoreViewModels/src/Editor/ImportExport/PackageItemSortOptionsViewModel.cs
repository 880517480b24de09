/*
 * Modal picker for choosing a PackageItemSort value; it passes the owner, the property name and
 * the result action straight to the generic enum picker base.
 */
using System;

using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class PackageItemSortOptionsViewModel : ModalEnumPickerViewModel<PackageItemSort>
    {
        public PackageItemSortOptionsViewModel(object ownerInstance, string propertyName, Action<ModalResult> resultAction)
            : base(ownerInstance, propertyName, resultAction)
        {
        }
    }
}
