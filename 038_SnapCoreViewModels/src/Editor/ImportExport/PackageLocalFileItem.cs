/*
 * One package file entry in the local-file list, ordered and compared by its path, with a delete
 * command that calls back to its owner; a subclass with no path stands for the empty list.
 */
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.ImportExport;
using System;
using System.IO;

namespace Snap.Core.ViewModels.Editor.ImportExport
{
    public class PackageLocalFileItem : IComparable<PackageLocalFileItem>
    {
        public PackageLocalFileItem(string filePath, Action<PackageLocalFileItem> onDelete)
        {
            FilePath = filePath;
            // For example, ".../sets/Home.pkg" is shown as "Home".
            DisplayText = Path.GetFileNameWithoutExtension(filePath);
            // The command passes this item to the owner's delete handler, which removes it by
            // path.
            DeleteCommand = new MvxCommand(() => onDelete(this));
        }

        /// <summary>
        /// Used by the stub only; it leaves FilePath and DeleteCommand null.
        /// </summary>
        protected PackageLocalFileItem(string displayText)
        {
            DisplayText = displayText;
        }

        public string FilePath { get; }

        public string DisplayText { get; }

        public IMvxCommand DeleteCommand { get; }

        public int CompareTo(PackageLocalFileItem other)
        {
            // Current-culture order of the full path, used when the list is sorted.
            return string.Compare(FilePath, other.FilePath, StringComparison.CurrentCulture);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PackageLocalFileItem other))
                return false;

            // Paths match ignoring case; two stubs both have null paths and so count as equal.
            return string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return FilePath.GetHashCode();
        }
    }

    /// <summary>
    /// Its display text carries the empty-list message.
    /// </summary>
    public class NoLocalPackagesAvailableStub : PackageLocalFileItem
    {
        public NoLocalPackagesAvailableStub(string displayText)
            : base(displayText)
        {
        }
    }
}
