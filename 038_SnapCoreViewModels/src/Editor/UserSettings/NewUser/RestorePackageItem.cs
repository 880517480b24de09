using System;
using System.IO;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    /// <summary>
    /// View model for an item in the list of backup packages to choose from in the New User Wizard.
    /// </summary>
    public class RestorePackageItem : IComparable<RestorePackageItem>
    {
        /// <param name="filePath">File path name of the backup package</param>
        /// <param name="onDelete">Invoked when the Delete command is used on this package</param>
        /// <param name="isUserBackup">True if this is a user backup</param>
        public RestorePackageItem(string filePath, Action<RestorePackageItem> onDelete, bool isUserBackup)
        {
            // FilePath is this item's identity. Equals compares it ordinally ignoring case, so
            // paths differing only in case are equal, and GetHashCode matches that rule. CompareTo
            // orders by culture.
            FilePath = filePath;
            // For example, a path ending in "Backup 1.zip" displays as "Backup 1".
            DisplayText = Path.GetFileNameWithoutExtension(filePath);
            // onDelete is only invoked when the command runs, receiving this item.
            DeleteCommand = new MvxCommand(() => { onDelete.Invoke(this); });
            IsUserBackup = isUserBackup;
        }

        /// <summary>
        /// Constructor allows creation of a stub that has no file path, just a display text, and
        /// can't be deleted.
        /// </summary>
        protected RestorePackageItem(string displayText)
        {
            // A stub keeps FilePath and DeleteCommand null and IsUserBackup false, so all stubs
            // are equal to one another.
            DisplayText = displayText;
        }

        /// <summary>
        /// The full file path
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Short text to display in the view (i.e. filename without path or extension)
        /// </summary>
        public string DisplayText { get; }

        /// <summary>
        /// Deletes this package
        /// </summary>
        public IMvxCommand DeleteCommand { get; }

        /// <summary>
        /// True if this is a user backup
        /// </summary>
        public bool IsUserBackup { get; }

        /// <inheritdoc />
        public int CompareTo(RestorePackageItem other) =>
            string.Compare(FilePath, other.FilePath, StringComparison.CurrentCulture);

        /// <inheritdoc/>
        public override bool Equals(object obj) =>
            obj is RestorePackageItem other
                ? string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase)
                : false;

        /// <inheritdoc/>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath ?? string.Empty);
    }

    /// <summary>
    /// Placeholder restore item representing a label to indicate that no packages have been found.
    /// </summary>
    public class NoPackagesStub : RestorePackageItem
    {
        /// <param name="labelKey">Text of the label to display</param>
        public NoPackagesStub(string labelKey) : base(labelKey)
        {
        }
    }
}
