using Snap.Core.Common;
using System;

namespace Snap.Core.Common;

public enum SnapUriCategory
{
    HelpVideo,

    // Generic URI category - can be used to launch any external application that acts generically
    Static
}

/// <summary>
/// Members number implicitly from zero. Inserting one mid-list shifts every later value wherever
/// these are stored or compared as numbers.
/// </summary>
public enum SnapStaticUri
{
    /// <summary>
    /// Uri to pathways.org
    /// </summary>
    GetPathways,

    /// <summary>
    /// Uri to pathways.org/introguide/index.php
    /// </summary>
    PathwaysIntro,

    /// <summary>
    /// Uri to Snap UserManual shortcut file (pdf)
    /// </summary>
    UserManual,

    /// <summary>
    /// Uri to Snap VideosWebsite shortcut file (website)
    /// </summary>
    Videos,

    /// <summary>
    /// Uri to Snap Videos shortcut file (pdf)
    /// </summary>
    Knowledge,

    /// <summary>
    /// Uri to uploaded Eula doc.  Should be the most recent version from BritezaOnline.
    /// </summary>
    Eula,

    /// <summary>
    /// Uri to an uploaded user data report guide.
    /// </summary>
    DataReports,

    /// <summary>
    /// Uri to the Data Privacy Policy
    /// </summary>
    PrivacyPolicy,

    /// <summary>
    /// Uri to the official pageset download location.
    /// </summary>
    PageSet,

    /// <summary>
    /// Uri for the release notes PDF
    /// </summary>
    ReleaseNotes,

    /// <summary>
    /// Url for the Content Release Notes PDF
    /// </summary>
    ContentReleaseNotes,

    /// <summary>
    /// Url for Boardmaker Online web app
    /// </summary>
    BoardmakerOnline,

    /// <summary>
    /// Url for the Google Partners Program of a given language
    /// </summary>
    GooglePartners,
    GoogleServicesPrivacy,

    /// <summary>
    /// Unsupported. Replaced by g-activity.appspot.com
    /// </summary>
    GoogleActivity,

    GoogleTermsOfService,
    GooglePrivacyPolicy,
    UsingGoogleGuide,
    GoogleTutorialVideos,
    QuadaDor,
    QuadaDorStore,
    QuadaDorTokens,
    QuadaDorCreateAccount,
    QuadaDorProAccount,
    /// <summary>
    /// The member name equals StaticUriKeys.Installer.RootKey, so renaming it breaks any lookup
    /// made by name.
    /// </summary>
    TdAppInstaller,
    GetCurrentCountry,
    UnsupportedGoogleLanguages,
    GoogleAssistantRpcEndpoint,
    WelderiaMovAccount,
    ElevenLabsApiKey,
    AccessIncludedProducts,
}
