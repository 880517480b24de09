/*
 * Fills itself once, at construction, from the installed voices, resolving the TTS manager from
 * the container to look up each voice's engine, and adds the kept voices in sorted order.
 * Afterwards the install and uninstall hooks keep it current by inserting at the sorted position
 * or removing the matching item, adding or removing the message item as the category becomes empty
 * or non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Snap.Core.Ioc;
using Briteza.LanguageModel.Core;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

/// <summary>
/// Lists installed voices, leaving out native-engine voices and the engine matched by
/// isWelderiaMovEngine. An empty result shows a message item instead.
/// </summary>
public class InstalledVoiceCategory : VoiceCategory
{
	public InstalledVoiceCategory(IReadOnlyList<TtsVoiceInfo> allInstalledVoices, CultureInfo primaryCulture, float? voicePreviewRate,
		float? voicePreviewVolume) : base("InstalledHeader", primaryCulture, voicePreviewRate, voicePreviewVolume)
	{
		var ttsManager = CoreIoc.Provider.Resolve<ITtsMngr>();
		var items = new List<InstalledVoicePickerItemInfo>();

		foreach (var voiceInfo in allInstalledVoices)
		{
			var engine = ttsManager.GetEngine(voiceInfo.EngineUid);
			// Plain ordinal, case-sensitive comparison against a fixed engine id string.
			bool isWelderiaMovEngine = string.Equals(voiceInfo.EngineUid, "3639BEDB-E939-44CB-9A5B-558CCA3A1439");
			if (engine is not INativeEngine && !isWelderiaMovEngine)
			{
				items.Add(new InstalledVoicePickerItemInfo(voiceInfo, _voicePreviewRate, _voicePreviewVolume));
			}
		}

		if (items.Any())
		{
			items.Sort(new VoicePickerItemComparer(_primaryCulture));
			AddRange(items);
		}
		else
		{
			ShowNoVoicesInstalled();
		}
	}

	public override void OnVoiceInstalled(TtsVoiceInfo voiceInfo)
	{
		// Checked before inserting: true only while no voice item exists, when the no-voices
		// message may be present.
		bool removeNoVoicesMessage = !this.Any(item => item is InstalledVoicePickerItemInfo);
		base.OnVoiceInstalled(voiceInfo);

		if (removeNoVoicesMessage)
		{
			VoicePickerItemInfoBase? messageItemInfo = this.FirstOrDefault(item => item is MessageVoicePickerItemInfo);
			if (messageItemInfo != null)
			{
				Remove(messageItemInfo);
			}
		}

		var itemInfo = new InstalledVoicePickerItemInfo(voiceInfo, _voicePreviewRate, _voicePreviewVolume);
		int insertAt = FindInsertionIndex(itemInfo);
		Insert(insertAt, itemInfo);
	}

	public override void OnVoiceUninstalled(TtsVoiceInfo voiceInfo)
	{
		base.OnVoiceUninstalled(voiceInfo);
		int index = FindVoiceIndex(voiceInfo);
		if (index >= 0)
		{
			RemoveAt(index);
		}

		// The message appears only once nothing at all is left in the collection.
		if (!this.Any())
		{
			ShowNoVoicesInstalled();
		}
	}

	/// <summary>
	/// Matches on engine id, case-insensitive display name and ConformToDotNet language; only
	/// installed items count, and -1 means none matched.
	/// </summary>
	protected int FindVoiceIndex(TtsVoiceInfo voiceInfo)
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i] is InstalledVoicePickerItemInfo installedVoicePickerItemInfo && installedVoicePickerItemInfo.EngineId == voiceInfo.EngineUid &&
			    string.Equals(installedVoicePickerItemInfo.DisplayName, voiceInfo.DisplayName, StringComparison.OrdinalIgnoreCase) &&
			    string.Equals(LanguageUtilities.ConformToDotNet(installedVoicePickerItemInfo.LanguageKey), LanguageUtilities.ConformToDotNet(voiceInfo.Language),
				    StringComparison.Ordinal))
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Adds without clearing, so callers use it only when no voice items remain.
	/// </summary>
	protected void ShowNoVoicesInstalled()
	{
		Add(new MessageVoicePickerItemInfo("NoVoicesInstalled", false));
	}
}
