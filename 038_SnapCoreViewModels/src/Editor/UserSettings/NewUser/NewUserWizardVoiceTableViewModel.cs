/*
 * Backs the new-user wizard's voice picker. On construction it loads the installed voices and
 * keeps those that work on this platform and engine. It then fetches downloadable voices and adds
 * only those not already installed. Both sets go into one flat list and a per-product index, from
 * which FilterAndSortVoices builds FilteredVoices using the license, gender, age and search
 * filters and a language-first comparer. Search edits are debounced and applied on the main
 * thread. A failed, uncancelled download fetch is retried once the web connection returns, and
 * disposing reports any selected voice to analytics and cancels pending work.
 */
using MvvmCross.Base;
using Briteza.Tts;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.MixPanel;
using Briteza.LanguageModel.Core;
using Briteza.HardwareInfo;
using Snap.Core.Services.Impl;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardVoiceTableViewModel : PropertyViewModel<NewUserWizardVoiceItem>
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardVoiceTableViewModel>>();
    private readonly Action<NewUserWizardVoiceItem> _onBuySelected;
    private readonly Action<DownloadableItemFetchState> _onDownloadStateChanged;
    private readonly IHardwareInfoProvider _hardwareInfoProvider = CoreIoc.Provider.Resolve<IHardwareInfoProvider>();
    private readonly IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
    private readonly ISnapSas _sasHelper = CoreIoc.Provider.Resolve<ISnapSas>();
    private readonly ITtsEngineRegistry _ttsEngineRegistry = CoreIoc.Provider.Resolve<ITtsEngineRegistry>();
    /// <summary>
    /// Decides whether a product's engine is licensed; it is called for each voice when its item is
    /// created and again for every item in UpdateVoiceLicenses.
    /// </summary>
    private readonly Func<SnapProduct, bool> _voiceEngineLicensedDelegate;
    private readonly IMixPanelService _mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
    private readonly ILanguageDisplayNameProvider _displayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
    private VoiceAge _ageFilter = VoiceAge.Unknown;
    private VoiceGender _genderFilter = VoiceGender.Unknown;
    private string _searchText = string.Empty;
    /// <summary>
    /// Raw result of the last successful download fetch, exposed through GetDownloadableVoices; it
    /// stays null until a fetch succeeds.
    /// </summary>
    private IEnumerable<DownloadableTtsVoiceInfo>? _allDownloadableVoices;
    /// <summary>
    /// Every listed voice in the order added, installed ones first and then downloadable ones. It
    /// is null until the installed list arrives, and FilterAndSortVoices yields an empty list while
    /// it is null.
    /// </summary>
    private List<NewUserWizardVoiceItem>? _allVoiceItems;
    private IEnumerable<NewUserWizardVoiceItem> _filteredVoices = [];
    /// <summary>
    /// Token for the current fetch. It is replaced when a reconnect starts a new downloadable
    /// fetch, and Dispose cancels whichever one is current.
    /// </summary>
    private CancellationTokenSource? _fetchVoicesCts;
    /// <summary>
    /// Identity of the newest debounce: a delayed filter pass runs only if this field still holds
    /// the same instance it was started with.
    /// </summary>
    private CancellationTokenSource? _searchDebounceCts;
    private VoiceLicenseFilter _licenseFilter;
    private IPageSetDescriptor? _pageSetDescriptor;
    /// <summary>
    /// Analytics state passed into the picker-opened event, updated through its out parameter, and
    /// then reused when the selection is reported on dispose.
    /// </summary>
    private MixPanelVoicePickerState _mixPanelState;
    /// <summary>
    /// Holds the same items as _allVoiceItems, grouped by engine product; the Additional license
    /// filter lists one of these groups.
    /// </summary>
    private Dictionary<SnapProduct, List<NewUserWizardVoiceItem>>? _voicesByProduct;
    private string _searchPlaceholder = Strings.SearchVoices;
    /// <summary>
    /// The two cached halves of the placeholder; once both are non-empty, UpdateSearchPlaceholder
    /// never recomputes them.
    /// </summary>
    private string _searchPlaceholderVoiceName = string.Empty;
    private string _searchPlaceholderLanguageName = string.Empty;
    private bool _isLoaded;
    public string NoVoicesLabel { get; } = Strings.NoVoicesForFilter;

    public NewUserWizardVoiceTableViewModel(
        object ownerInstance,
        string voiceProperty,
        IPageSetDescriptor pageSetDescriptor,
        Action<DownloadableItemFetchState> onDownloadStateChanged,
        Action<NewUserWizardVoiceItem> onBuySelected,
        Func<SnapProduct, bool> voiceEngineLicensedDelegate) : base(ownerInstance, voiceProperty)
    {
        _pageSetDescriptor = pageSetDescriptor;
        _onDownloadStateChanged = onDownloadStateChanged;
        _onBuySelected = onBuySelected;
        _voiceEngineLicensedDelegate = voiceEngineLicensedDelegate;
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        CheckmarkImage = resourceService.GetImage("checkmark_green.emf");
        ShoppingCartImage = resourceService.GetImage("shopping_cart_dark.emf");
        // Not awaited, and the logger is handed to FireAndForget. The constructor returns before
        // any voice exists, so FilteredVoices starts empty and IsLoaded starts false.
        PopulateVoicesAsync().FireAndForget(_logger);
    }

    public IBritezaImage CheckmarkImage { get; }
    public IBritezaImage ShoppingCartImage { get; }

    private bool _showLicenseFilter;
    public bool ShowLicenseFilter
    {
        get => _showLicenseFilter;
        private set
        {
            if (_showLicenseFilter == value)
                return;
            _showLicenseFilter = value;
            RaisePropertyChanged(() => ShowLicenseFilter);
        }
    }

    public VoiceLicenseFilter LicenseFilter
    {
        get => _licenseFilter;
        set
        {
            if (_licenseFilter == value)
                return;
            _licenseFilter = value;
            RaisePropertyChanged(() => LicenseFilter);
            // Every filter setter except SearchText reruns the filter at once.
            FilterAndSortVoices();
        }
    }

    private SnapProduct _currentAdditionalVoiceEngine;
    public SnapProduct CurrentAdditionalVoiceEngine
    {
        get => _currentAdditionalVoiceEngine;
        private set
        {
            if (_currentAdditionalVoiceEngine == value)
                return;
            _currentAdditionalVoiceEngine = value;
            RaisePropertyChanged(() => CurrentAdditionalVoiceEngine);
        }
    }

    public VoiceGender GenderFilter
    {
        get => _genderFilter;
        set
        {
            if (_genderFilter == value)
                return;
            _genderFilter = value;
            RaisePropertyChanged(() => GenderFilter);
            FilterAndSortVoices();
        }
    }

    public VoiceAge AgeFilter
    {
        get => _ageFilter;
        set
        {
            if (_ageFilter == value)
                return;
            _ageFilter = value;
            RaisePropertyChanged(() => AgeFilter);
            FilterAndSortVoices();
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Null is stored as empty, so the comparison and the tokenizer never see null.
            var newValue = value ?? string.Empty;
            if (string.Equals(_searchText, newValue, StringComparison.Ordinal))
                return;
            _searchText = newValue;
            RaisePropertyChanged(() => SearchText);

            // Typing waits for the debounce window, so a burst of keystrokes causes one filter
            // pass instead of one per key.
            DebounceFilterAndSortVoices();
        }
    }

    public IPageSetDescriptor? PageSetDescriptor
    {
        get => _pageSetDescriptor;
        set
        {
            if (Equals(_pageSetDescriptor, value)) return;
            _pageSetDescriptor = value;
            RaisePropertyChanged(() => PageSetDescriptor);

            // The page set also drives the sort order, because SortVoices builds its comparer from
            // _pageSetDescriptor.
            FilterAndSortVoices();
        }
    }

    public IEnumerable<NewUserWizardVoiceItem> FilteredVoices
    {
        get => _filteredVoices;
        private set
        {
            // For lists this is a reference check, so a freshly sorted list notifies even when its
            // contents are unchanged.
            if (Equals(_filteredVoices, value))
                return;

            _filteredVoices = value;
            RaisePropertyChanged(() => FilteredVoices);
            // HasNoFilteredVoices depends on both FilteredVoices and IsLoaded, so both setters
            // raise it.
            RaisePropertyChanged(() => HasNoFilteredVoices);
        }
    }

    public bool IsLoaded
    {
        get => _isLoaded;
        private set
        {
            if (_isLoaded == value) return;
            _isLoaded = value;
            RaisePropertyChanged(() => IsLoaded);
            RaisePropertyChanged(() => HasNoFilteredVoices);
        }
    }

    /// <summary>
    /// Stays false until the downloadable fetch has finished, so the empty-list message is not
    /// shown while voices are still loading. For example, a finished load with zero matches gives
    /// true.
    /// </summary>
    public bool HasNoFilteredVoices => IsLoaded && FilteredVoices?.Any() != true;

    public string SearchPlaceholder
    {
        get => _searchPlaceholder;
        private set
        {
            if (string.Equals(_searchPlaceholder, value, StringComparison.Ordinal)) return;
            _searchPlaceholder = value;
            RaisePropertyChanged(() => SearchPlaceholder);
        }
    }

    public IEnumerable<DownloadableTtsVoiceInfo>? GetDownloadableVoices() => _allDownloadableVoices;

    /// <summary>
    /// Reruns the licensing delegate for every item, for example after a purchase. It selects
    /// voiceToSelect only if that voice is now licensed, then recomputes the license filter and the
    /// list.
    /// </summary>
    public void UpdateVoiceLicenses(NewUserWizardVoiceItem? voiceToSelect)
    {
        if (_allVoiceItems is not null)
        {
            foreach (var voice in _allVoiceItems)
            {
                var snapProduct = _sasHelper.GetSnapProductForEngine(voice.EngineId);
                voice.IsLicensed = _voiceEngineLicensedDelegate(snapProduct);
            }
        }

        if (voiceToSelect?.IsLicensed is true)
            Value = voiceToSelect;

        UpdateLicenseFilterProperties();
        FilterAndSortVoices();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Reports the chosen voice, preferring its installed info and otherwise converting the
            // downloadable info.
            if (Value is { } selectedVoice)
            {
                _mixPanelService.TrackVoiceSelected(
                    _logger,
                    _mixPanelState,
                    selectedVoice.InstalledVoiceInfo ?? selectedVoice.DownloadableVoiceInfo?.ToTtsVoiceInfo(),
                    _ttsEngineRegistry);
            }

            // The reconnect handler is subscribed only after a failed fetch; it is removed here in
            // either case.
            _connectionService.StatusChanged -= OnWebConnectionStatusChanged;

            // Nulling the debounce field makes any pending callback see a mismatch and skip its
            // filter pass.
            CancelSearchDebounce();

            _fetchVoicesCts?.Cancel();
            _fetchVoicesCts?.Dispose();
            _fetchVoicesCts = null;
        }
        base.Dispose(disposing);
    }

    private void DebounceFilterAndSortVoices()
    {
        // Cancel any pending debounce timer.
        CancelSearchDebounce();

        // Start a new debounce timer.
        var debounceCts = _searchDebounceCts = new CancellationTokenSource();
        // The local copy is the identity that the delayed callback compares against the field.
        DebounceFilterAndSortVoicesAsync(debounceCts).FireAndForget(_logger);
    }

    private async Task DebounceFilterAndSortVoicesAsync(CancellationTokenSource debounceCts)
    {
        try
        {
            // The debounce window is 250 ms. Cancellation by a newer keystroke or by dispose ends
            // the task quietly.
            await Task.Delay(250, debounceCts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // Filtering changes bound properties, so it runs on the main thread. The delay can finish
        // just before a cancel, which is why the identity check is still needed.
        InvokeOnMainThread(() =>
        {
            // Ignore if a newer search has started or the VM is disposed.
            if (_searchDebounceCts != debounceCts)
                return;
            FilterAndSortVoices();
        });
    }

    private void CancelSearchDebounce()
    {
        _searchDebounceCts?.Cancel();
        _searchDebounceCts?.Dispose();
        _searchDebounceCts = null;
    }

    private IReadOnlyList<SnapProduct> GetUnlicensedVoiceEngines()
    {
        // Lists the products of unlicensed voices in first-appearance order and skips one fixed
        // engine id. For example, items B (product P1), C (P2) and D (P1), all unlicensed, give
        // [P1, P2].
        return _allVoiceItems!
            .Where(v => !v.IsLicensed && !v.EngineId.Equals("C4BB4E8D-2065-4AA5-9D6C-0215F186663E", StringComparison.Ordinal))
            .Select(v => v.VoiceEngineProduct)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Checks if the voice item is suitable for the current platform (so it works reliably)
    /// </summary>
    private bool IsInstalledVoiceAvailableForPlatform(TtsVoiceInfo info)
    {
        // Only check native OS voices.
        if (!_sasHelper.IsNativeEngine(info.EngineUid))
            return true;

        // Non-native voices have already returned true; native voices also pass on any hardware
        // other than iPad or iPhone.
        var hwInfo = _hardwareInfoProvider.GetHardwareInfo();
        if (!(hwInfo.HardwareType is HardwareType.IOSIPad or HardwareType.IOSIPhone))
            return true;

        // Check for novelty voice names (iOS)
        if (AllIos16NoveltyVoices.Contains(info.DisplayName.ToLower()))
            return false;

        return true;
    }

    /// <summary>
    /// Lower-case display names of native iOS novelty voices, which are hidden on iPad and iPhone.
    /// </summary>
    private static readonly string[] AllIos16NoveltyVoices =
    [
        "albert", "bad news", "bahh", "bells", "boing", "bubbles", "cellos",
        "good news", "jester", "organ", "superstar", "trinoids", "whisper", "wobble", "zarvox",
    ];

    /// <summary>
    /// An installed voice is shown only if it passes the platform check and its engine kind is one
    /// of the accepted kinds.
    /// </summary>
    private bool IsInstalledVoiceAvailable(TtsVoiceInfo info)
    {
        if (!IsInstalledVoiceAvailableForPlatform(info))
            return false;

        var engineKind = _ttsEngineRegistry.GetEngineKind(info.EngineUid);

        switch (engineKind)
        {
            // when running an HM17AA, the HM-MFX engine is missing, and since the SAS voices were already downloaded
            // they still show in the list - we don't want to present those voices to the user, so we filter them out here
            case TtsEngineKind.Unknown:
            case TtsEngineKind.AudioRecorder:
            case TtsEngineKind.Android:
                return false;

            case TtsEngineKind.Native:
            case TtsEngineKind.Welderia:
            case TtsEngineKind.WelderiaMov:
            case TtsEngineKind.MicrosoftNeural:
            case TtsEngineKind.Nuance:
            case TtsEngineKind.VoiceKeeper:
            case TtsEngineKind.ElevenLabs:
                return true;

            // Any engine kind not listed above ends up here: the voice is hidden and an error is
            // logged.
            default:
                _logger.LogError("Unknown TTS engine kind for engine " + info.EngineUid + ". This voice will be filtered out. Please update the TTS engine registry to include this engine kind.");
                return false;
        }
    }

    private async Task PopulateVoicesAsync()
    {
        // One token covers both the installed fetch and the downloadable fetch that follows it.
        _fetchVoicesCts = new CancellationTokenSource();
        var installedVoices = await _sasHelper.GetInstalledVoicesAsync(
            removeNonLicensed: false,
            cancellationToken: _fetchVoicesCts.Token);

        // If cancellation was requested during the await, nothing is built.
        if (_fetchVoicesCts.IsCancellationRequested)
            return;

        // Counts every installed voice before any filtering, and updates _mixPanelState for the
        // later selection report.
        _mixPanelService.TrackVoicePickerOpened(
            _logger,
            MixPanelVoicePickerContext.NewUserWizard,
            installedVoices.Count,
            Value?.InstalledVoiceInfo,
            _mixPanelState,
            out _mixPanelState);

        // Creating the lists here is what stops FilterAndSortVoices from returning an empty
        // result.
        _allVoiceItems = [];
        _voicesByProduct = [];
        foreach (var installedVoice in installedVoices.Where(IsInstalledVoiceAvailable))
        {
            var snapProduct = _sasHelper.GetSnapProductForEngine(installedVoice.EngineUid);
            // Each item carries the buy callback and a callback that sets Value when the item is
            // chosen.
            var installedVoiceItem = new NewUserWizardVoiceItem(
                installedVoice,
                snapProduct,
                _voiceEngineLicensedDelegate(snapProduct),
                _sasHelper.IsNativeEngine(installedVoice.EngineUid),
                _onBuySelected,
                voice => Value = voice);

            // Only show voices that are either licensed or not the voice engine that we show the purchase engine.
            if (snapProduct != SnapProduct.TdVoice || installedVoiceItem.IsLicensed)
                AddVoiceTableItem(installedVoiceItem);
        }
        // Installed voices are shown at once, before the downloadable fetch starts.
        UpdateLicenseFilterProperties();
        FilterAndSortVoices();
        UpdateSearchPlaceholder();

        await PopulateDownloadableVoicesAsync(_fetchVoicesCts.Token);
    }

    /// <summary>
    /// Updates the license filter properties based on the current voice items.
    /// </summary>
    private void UpdateLicenseFilterProperties()
    {
        var unlicensedVoiceEngines = GetUnlicensedVoiceEngines();
        // Only the first unlicensed product is offered. For example, [P1, P2] gives P1, while an
        // empty list gives Unknown and hides the license filter.
        CurrentAdditionalVoiceEngine = unlicensedVoiceEngines.Count > 0
            ? unlicensedVoiceEngines[0]
            : SnapProduct.Unknown;
        ShowLicenseFilter = CurrentAdditionalVoiceEngine != SnapProduct.Unknown;
    }

    private void FilterAndSortVoices()
    {
        // This branch covers the time before the installed voices have loaded.
        if (_allVoiceItems is null || _voicesByProduct is null)
        {
            FilteredVoices = [];
            return;
        }

        IEnumerable<NewUserWizardVoiceItem> candidates;
        if (ShowLicenseFilter)
        {
            // Additional shows every item grouped under CurrentAdditionalVoiceEngine; any other
            // filter value shows licensed voices only.
            if (LicenseFilter == VoiceLicenseFilter.Additional)
                candidates = _voicesByProduct[CurrentAdditionalVoiceEngine];
            else
                candidates = _allVoiceItems.Where(v => v.IsLicensed);
        }
        else
        {
            // With no unlicensed product to offer, every item is a candidate.
            candidates = _allVoiceItems;
        }

        // The search text is tokenized once per pass. A gender or age of Unknown means that filter
        // is off.
        var queryTokens = VoiceSearchMatcher.Tokenize(_searchText);
        var filtered = candidates.Where(v =>
            (GenderFilter == VoiceGender.Unknown || v.Gender == GenderFilter) &&
            (AgeFilter == VoiceAge.Unknown || v.Age == AgeFilter) &&
            VoiceSearchMatcher.Matches(queryTokens, v.SearchableTerms));

        // Sorting also turns the lazy query into a list, so the filters are evaluated here.
        FilteredVoices = SortVoices(filtered);
    }

    private async Task PopulateDownloadableVoicesAsync(CancellationToken cancellationToken)
    {
        // The outcome is read through result.Success and result.Value rather than by catching an
        // exception here.
        var result = await QuadaDor.TryOperation(() =>
            CoreIoc.Provider.Resolve<QuadaDorApi>().GetVoicesAsync(cancellationToken));

        if (result.Success)
        {
            // A successful fetch with a null value is treated as an empty catalog.
            _allDownloadableVoices = result.Value ?? [];
            ShowDownloadableVoices(_allDownloadableVoices);
            _onDownloadStateChanged?.Invoke(DownloadableItemFetchState.Done);
        }
        else if (!cancellationToken.IsCancellationRequested)
        {
            _onDownloadStateChanged?.Invoke(DownloadableItemFetchState.NoConnection);
            _connectionService.StatusChanged += OnWebConnectionStatusChanged;
        }
        // Set on every path, including failure, so the empty-list message can appear when only
        // installed voices are available.
        IsLoaded = true;
    }

    private void ShowDownloadableVoices(IEnumerable<DownloadableTtsVoiceInfo> allDownloadableVoices)
    {
        foreach (var downloadableVoiceInfo in allDownloadableVoices)
        {
            // The scan also covers downloadable items added earlier in this loop, so a repeated
            // engine, name and language entry is skipped as well.
            if (_allVoiceItems!.Any(installed => IsAlreadyInstalled(installed, downloadableVoiceInfo)))
                continue;

            var snapProduct = _sasHelper.GetSnapProductForEngine(downloadableVoiceInfo.EngineId);
            var downloadableVoiceItem = new NewUserWizardVoiceItem(
                downloadableVoiceInfo,
                snapProduct,
                _voiceEngineLicensedDelegate(snapProduct),
                _sasHelper.IsNativeEngine(downloadableVoiceInfo.EngineId),
                _onBuySelected,
                voice => Value = voice);

            // Only show voices that are either licensed or not the voice engine that we show the purchase engine.
            if (snapProduct != SnapProduct.TdVoice || downloadableVoiceItem.IsLicensed)
                AddVoiceTableItem(downloadableVoiceItem);
        }
        UpdateLicenseFilterProperties();
        FilterAndSortVoices();
        UpdateSearchPlaceholder();
    }

    /// <summary>
    /// A downloadable voice whose (EngineID, Display Name, Language) matches an installed voice
    /// is the same voice the user already has. Only the Quality may differ — and we want to hide
    /// those from the downloadable list. Match case-insensitively and ignore the underscore /
    /// hyphen difference between language codes (en_US vs en-US).
    /// </summary>
    private static bool IsAlreadyInstalled(NewUserWizardVoiceItem installed, DownloadableTtsVoiceInfo downloadable) =>
        installed.EngineId == downloadable.EngineId
        && string.Equals(installed.DisplayName, downloadable.DisplayName, StringComparison.OrdinalIgnoreCase)
        && string.Equals(NormalizeLanguage(installed.Language), NormalizeLanguage(downloadable.LanguageCode), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// For example, "en_US" becomes "en-US" and null becomes empty, so the two spellings compare
    /// equal.
    /// </summary>
    private static string NormalizeLanguage(string? language) =>
        (language ?? string.Empty).Replace('_', '-');

    /// <summary>
    /// Picks the search placeholder from the voice names and languages in the
    /// user's catalog (installed + downloadable). The placeholder is computed once and then
    /// kept stable for the VM's lifetime so the user isn't surprised by it changing as they type
    /// or as new voices load.
    /// </summary>
    private void UpdateSearchPlaceholder()
    {
        // Once computed, keep the placeholder stable for the VM's lifetime — re-rolling it
        // on every voice add event behind the user's back feels broken.
        if (string.IsNullOrEmpty(_searchPlaceholderVoiceName) || string.IsNullOrEmpty(_searchPlaceholderLanguageName))
        {
            // Candidates come from every item currently listed, both installed and downloadable.
            var voices = _allVoiceItems is null
                ? new List<VoiceSearchPlaceholderHelper.VoiceEntry>()
                : _allVoiceItems.ConvertAll(v => new VoiceSearchPlaceholderHelper.VoiceEntry(
                    v.DisplayName,
                    v.Language));

            // The culture comes from the page set's language and is null when there is no page
            // set.
            var cultureInfo = _pageSetDescriptor is null
                ? null
                : Briteza.LanguageModel.Core.LanguageUtilities.TryGetCultureInfo(_pageSetDescriptor.IsoLanguageCode, false);

            VoiceSearchPlaceholderHelper.PickCandidates(
                voices,
                cultureInfo,
                _displayNameProvider,
                out var voiceName,
                out var languageName);

            // Only non-empty results are kept, so a later call, such as the one after the
            // download, can fill in a missing half.
            if (!string.IsNullOrEmpty(voiceName))
                _searchPlaceholderVoiceName = voiceName;
            if (!string.IsNullOrEmpty(languageName))
                _searchPlaceholderLanguageName = languageName;
        }

        // If only one half is known, for example a voice name with no language name, the plain
        // default text is shown until both exist.
        SearchPlaceholder = string.IsNullOrEmpty(_searchPlaceholderVoiceName) || string.IsNullOrEmpty(_searchPlaceholderLanguageName)
            ? Strings.SearchVoices
            : string.Format(Strings.SearchVoicesPlaceholderFormat, _searchPlaceholderVoiceName, _searchPlaceholderLanguageName);
    }

    private void AddVoiceTableItem(NewUserWizardVoiceItem voiceTableItem)
    {
        // Both collections are updated together so that the Additional filter and the full list
        // always hold the same items.
        _allVoiceItems!.Add(voiceTableItem);
        if (!_voicesByProduct!.TryGetValue(voiceTableItem.VoiceEngineProduct, out var _voiceByEngineID))
            _voicesByProduct[voiceTableItem.VoiceEngineProduct] = _voiceByEngineID = [];
        _voiceByEngineID.Add(voiceTableItem);
    }

    /// <summary>
    /// Sort voices in this order:
    /// - Page set language
    /// - Then in this order:
    ///    - Licensed
    ///    - Non-native engine
    ///    - Multilingual for the page set language
    ///    - Display name
    /// </summary>
    private List<NewUserWizardVoiceItem> SortVoices(IEnumerable<NewUserWizardVoiceItem> voices)
    {
        // A new comparer is built for every sort, which reads the page set's language codes each
        // time.
        return voices
            .OrderBy(v => v, new VoiceItemComparer(_pageSetDescriptor!))
            .ToList();
    }

    private void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
    {
        // Going offline is ignored. On the first change back to online the handler unsubscribes,
        // so each failure leads to a single retry.
        if (!webConnectionAvailable)
            return;

        _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
        _onDownloadStateChanged?.Invoke(DownloadableItemFetchState.Retrieving);
        // The new token replaces the old one, so Dispose cancels the retry.
        _fetchVoicesCts = new CancellationTokenSource();
        PopulateDownloadableVoicesAsync(_fetchVoicesCts.Token).FireAndForget(_logger);
    }

    private class VoiceItemComparer : IComparer<NewUserWizardVoiceItem>
    {
        private readonly CultureNameComparer _cultureNameComparer;
        /// <summary>
        /// Language codes of the bundled page set; they may be null, in which case the multilingual
        /// step is skipped.
        /// </summary>
        private readonly string[]? _pageSetLanguageCodes;

        public VoiceItemComparer(IPageSetDescriptor pageSetDescriptor)
        {
            _cultureNameComparer = new CultureNameComparer(Briteza.LanguageModel.Core.LanguageUtilities.TryGetCultureInfo(pageSetDescriptor.IsoLanguageCode, false));
            _pageSetLanguageCodes = CoreIoc.Provider.Resolve<IBundledPageSetService>().GetLanguageCodes(pageSetDescriptor.ContentIdentifier);
        }

        public int Compare(NewUserWizardVoiceItem? x, NewUserWizardVoiceItem? y)
        {
            // First order by language
            var languageOrder = _cultureNameComparer.Compare(x!.Language, y!.Language);
            if (languageOrder != 0)
                return languageOrder;

            // Then sort 'unlicensed' items to the end (i.e. licensed voices first)
            if (x.IsLicensed && !y!.IsLicensed)
                return -1;
            if (!x.IsLicensed && y!.IsLicensed)
                return 1;

            // Then sort with non-native engines first
            if (!x.IsNativeEngine && y!.IsNativeEngine)
                return -1;
            if (x.IsNativeEngine && !y!.IsNativeEngine)
                return 1;

            // Then, if the page set has more than one language, sort multi-lingual voices for its first language first
            if (_pageSetLanguageCodes?.Length > 1)
            {
                // Sort multi-lingual for the page set language first
                if (x.IsMultilingualForLanguage(_pageSetLanguageCodes[0]) && !y!.IsMultilingualForLanguage(_pageSetLanguageCodes[0]))
                    return -1;
                if (!x.IsMultilingualForLanguage(_pageSetLanguageCodes[0]) && y!.IsMultilingualForLanguage(_pageSetLanguageCodes[0]))
                    return 1;
            }

            // Finally, sort by display name (case insensitively)
            return string.Compare(x.DisplayName, y!.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
