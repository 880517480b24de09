using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

using Windows.ApplicationModel;
using Windows.Storage;

using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
/// Exposes package identity, version history and build properties for the running app. The
/// constructor does all its work once. It reads the package version, then updates flags in
/// LocalSettings to detect a first launch or a launch after an update. It then loads build
/// properties from a bundled XML file. The getters only return these stored values, so later
/// changes to settings are not seen by an existing instance.
/// </summary>
public class WinUiApplicationInfo : IApplicationInfo
{
    private const string HasLaunchedSettingKey = @"HasLaunchedOnce";
    private const string ThisVersionSettingKey = @"ThisVersion";
    private const string LastVersionSettingKey = @"LastVersion";
    private const string ServerOverrideTag = @"SnapServerDefaultOverride";
    private const string AppTypeTag = @"AppType";
    private const string BuildDateTag = @"BuildDate";
    private const string ReleasePhaseTag = @"ReleasePhase";

    private readonly Package _currentPackage;
    private readonly bool _isFirstRun;
    private readonly bool _isFirstRunAfterUpdate;
    private readonly Version _lastVersion;
    private readonly Version _version;

    private AppBuildProperties _appBuildProperties;

    public WinUiApplicationInfo()
    {
        _currentPackage = Package.Current;
        var currentPackageAppVersion = _currentPackage.Id.Version;
        _version = new Version(
            currentPackageAppVersion.Major,
            currentPackageAppVersion.Minor,
            currentPackageAppVersion.Build,
            currentPackageAppVersion.Revision);

        var settings = ApplicationData.Current.LocalSettings.Values;
        // Only the key's presence matters. It is written on the first launch, and every later
        // launch finds it.
        if (TryGetSetting(HasLaunchedSettingKey, out _))
        {
            _isFirstRun = false;
        }
        else
        {
            _isFirstRun = true;
            SetSetting(HasLaunchedSettingKey, true);
        }

        var thisVersionStr = GetSetting(ThisVersionSettingKey, @"0.0.0.0");
        var settingsVersion = Version.Parse(thisVersionStr);
        if (_version > settingsVersion)
        {
            _isFirstRunAfterUpdate = !_isFirstRun && new Version(_version.Major, _version.Minor) > new Version(settingsVersion.Major, settingsVersion.Minor);
            // The previously stored version becomes LastVersion. This happens only when the
            // version rises, so an equal or lower version keeps the older record.
            SetSetting(LastVersionSettingKey, thisVersionStr);
            SetSetting(ThisVersionSettingKey, _version.ToString());
        }
        else
        {
            _isFirstRunAfterUpdate = false;
        }

        var lastVersionStr = GetSetting(LastVersionSettingKey, @"0.0.0.0");
        _lastVersion = Version.Parse(lastVersionStr);

        InitializeBuildProperties();
    }

    public string GetLocalizedApplicationName()
    {
        // Any display name containing "Freemium" is replaced by a fixed name. Other names are
        // returned unchanged.
        if (_currentPackage.DisplayName.Contains(@"Freemium"))
        {
            return @"SnapCoreFirst";
        }

        return _currentPackage.DisplayName;
    }

    public string GetPublisherName()
    {
        return _currentPackage.PublisherDisplayName;
    }

    public string GetFullName(string separator)
    {
        // A null or empty separator becomes a single space, giving "Publisher App".
        if (string.IsNullOrEmpty(separator))
        {
            separator = @" ";
        }

        return GetPublisherName() + separator + GetLocalizedApplicationName();
    }

    public string GetBundleIdentifier()
    {
        return _currentPackage.Id.FullName;
    }

    public Version GetVersion()
    {
        return _version;
    }

    public Version GetLastVersion()
    {
        return _lastVersion;
    }

    public bool IsFirstRun()
    {
        return _isFirstRun;
    }

    public bool IsFirstRunAfterUpdate()
    {
        return _isFirstRunAfterUpdate;
    }

    public Uri GetLogo()
    {
        return _currentPackage.Logo;
    }

    public string GetEan()
    {
        return @"7340074601950";
    }

    public AppBuildProperties GetAppBuildProperties()
    {
        return _appBuildProperties;
    }

    private void InitializeBuildProperties()
    {
        var serverOverride = string.Empty;
        var appType = AppType.Public;
        var buildDate = DateTime.MaxValue;
        var releasePhase = ReleasePhase.Alpha;
        // Defaults are stored first, so if the file cannot be read or parsed the method returns
        // and these values remain.
        _appBuildProperties = new AppBuildProperties(serverOverride, appType, buildDate, releasePhase);

        var doc = new global::Windows.Data.Xml.Dom.XmlDocument();
        try
        {
            // The async storage calls are blocked on with GetResult, so the constructor finishes
            // only after the file has been read.
            var propFile = StorageFile.GetFileFromApplicationUriAsync(new Uri(@"ms-appx:///Properties/SnapProperties.xml")).AsTask().GetAwaiter().GetResult();
            var propsXml = global::Windows.Storage.FileIO.ReadTextAsync(propFile).AsTask().GetAwaiter().GetResult();
            doc.LoadXml(propsXml);
        }
        catch
        {
            return;
        }

        try
        {
            // Each element is parsed in its own try block, so a bad or missing element falls back
            // to its own default without affecting the others.
            serverOverride = doc.GetElementsByTagName(ServerOverrideTag).FirstOrDefault()?.InnerText ?? string.Empty;
        }
        catch
        {
        }

        try
        {
            appType = Enum.TryParse<AppType>(doc.GetElementsByTagName(AppTypeTag).FirstOrDefault()?.InnerText, out var appTypeValue) ? appTypeValue : AppType.Public;
        }
        catch
        {
        }

        try
        {
            // Dates are parsed with the "en" culture so the result does not depend on the user's
            // locale. Failure gives DateTime.MaxValue.
            buildDate = DateTime.TryParse(doc.GetElementsByTagName(BuildDateTag).FirstOrDefault()?.InnerText, new CultureInfo(@"en"), DateTimeStyles.None, out var dateTimeValue) ? dateTimeValue : DateTime.MaxValue;
        }
        catch
        {
        }

        try
        {
            releasePhase = Enum.TryParse<ReleasePhase>(doc.GetElementsByTagName(ReleasePhaseTag).FirstOrDefault()?.InnerText, out var releasePhaseValue) ? releasePhaseValue : ReleasePhase.Alpha;
        }
        catch
        {
        }

        _appBuildProperties = new AppBuildProperties(serverOverride, appType, buildDate, releasePhase);
    }

    private static bool TryGetSetting(string name, out object value)
    {
        var settings = ApplicationData.Current.LocalSettings.Values;
        return settings.TryGetValue(name, out value);
    }

    private static void SetSetting(string name, object value)
    {
        var settings = ApplicationData.Current.LocalSettings.Values;
        settings[name] = value;
    }

    /// <summary>
    /// [Optional] lets callers omit the default, which then becomes default(T).
    /// </summary>
    private static T GetSetting<T>(string name, [Optional] T defaultValue)
    {
        var settings = ApplicationData.Current.LocalSettings.Values;
        if (settings.TryGetValue(name, out var value))
        {
            // The stored object is cast directly to T, so the stored type must match what the
            // caller asks for.
            return (T)value;
        }

        return defaultValue;
    }
}
