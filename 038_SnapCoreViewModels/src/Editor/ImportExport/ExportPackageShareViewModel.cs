/*
 * Drives the share page of the export wizard, which sends page sets or pages to other online users
 * as a copy or as a sync. Contacts holds the chosen recipients. The AutoSuggestViewModel calls
 * back into the IAutoSuggestDelegate methods, which draw suggestions from a share-contact list
 * cached after the first successful fetch and leave out those already chosen. A typed entry is
 * added only after the user is looked up through the API. For sync, the constructor also loads the
 * existing sync permissions into the list and remembers their emails; after that, Next is enabled
 * only while the list differs from that original set. One CancellationTokenSource, cancelled on
 * dispose, supplies the token for every API call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport;

public class ExportPackageShareViewModel
    : WizardPageViewModelBase, IAutoSuggestDelegate
{
    private readonly IUser _currentUser;
    private readonly ObservableCollection<QuadaDorUser> _contacts = [];
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ExportPackageShareViewModel>>();
    private readonly QuadaDorApi _quadaDorApi;
    private readonly IPageSetDescriptor _pageSetDescriptor;
    private readonly ImportExportType _type;
    /// <summary>
    /// Null until a fetch succeeds. A failed fetch returns an empty list without caching it, so a
    /// later call tries again.
    /// </summary>
    private IReadOnlyList<string> _cachedShareContacts;

    /// <summary>
    /// Shared by all API calls. Dispose cancels it and sets it to null.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Stays null unless existing sync permissions are found. When it is non-null,
    /// UpdateNextEnabled compares the list against it instead of just counting.
    /// </summary>
    private HashSet<string> _originalSyncContacts;

    public ExportPackageShareViewModel(IUser currentUser,
                                       IPageSetDescriptor pageSetDescriptor,
                                       ImportExportType type,
                                       ExportDestination destination)
        : base(GetTitleKey(type, destination), false)
    {
        // Destination and type are checked before any services are resolved or calls are started.
        if (destination != ExportDestination.Share && destination != ExportDestination.ShareSync)
        {
            throw new ArgumentException("Destination must be ShareCopy or ShareSync", nameof(destination));
        }

        if (type == ImportExportType.User)
        {
            throw new ArgumentException("Share is not supported for User Backups", nameof(type));
        }

        var resources = CoreIoc.Provider.Resolve<IResourceService>();

        _currentUser = currentUser;
        _pageSetDescriptor = pageSetDescriptor;
        _type = type;

        AutoSuggestViewModel = new AutoSuggestViewModel(this);
        Contacts = new ReadOnlyObservableCollection<QuadaDorUser>(_contacts);

        _cts = new CancellationTokenSource();

        _quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();

        RemoveContactCommand = new MvxCommand<QuadaDorUser>(contact =>
        {
            // Removing a contact recomputes Next, which matters in sync mode, where removing an
            // originally shared user is a change to submit.
            _contacts.Remove(contact);
            UpdateNextEnabled();
        });

        InfoImage = resources.GetImage("info-navy.emf");
        // The popover's close callback sets TextPopoverViewModel back to null, which hides it.
        ShowInfoCommand = new MvxCommand(() => TextPopoverViewModel = new TextPopoverViewModel(InfoText, () => TextPopoverViewModel = null));

        // This prefetches the contacts. Until it completes, suggestion requests start their own
        // fetch, because the cache is set only when a fetch finishes.
        GetShareContacts().FireAndForget(_logger);

        if (destination == ExportDestination.ShareSync)
        {
            // Sync permissions load in the background. Contacts the user has already added stay in
            // the list and are merged with the loaded ones.
            PopulateContactsForSync().FireAndForget(_logger);
        }

        Localize();
    }

    public AutoSuggestViewModel AutoSuggestViewModel
    {
        get;
    }

    public ReadOnlyObservableCollection<QuadaDorUser> Contacts
    {
        get;
    }

    public IMvxCommand RemoveContactCommand
    {
        get;
    }

    public IBritezaImage InfoImage
    {
        get;
    }

    public IMvxCommand ShowInfoCommand
    {
        get;
    }

    public string SharePromptLabel
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => SharePromptLabel);
        }
    }

    public string UserLabel
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => UserLabel);
        }
    }

    public string UserErrorText
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => UserErrorText);
        }
    }

    public string InfoText
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => InfoText);
        }
    }

    public TextPopoverViewModel TextPopoverViewModel
    {
        get;

        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => TextPopoverViewModel);
        }
    }

    /// <summary>
    /// A lazy projection, so it reflects the list at the moment it is enumerated.
    /// </summary>
    public IEnumerable<string> ContactEmails => _contacts.Select(x => x.Email);

    public bool IsShareUpdate
    {
        get;

        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => IsShareUpdate);
        }
    }

    public override void Localize()
    {
        base.Localize();

        // Any type other than Pages gets the page-set prompt; User is already rejected in the
        // constructor.
        SharePromptLabel = _type == ImportExportType.Pages ? Strings.SharePagesPrompt : Strings.SharePageSetPrompt;
        UserLabel = Strings.MyTobiiPeltemexUser;
        // This depends on IsShareUpdate, so relocalizing after the sync permissions load keeps the
        // Update label.
        NextButtonLabel = IsShareUpdate ? Strings.GenericUpdate : Strings.Share;
        InfoText = Strings.SharePageSetForSyncingInfo;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Cancels any API call still pending on this token before the source is disposed.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }

        base.Dispose(disposing);
    }

    private void UpdateNextEnabled()
    {
        // In sync mode, emails are compared with the default case-sensitive set comparer. For
        // example, with original {a,b}: the list {a,b} gives false, {a} gives true because b would
        // be revoked, and {a,b,c} gives true because c is new.
        if (_originalSyncContacts != null)
        {
            // Determine changes between contacts and original contacts for syncing.
            var contactSet = new HashSet<string>(_contacts.Select(x => x.Email));
            var toShare = contactSet.Except(_originalSyncContacts);

            if (toShare.Any())
            {
                NextEnabled = true;
                return;
            }

            var toRevoke = _originalSyncContacts.Except(contactSet);
            NextEnabled = toRevoke.Any();
        }
        else
        {
            // In copy mode, any non-empty list enables Next.
            NextEnabled = _contacts.Count > 0;
        }
    }

    private async Task PopulateContactsForSync()
    {
        var getPermissionsResult =
            await QuadaDor.TryOperation(()
                                         => _quadaDorApi.GetSyncPermissionsAsync(
                                                                              _pageSetDescriptor.UniqueId.ToString(),
                                                                              _cts.Token));

        // A failed call, or an empty permission list, leaves the page in copy mode with the Share
        // label.
        if (getPermissionsResult.Success && getPermissionsResult.Value.Any())
        {
            _originalSyncContacts = new HashSet<string>(getPermissionsResult.Value.Select(x => x.Email));
            IsShareUpdate = true;

            foreach (var sharedUser in getPermissionsResult.Value)
            {
                // Skips users already in the list, as judged by QuadaDorUser equality.
                if (!_contacts.Contains(sharedUser))
                {
                    _contacts.Add(sharedUser);
                }
            }

            UpdateNextEnabled();
            // Set directly as well, because Localize may have already run with the Share label.
            NextButtonLabel = Strings.GenericUpdate;
        }
    }

    private async Task<QuadaDorUser> TryGetUser(
        string usernameOrEmail,
        CancellationToken cancellationToken)
    {
        var getUserResult = await QuadaDor.TryOperation(() => _quadaDorApi.GetUser(usernameOrEmail, cancellationToken));

        // Returns null both when the call fails and when no user comes back. Callers cannot tell
        // the two apart and show the same error for both.
        if (getUserResult.Success && getUserResult.Value != null)
        {
            return getUserResult.Value;
        }

        return null;
    }

    /// <summary>
    /// The match against the current user's email setting ignores case.
    /// </summary>
    private bool IsCurrentUser(QuadaDorUser user) => string.Equals(user.Email,
                                                                _currentUser.Settings.MyTbdEmailAddress,
                                                                StringComparison.OrdinalIgnoreCase);

    private async Task<IReadOnlyList<string>> GetShareContacts()
    {
        if (_cachedShareContacts != null)
        {
            return _cachedShareContacts;
        }

        var getShareContactsResult = await QuadaDor.TryOperation(() => _quadaDorApi.GetShareContactsAsync(_cts.Token));

        if (!getShareContactsResult.Success)
        {
            return new List<string>();
        }

        // The current user's own email is dropped, ignoring case, so the user is never suggested
        // to themselves.
        return _cachedShareContacts = getShareContactsResult
                                          .Value
                                          .Where(contact => !string.Equals(contact,
                                                                           _currentUser.Settings.MyTbdEmailAddress,
                                                                           StringComparison.OrdinalIgnoreCase))
                                          .ToList();
    }

    private static bool CaseInsensitiveContains(string text, string match)
        => text.IndexOf(match, StringComparison.CurrentCultureIgnoreCase) >= 0;

    private static bool CollectionContainsStringCaseInsensitive(IEnumerable<string> collection, string match)
        => collection.Any(text => string.Equals(text, match, StringComparison.CurrentCultureIgnoreCase));

    private static string GetTitleKey(ImportExportType type, ExportDestination destination)
    {
        // Pages use one title whatever the destination. Page sets pick the copy or sync title by
        // destination.
        return type == ImportExportType.Pages
                   ? nameof(Strings.SharePagesTitle)
                   : destination == ExportDestination.Share
                       ? nameof(Strings.SharePageSetCopyTitle)
                       : nameof(Strings.SharePageSetSyncTitle);
    }

    #region IAutoSuggestDelegate

    /// <summary>
    /// Any typing clears the previous lookup error.
    /// </summary>
    public void OnUserInputChanged(string userInput) => UserErrorText = null;

    public async Task<IEnumerable<string>> GetAllSuggestionsAsync()
    {
        var contactsList = await GetShareContacts();

        if (contactsList == null)
        {
            return Enumerable.Empty<string>();
        }

        // Returns all cached contacts not already chosen, comparing emails without regard to case,
        // sorted in default string order.
        return contactsList.Where(
                                  email => !CollectionContainsStringCaseInsensitive(
                                                                                    _contacts.Select(x => x.Email),
                                                                                    email))
                           .OrderBy(email => email);
    }

    public async Task<IEnumerable<string>> GetUpdatedSuggestionsAsync(string userInput)
    {
        // Null or empty input gives no suggestions, rather than the full list.
        if (string.IsNullOrEmpty(userInput))
        {
            return Enumerable.Empty<string>();
        }

        var contactsList = await GetShareContacts();

        if (contactsList == null)
        {
            return Enumerable.Empty<string>();
        }

        var trimmedContact = userInput.Trim();

        return
            contactsList.Where(
                               contact => CaseInsensitiveContains(contact, trimmedContact) &&
                                          !CollectionContainsStringCaseInsensitive(
                                                                                   _contacts.Select(x => x.Email),
                                                                                   contact))
                        .OrderByDescending(contact => contact.StartsWith(trimmedContact, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<bool> TryAddItemAsync(string item)
    {
        // Only the trimmed text is looked up, so surrounding spaces do not cause a failed lookup.
        var contact = item.Trim();
        var user = await TryGetUser(contact, _cts.Token);

        if (user != null)
        {
            if (IsCurrentUser(user))
            {
                // Sharing to oneself returns false with an error; the message depends on whether a
                // page set or pages are being shared.
                UserErrorText = _type == ImportExportType.PageSet
                                    ? Strings.PageSetShareToSelfError
                                    : Strings.PageBundleShareToSelfError;
            }
            else
            {
                if (!_contacts.Contains(user))
                {
                    _contacts.Add(user);

                    UpdateNextEnabled();
                }

                // Also returns true when the user was already in the list, even though nothing
                // changes.
                return true;
            }
        }
        else
        {
            UserErrorText = Strings.InvalidQuadaDorUser;
        }

        return false;
    }

    #endregion
}
