/*
 * Observable collection of voice picker items grouped under a localized header; Key returns the
 * header so the collection can serve as an IGrouping. Subclasses fill it and react to install and
 * uninstall through the virtual hooks, and FindInsertionIndex lets them insert while keeping the
 * order given by each item's CompareTo. Items removed or replaced are disposed once observers have
 * been notified, and Dispose disposes the items still held. Localize refreshes the header and
 * every item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Snap.Core.Locale;
using MvvmCross.Base;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public abstract class VoiceCategory : ObservableCollection<VoicePickerItemInfoBase>, IGrouping<string, VoicePickerItemInfoBase>, ILocalizable, IDisposable
{
	private readonly ILocalizedTextProvider _headerTextLocalizer;

	protected readonly CultureInfo _primaryCulture;

	protected readonly float? _voicePreviewRate;

	protected readonly float? _voicePreviewVolume;

	public string HeaderText
	{
		get => _headerText;
		private set
		{
			if (string.Equals(_headerText, value, StringComparison.Ordinal))
			{
				return;
			}

			_headerText = value;
			// Key mirrors HeaderText, so bindings to either are notified.
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(HeaderText)));
		}
	}

	protected VoiceCategory(string headerTextKey, CultureInfo primaryCulture, float? voicePreviewRate = null, float? voicePreviewVolume = null) : this(
		new DefaultLocalizedTextProvider(headerTextKey), primaryCulture, voicePreviewRate, voicePreviewVolume)
	{
	}

	protected VoiceCategory(ILocalizedTextProvider headerTextLocalizer, CultureInfo primaryCulture, float? voicePreviewRate = null,
		float? voicePreviewVolume = null)
	{
		_headerTextLocalizer = headerTextLocalizer;
		_primaryCulture = primaryCulture;
		_voicePreviewRate = voicePreviewRate;
		_voicePreviewVolume = voicePreviewVolume;

		// The collection is still empty here, so only the header is set.
		Localize();
	}

	/// <summary>
	/// Never null once constructed, since the constructor sets it through Localize.
	/// </summary>
	private string _headerText = null!;

	public void Dispose()
	{
		// Items stay in the collection; they are only disposed.
		foreach (VoicePickerItemInfoBase voicePickerItemInfo in this)
		{
			voicePickerItemInfo.DisposeIfDisposable();
		}

		GC.SuppressFinalize(this);
	}

	public string Key => HeaderText;

	public void Localize()
	{
		HeaderText = _headerTextLocalizer.GetLocalizedText();
		foreach (VoicePickerItemInfoBase voicePickerItemInfo in this)
		{
			voicePickerItemInfo.Localize();
		}
	}

	public virtual void OnVoiceInstalled(TtsVoiceInfo voiceInfo)
	{
	}

	public virtual void OnVoiceUninstalled(TtsVoiceInfo voiceInfo)
	{
	}

	/// <summary>
	/// Linear scan for the first item that sorts after the new one, so equal items go after the
	/// existing ones. E.g. with [A, C], inserting B: A compares &gt;= 0 so i becomes 1, C compares
	/// &lt; 0 so 1 is returned. An empty collection gives 0.
	/// </summary>
	protected int FindInsertionIndex(VoicePickerItemInfoBase voicePickerItemInfo)
	{
		if (!this.Any())
		{
			return 0;
		}

		var i = 0;
		VoicePickerItemInfoBase? existingItemInfo = this[i];
		while ((existingItemInfo != null) && (voicePickerItemInfo.CompareTo(existingItemInfo, _primaryCulture) >= 0))
		{
			i++;
			existingItemInfo = i < Count ? this[i] : null;
		}

		return i;
	}

	/// <summary>
	/// Each Add raises its own CollectionChanged event.
	/// </summary>
	protected void AddRange(IEnumerable<VoicePickerItemInfoBase> items)
	{
		foreach (VoicePickerItemInfoBase item in items)
		{
			Add(item);
		}
	}

	protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		base.OnCollectionChanged(e);
		// Remove, RemoveAt and replace report the dropped items in OldItems, so they are disposed
		// after observers have been told.
		if (e.OldItems != null)
		{
			foreach (object? oldItem in e.OldItems)
			{
				oldItem.DisposeIfDisposable();
			}
		}
	}
}
