/*
 * Lists the font family names bundled with the app and those installed on the system, and turns a
 * family name into a font reference or asset path. App fonts are read from the package's
 * Assets/Data/Fonts folder into a cache keyed by family name. The cache is filled on first use and
 * rebuilt whenever the current UI culture changes, because the family names are requested in that
 * culture. Every public member that touches app fonts calls MaybeBuildAppFontCache first.
 */
using PInvoke;
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Services;
using Windows.ApplicationModel;
using Windows.Storage;
using Microsoft.Graphics.Canvas.Text;
using System.Globalization;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
/// Delivers summaries of the available fonts to the ViewModel layer
/// using only WinUI data types.
/// </summary>
public class WinUiFontService : IFontService
{
    #region PublicProperties

    public IEnumerable<string> AppFontFamilies
    {
        get
        {
            MaybeBuildAppFontCache();

            // Each cache key equals its entry's family name, so every bundled family appears once.
            return _appFonts.Select(kvp => kvp.Value.FamilyName).OrderBy(v => v);
        }
    }

    /// <summary>
    /// The system list is queried fresh on every access, using the lowercased name of the current
    /// UI culture, and is not cached like the app fonts.
    /// </summary>
    public IEnumerable<string> SystemFontFamilies
    {
        get
        {
            // Fastest way I know to get this list:
            return CanvasFontSet.GetSystemFontSet().GetPropertyValues(CanvasFontPropertyIdentifier.FamilyName, CultureInfo.CurrentUICulture.Name.ToLower()).Select(family => family.Value).OrderBy(v => v);
        }
    }

    public IEnumerable<string> DistinctSystemFontFamilies
    {
        get
        {
            // A system family is dropped when an app font has the same name; Contains uses
            // case-sensitive string equality.
            return this.SystemFontFamilies.Where(v => !this.AppFontFamilies.Contains(v)).OrderBy(v => v);
        }
    }

    #endregion
    #region PublicBehavior

    public string GetBestMatchingFontId(string familyName, bool bold)
    {
        if (string.IsNullOrEmpty(familyName))
        {
            // A null or empty name falls back to a fixed default.
            return "Segoe";
        }

        MaybeBuildAppFontCache();

        _appFonts.TryGetValue(familyName, out var file);
        if (file != null)
        {
            return "ms-appx:///Assets/Data/Fonts/" + file.FileName + "#" + file.FamilyName;
        }
            
        return familyName;


    }

    public string GetAppFamilyFontPath(string familyName)
    {
        if (string.IsNullOrEmpty(familyName))
        {
            return null;
        }

        MaybeBuildAppFontCache();

        _appFonts.TryGetValue(familyName, out var file);

        if (file != null)
        {
            // The path is relative to the package install folder; the method returns null when the
            // family is not bundled.
            return "Assets/Data/Fonts/" + file.FileName;
        }

        return null;
    }
    #endregion

    #region PrivateBehavior

    /// <summary>
    /// Maps family name to its font file; the field is null until the first build.
    /// </summary>
    private Dictionary<string, AppFontFile> _appFonts;
    private CultureInfo _cachedCulture;

    private class AppFontFile
    {
        public AppFontFile(string fileName, string familyName)
        {
            this.FileName = fileName;
            this.FamilyName = familyName;
        }

        public string FileName
        {
            get;
        }

        public string FamilyName
        {
            get;
        }
    }

    private void MaybeBuildAppFontCache()
    {
        // A cache built under a different UI culture is discarded, because its family names were
        // read in that culture.
        if (_appFonts != null && Equals(_cachedCulture, CultureInfo.CurrentUICulture))
        {
            return;
        }

        _cachedCulture = CultureInfo.CurrentUICulture;
        _appFonts = new Dictionary<string, AppFontFile>();
        var languageCulture = _cachedCulture.Name.ToLower();

        var fonts = System.IO.Directory.GetFiles(System.IO.Path.Combine(Package.Current.InstalledLocation.Path,
            "Assets", "Data", "Fonts"));
        foreach (var fullPath in fonts)
        {
            var fileName = System.IO.Path.GetFileName(fullPath);
            var fontSet = new CanvasFontSet(new Uri("ms-appx:///Assets/Data/Fonts/" + fileName));
            foreach (var family in fontSet.GetPropertyValues(CanvasFontPropertyIdentifier.FamilyName, languageCulture))
            {
                // One font file can add several families; when two files declare the same family,
                // the file enumerated later overwrites the earlier one.
                _appFonts[family.Value] = new AppFontFile(fileName, family.Value);
            }
        }
    }

    #endregion
};
