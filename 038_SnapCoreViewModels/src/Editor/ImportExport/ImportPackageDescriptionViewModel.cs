/*
 * A popover for an import package's description text that can also carry the PackageInfoItem it
 * describes. The constructors chain down to the base TextPopoverViewModel, and the string-only
 * constructor leaves PackageInfo null.
 */
using System;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport;

public sealed class ImportPackageDescriptionViewModel : TextPopoverViewModel
{
    public ImportPackageDescriptionViewModel(PackageInfoItem packageInfo, Action onClose)
        : this(packageInfo, packageInfo.DescriptionText, onClose)
    {
    }

    public ImportPackageDescriptionViewModel(PackageInfoItem packageInfo, string description, Action onClose)
        : this(description, onClose) => PackageInfo = packageInfo;

    public ImportPackageDescriptionViewModel(string description, Action onClose)
        : base(description, onClose)
    {
    }

    public PackageInfoItem PackageInfo
    {
        get;
    }
}
