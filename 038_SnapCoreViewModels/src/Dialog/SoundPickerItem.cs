/*
 * Holds a sound file's full path and file name, or, for a placeholder, only a display text with no
 * path. Items are ordered by file name using the culture given at construction.
 */
using System;
using System.Globalization;
using System.IO;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Dialog;

[AddINotifyPropertyChangedInterface]
public class SoundPickerItem : IComparable<SoundPickerItem>
{
    private readonly CultureInfo _cultureInfo;

    public SoundPickerItem(string filePath, CultureInfo cultureInfo, bool isDummy = false)
    {
        _cultureInfo = cultureInfo;
        if (isDummy)
        {
            // For a placeholder, the text goes into FileName and FilePath stays null; the picker
            // dialog relies on that null to refuse the selection.
            FileName = filePath;
            return;
        }

        FilePath = filePath;
        var fileName = Path.GetFileName(filePath);
        // A path ending in a separator gives an empty name, and a null path gives null; both leave
        // FileName as an empty string.
        if (!string.IsNullOrEmpty(fileName))
        {
            FileName = fileName;
        }
        else
        {
            FileName = string.Empty;
        }
    }

    public string FileName { get; }

    public string FilePath { get; }

    public int CompareTo(SoundPickerItem other)
    {
        // The comparison is case-sensitive and uses the stored culture. other must not be null,
        // since its FileName is read.
        return string.Compare(FileName, other.FileName, false, _cultureInfo);
    }
}
