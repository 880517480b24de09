/*
 * A What's New modal with a versioned title, a bullet list built from resource strings, a
 * screenshot for the version, and links to release notes and the privacy policy. The constructor
 * resolves its services and works out the major.minor version and the screenshot. It then creates
 * the commands and calls Localize, which fills every text property. Localize can be called again
 * to refresh texts from Strings.Culture, but the screenshot is chosen only once, here. Done closes
 * the modal with Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Content;

public class WhatsNewViewModel : ModalViewModel, ILocalizable
{
    private readonly string _appVersionString;

    private readonly IPageSetDescriptor _pageSetDescriptor;

    private readonly IResourceService _resourceService;

    public WhatsNewViewModel(IPageSetDescriptor pageSetDescriptor, Action<ModalResult> resultAction) : base(resultAction)
    {
        var snapModel = CoreIoc.Provider.Resolve<SnapApplication>();

        _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        _pageSetDescriptor = pageSetDescriptor;
        var version = CoreIoc.Provider.Resolve<IApplicationInfo>()
            .GetVersion();
        // Example: version 5.2.1 gives "5.2", which is used for both the title and the screenshot
        // names.
        _appVersionString = $"{version.Major}.{version.Minor}";
        ScreenshotImage = TryGetScreenshotFor(_appVersionString, _pageSetDescriptor.IsoLanguageCode);

        OpenSoftwareReleaseNotesCommand = new MvxCommand(
            () =>
            {
                // _logger comes from a field initializer, so it is already set when this lambda
                // runs.
                snapModel.LaunchStaticUri(SnapStaticUri.ReleaseNotes)
                    .FireAndForget(_logger);
            });

        OpenPrivacyPolicyCommand = new MvxCommand(
            () =>
            {
                snapModel.LaunchStaticUri(SnapStaticUri.PrivacyPolicy)
                    .FireAndForget(_logger);
            });

        DoneCommand = new MvxCommand(
            () =>
            {
                Close(ModalResult.Ok);
            });

        Localize();
    }

    private string _titleText;

    public string TitleText
    {
        get { return _titleText; }
        private set
        {
            if (string.Equals(_titleText, value, StringComparison.Ordinal))
            {
                return;
            }

            _titleText = value;
            RaisePropertyChanged(() => TitleText);
        }
    }

    private IBritezaImage _screenshotImage;

    public IBritezaImage ScreenshotImage
    {
        get { return _screenshotImage; }
        private set
        {
            if (Equals(_screenshotImage, value))
            {
                return;
            }

            _screenshotImage = value;
            RaisePropertyChanged(() => ScreenshotImage);
        }
    }

    private IEnumerable<string> _bullets;

    public IEnumerable<string> Bullets
    {
        get { return _bullets; }
        private set
        {
            if (Equals(_bullets, value))
            {
                return;
            }

            _bullets = value;
            RaisePropertyChanged(() => Bullets);
        }
    }

    /// <summary>
    /// A plain substring test, so any code containing "de", such as "de_DE", adds the note.
    /// </summary>
    private bool ShowGermanNoteBullet => _pageSetDescriptor.IsoLanguageCode.Contains("de");

    private string _releaseNotesBulletText;

    public string ReleaseNotesBulletText
    {
        get { return _releaseNotesBulletText; }
        private set
        {
            if (string.Equals(_releaseNotesBulletText, value, StringComparison.Ordinal))
            {
                return;
            }

            _releaseNotesBulletText = value;
            RaisePropertyChanged(() => ReleaseNotesBulletText);
        }
    }

    private string _softwareReleaseNotesText;

    public string SoftwareReleaseNotesText
    {
        get { return _softwareReleaseNotesText; }
        private set
        {
            if (string.Equals(_softwareReleaseNotesText, value, StringComparison.Ordinal))
            {
                return;
            }

            _softwareReleaseNotesText = value;
            RaisePropertyChanged(() => SoftwareReleaseNotesText);
        }
    }

    private string _privacyPolicyBulletText;

    public string PrivacyPolicyBulletText
    {
        get { return _privacyPolicyBulletText; }
        private set
        {
            if (string.Equals(_privacyPolicyBulletText, value, StringComparison.Ordinal))
            {
                return;
            }

            _privacyPolicyBulletText = value;
            RaisePropertyChanged(() => PrivacyPolicyBulletText);
        }
    }

    private string _privacyPolicyLinkText;

    public string PrivacyPolicyLinkText
    {
        get { return _privacyPolicyLinkText; }
        private set
        {
            if (string.Equals(_privacyPolicyLinkText, value, StringComparison.Ordinal))
            {
                return;
            }

            _privacyPolicyLinkText = value;
            RaisePropertyChanged(() => PrivacyPolicyLinkText);
        }
    }

    /// <summary>
    /// The privacy policy section is always hidden, even though its texts and command are still
    /// prepared.
    /// </summary>
    public bool ShowPrivacyPolicy => false;

    public IMvxCommand OpenSoftwareReleaseNotesCommand { get; }

    public IMvxCommand OpenPrivacyPolicyCommand { get; }

    private string _doneText;

    public string DoneText
    {
        get
        {
            return _doneText;
        }

        private set
        {
            if (string.Equals(_doneText, value, StringComparison.Ordinal))
            {
                return;
            }

            _doneText = value;
            RaisePropertyChanged(() => DoneText);
        }
    }

    public IMvxCommand DoneCommand { get; }

    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WhatsNewViewModel>>();

    public void Localize()
    {
        // WhatsNewInSnap_Bullets holds comma-separated resource keys; empty entries between commas
        // are dropped.
        TitleText = string.Format(Strings.WhatsNewInSnapTitleFormat, _appVersionString ?? "");

        var bullets = Strings.WhatsNewInSnap_Bullets.Split(new[]
        {
            ','
        }, StringSplitOptions.RemoveEmptyEntries);

        // Select is lazy, so the resource lookups run again each time Bullets is enumerated. A key
        // missing from the resources gives null, which concatenates as empty text after the
        // bullet.
        Bullets = bullets.Select(bk =>
        {
            // Every whitespace character in the entry is counted, not only leading ones, and the
            // count becomes the indent. Example: " Key2" gives one space before the bullet.
            var leadingSpaces = bk.Count(char.IsWhiteSpace);
            var key = Strings.ResourceManager.GetString(bk.Trim(), Strings.Culture);
            return GetBulletText(leadingSpaces, key);
        });

        if (ShowGermanNoteBullet)
        {
            var germanNote = GetBulletText(0, Strings.WhatsNewInSnap_GermanNote);
            // Append wraps the lazy sequence, so the note always comes last.
            Bullets = Bullets.Append(germanNote);
        }

        ReleaseNotesBulletText = GetBulletText(0, Strings.WhatsNewInSnap_ReleaseNotes_Part1);
        SoftwareReleaseNotesText = Strings.SoftwareReleaseNotes;
        PrivacyPolicyBulletText = GetBulletText(0, Strings.WhatsNewInSnap_PrivacyPolicy_Part1);
        PrivacyPolicyLinkText = Strings.PrivacyPolicy;
        DoneText = Strings.GenericDone;
    }

    private IBritezaImage TryGetScreenshotFor(string version, string isoCode)
    {
        // Example: version "5.2" with code "en_US" uses the part before the underscore, put
        // through ConformToIso. If that language-specific image is missing, the version-only image
        // is tried.
        var languageImage = _resourceService.GetImage(
            $"WhatsNew_{version}_{(isoCode.Split('_').First()).ConformToIso()}.png");
        return languageImage ??
               _resourceService.GetImage("WhatsNew_" + version + ".png");
    }

    private static string GetBulletText(int leadingSpaces, string text)
    {
        // PadLeft pads to leadingSpaces plus one character, which puts exactly leadingSpaces
        // spaces before the bullet. Example: 2 gives "  • text".
        return "•".PadLeft(leadingSpaces + "•".Length) + " " + text;
    }
}
