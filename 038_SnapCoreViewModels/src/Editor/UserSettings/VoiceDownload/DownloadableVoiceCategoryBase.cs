/*
 * Keeps a picker category of voices that can be downloaded but are not yet installed. It starts
 * with a gathering message, which OnDownloadableVoicesAvailable replaces: each downloadable voice
 * is checked against the installed ones on engine id, display name and normalized language, and
 * the voices not installed that the subclass accepts are sorted and shown. The full downloadable
 * list is kept so the install and uninstall hooks can find a voice again. They move it out of or
 * back into the category, keeping the two bookkeeping lists in step with the shown items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;
using Briteza.LanguageModel.Core;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public abstract class DownloadableVoiceCategoryBase : VoiceCategory
{
	/// <summary>
	/// Supplies the installs in progress, so a voice already being downloaded gets an item built
	/// from its install token.
	/// </summary>
	protected readonly IDownloaderService<IDownloadableTtsVoiceInfo> _voiceDownloaderService;

	/// <summary>
	/// Last list passed to OnDownloadableVoicesAvailable, null before the first call;
	/// GetDownloadableVoiceInfo searches it.
	/// </summary>
	private IReadOnlyList<IDownloadableTtsVoiceInfo>? _allDownloadableVoices;

	/// <summary>
	/// Downloadable voices, not installed, that the subclass predicate rejected; they get no picker
	/// item.
	/// </summary>
	protected readonly List<IDownloadableTtsVoiceInfo> _voicesNotUsedInThisCategory = new List<IDownloadableTtsVoiceInfo>();

	/// <summary>
	/// Downloadable voices, not installed, that the subclass predicate accepted; each has a picker
	/// item in this collection.
	/// </summary>
	protected readonly List<IDownloadableTtsVoiceInfo> _voicesUsedInThisCategory = new List<IDownloadableTtsVoiceInfo>();

	/// <summary>
	/// Subclass rule deciding which voices this category shows; called once per voice on each full
	/// rebuild and on each uninstall.
	/// </summary>
	protected abstract bool ShowVoiceInThisCategory(IDownloadableTtsVoiceInfo downloadableVoice);

	protected DownloadableVoiceCategoryBase(IDownloaderService<IDownloadableTtsVoiceInfo> voiceDownloaderService, CultureInfo primaryCulture,
		ILocalizedTextProvider localizedTextProvider) : base(localizedTextProvider, primaryCulture)
	{
		_voiceDownloaderService = voiceDownloaderService;

		// Placeholder shown until a full rebuild or a connection error clears the collection.
		Add(new MessageVoicePickerItemInfo("GatheringAvailableVoices", true));
	}

	private static bool DisplayNamesMatchForEngine(string engineUid, string installedName, string downloadableName)
	{
		// For the WelderiaMovHelper engine both names are normalized first, so names differing
		// only in what NormalizeVoiceName changes still match; other engines compare the raw
		// names, ignoring case.
		if (WelderiaMovHelper.IsWelderiaMovEngine(engineUid))
		{
			installedName = WelderiaMovHelper.NormalizeVoiceName(installedName);
			downloadableName = WelderiaMovHelper.NormalizeVoiceName(downloadableName);
		}

		return string.Equals(installedName, downloadableName, StringComparison.OrdinalIgnoreCase);
	}

	public virtual void OnDownloadableVoicesAvailable(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, IReadOnlyList<IDownloadableTtsVoiceInfo> allDownloadableVoices)
	{
		_voicesUsedInThisCategory.Clear();
		_voicesNotUsedInThisCategory.Clear();
		Clear();

		// Stored before the null check, so a null list also makes later GetDownloadableVoiceInfo
		// lookups return null.
		_allDownloadableVoices = allDownloadableVoices;

		// With either list null the category is left empty, without even a message item.
		if (allInstalledVoices == null || allDownloadableVoices == null)
		{
			return;
		}

		// Fetched once per rebuild and shared by every item built in the loop.
		IReadOnlyList<IInstallToken> voiceInstallsInProgress = _voiceDownloaderService.GetInstallsInProgress();

		var items = new List<InstalledOrDownloadableVoicePickerItemBase>();
		foreach (IDownloadableTtsVoiceInfo downloadableVoiceInfo in allDownloadableVoices)
		{
			// A voice counts as installed when engine id, display name and language all match, the
			// languages being run through ConformToDotNet and compared ordinally; such voices go
			// into neither list.
			bool foundInstalled = allInstalledVoices.Any(voice => voice.EngineUid == downloadableVoiceInfo.EngineId &&
			                                                      DisplayNamesMatchForEngine(downloadableVoiceInfo.EngineId, voice.DisplayName, downloadableVoiceInfo.DisplayName) &&
			                                                      string.Equals(LanguageUtilities.ConformToDotNet(voice.Language), LanguageUtilities.ConformToDotNet(downloadableVoiceInfo.LanguageCode),
				                                                      StringComparison.Ordinal));
			if (foundInstalled)
			{
				continue;
			}

			if (ShowVoiceInThisCategory(downloadableVoiceInfo))
			{
				_voicesUsedInThisCategory.Add(downloadableVoiceInfo);
				InstalledOrDownloadableVoicePickerItemBase itemInfo = FactoryVoicePickerItem(downloadableVoiceInfo, voiceInstallsInProgress);

				items.Add(itemInfo);
			}
			else
			{
				_voicesNotUsedInThisCategory.Add(downloadableVoiceInfo);
			}
		}

		// Items are sorted once and then added; when none are accepted the category stays empty
		// rather than showing the ShowNoVoicesAvailable message.
		if (items.Any())
		{
			items.Sort(new VoicePickerItemComparer(_primaryCulture));
			AddRange(items);
		}
	}

	/// <summary>
	/// Drops every item, including the gathering placeholder, and shows one message from the
	/// caller's key.
	/// </summary>
	public void OnNoServerConnectionAvailable(string errorMessageKey)
	{
		Clear();
		Add(new MessageVoicePickerItemInfo(errorMessageKey, false));
	}

	public override void OnVoiceInstalled(TtsVoiceInfo voiceInfo)
	{
		base.OnVoiceInstalled(voiceInfo);

		// If the voice was just installed, we need to remove the installed voice from the downloadable list.
		int index = FindVoiceIndex(voiceInfo);
		// Removing the item also disposes it through VoiceCategory.OnCollectionChanged.
		if (index >= 0)
		{
			RemoveAt(index);
		}

		// The voice leaves whichever bookkeeping list holds it; a voice absent from the last
		// downloadable list leaves both lists unchanged.
		IDownloadableTtsVoiceInfo? downloadableVoiceInfo = GetDownloadableVoiceInfo(voiceInfo);
		if (downloadableVoiceInfo != null)
		{
			_voicesUsedInThisCategory.Remove(downloadableVoiceInfo);
			_voicesNotUsedInThisCategory.Remove(downloadableVoiceInfo);
		}
	}

	public override void OnVoiceUninstalled(TtsVoiceInfo voiceInfo)
	{
		base.OnVoiceUninstalled(voiceInfo);

		// If the voice was just uninstalled, we need to add it back to downloadable voice list (if the user can download it again)
		IDownloadableTtsVoiceInfo? uninstalledDownloadableVoiceInfo = GetDownloadableVoiceInfo(voiceInfo);
		// Null when no downloadable list has arrived yet or it does not contain this voice, so
		// nothing is re-added.
		if (uninstalledDownloadableVoiceInfo == null)
		{
			return;
		}

		if (ShowVoiceInThisCategory(uninstalledDownloadableVoiceInfo))
		{
			_voicesUsedInThisCategory.Add(uninstalledDownloadableVoiceInfo);
			IReadOnlyList<IInstallToken> voiceInstallsInProgress = _voiceDownloaderService.GetInstallsInProgress();
			InstalledOrDownloadableVoicePickerItemBase itemInfo = FactoryVoicePickerItem(uninstalledDownloadableVoiceInfo, voiceInstallsInProgress);
			// Inserted at its sorted position so the order set by the full rebuild holds.
			int insertAt = FindInsertionIndex(itemInfo);
			Insert(insertAt, itemInfo);
		}
		else
		{
			_voicesNotUsedInThisCategory.Add(uninstalledDownloadableVoiceInfo);
		}
	}

	protected bool MatchesCurrentLocale(string languageCode)
	{
		CultureInfo? cultureInfo = LanguageUtilities.TryGetCultureInfo(languageCode, true);
		// Compares only the two-letter language, using Strings.Culture when no primary culture is
		// set; e.g. "en-GB" with a primary culture of en-US gives "en" == "en", true. A code that
		// yields no culture gives false.
		return cultureInfo is not null && cultureInfo.TwoLetterISOLanguageName == (_primaryCulture?.TwoLetterISOLanguageName ?? Strings.Culture.TwoLetterISOLanguageName);
	}

	protected int FindVoiceIndex(TtsVoiceInfo voiceInfo)
	{
		for (int i = 0; i < Count; i++)
		{
			// Only downloadable items are checked, so message items are skipped; returns -1 when
			// none matches.
			if (this[i] is DownloadableVoicePickerItemInfo downloadableVoicePickerItemInfo && downloadableVoicePickerItemInfo.EngineId == voiceInfo.EngineUid &&
			    DisplayNamesMatchForEngine(voiceInfo.EngineUid, voiceInfo.DisplayName, downloadableVoicePickerItemInfo.DisplayName) &&
			    string.Equals(LanguageUtilities.ConformToDotNet(downloadableVoicePickerItemInfo.LanguageKey), LanguageUtilities.ConformToDotNet(voiceInfo.Language),
				    StringComparison.Ordinal))
			{
				return i;
			}
		}

		return -1;
	}

	protected virtual InstalledOrDownloadableVoicePickerItemBase FactoryVoicePickerItem(IDownloadableTtsVoiceInfo downloadableVoiceInfo, IEnumerable<IInstallToken> voiceInstallsInProgress)
	{
	    // A token whose ItemInfo equals the voice yields an item bound to that running install;
	    // otherwise a plain downloadable item is built.
	    IInstallToken? token = voiceInstallsInProgress.FirstOrDefault(token => Equals(token.ItemInfo, downloadableVoiceInfo));

		return token != null ? new DownloadableVoicePickerItemInfo(token) : new DownloadableVoicePickerItemInfo(downloadableVoiceInfo);
	}

	protected void ShowNoVoicesAvailable()
	{
		// Replaces all content with a single message item.
		Clear();
		Add(new MessageVoicePickerItemInfo("NoVoicesAvailable", false));
	}

	protected IDownloadableTtsVoiceInfo? GetDownloadableVoiceInfo(TtsVoiceInfo voiceInfo) => _allDownloadableVoices?.FirstOrDefault(voice => voice.EngineId == voiceInfo.EngineUid &&
		DisplayNamesMatchForEngine(voiceInfo.EngineUid, voiceInfo.DisplayName, voice.DisplayName) &&
		string.Equals(LanguageUtilities.ConformToDotNet(voice.LanguageCode), LanguageUtilities.ConformToDotNet(voiceInfo.Language), StringComparison.Ordinal));
}
