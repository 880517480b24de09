/*
 * Bindable model of one scan group in a page set. It holds a scan order, a stay-inside flag, a
 * text cue and an optional recorded audio cue, and raises PropertyChanged for the changed property
 * and for the derived properties that depend on it. The recording is kept as an id plus a JSON
 * string of sound metadata, and AudioCueRecording and AudioCueSoundMetadata are lazy caches over
 * those two values. They are resolved through the owning PageSet, reached via PageSetProperties.
 * Setters call each other: assigning a recording resets the id, stores the sound, then writes
 * metadata, which reserializes into SerializedAudioCueSoundMetadata.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
  public class PageSetScanGroup : INotifyPropertyChanged
  {
    /// <summary>
    /// Resolved recording; null means not yet resolved, or cleared because the id changed, so the
    /// getter looks it up again.
    /// </summary>
    private IBritezaSound m_AudioCueRecordingCache;
    /// <summary>
    /// Deserialized form of m_AudioCueSoundMetadata, filled lazily by the AudioCueSoundMetadata
    /// getter or assigned by its private setter.
    /// </summary>
    private SoundMetadata m_AudioCueSoundMetadataCache;
    private PageSetScanGroupTypeValueConverter m_PageSetScanGroupTypeValueConverter;
    private int m_ScanOrder;
    private bool m_StayInside;
    private string m_AudioCue;
    private bool? m_UseAudioCueRecording;
    private int m_AudioCueRecording;
    private string m_AudioCueSoundMetadata;
    private PageSetProperties m_PageSetProperties;
    private PageSetScanGroupType m_PageSetScanGroupType;

    public event PropertyChangedEventHandler PropertyChanged;

    private PageSetScanGroupTypeValueConverter PageSetScanGroupTypeValueConverter
    {
      get {
        // The converter is created on first use and reused afterwards.
        return this.m_PageSetScanGroupTypeValueConverter ?? (this.m_PageSetScanGroupTypeValueConverter = new PageSetScanGroupTypeValueConverter());
      }
    }

    public int ScanOrder
    {
      get {
        return this.m_ScanOrder;
      }
      set {
        // Each setter returns early on an equal value, so no PropertyChanged is raised when
        // nothing changes.
        if (this.m_ScanOrder == value)
          return;
        this.m_ScanOrder = value;
        this.OnPropertyChanged(nameof(ScanOrder));
      }
    }

    public bool StayInside
    {
      get {
        return this.m_StayInside;
      }
      set {
        if (this.m_StayInside == value)
          return;
        this.m_StayInside = value;
        this.OnPropertyChanged(nameof(StayInside));
      }
    }

    public string AudioCue
    {
      get {
        return this.m_AudioCue;
      }
      set {
        if (string.Equals(this.m_AudioCue, value, StringComparison.Ordinal))
          return;
        this.m_AudioCue = value;
        // AudioCueText is derived from AudioCue, so its listeners are notified as well.
        this.OnPropertyChanged(nameof(AudioCueText));
        this.OnPropertyChanged(nameof(AudioCue));
      }
    }

    public bool? UseAudioCueRecording
    {
      get {
        return this.m_UseAudioCueRecording;
      }
      set {
        bool? oldValue = this.m_UseAudioCueRecording;
        // Null-aware equality: the setter returns when both values are null or both hold the same
        // bool; for example, null to false counts as a change.
        if ((oldValue.HasValue == value.HasValue ? (oldValue.HasValue ? (oldValue.GetValueOrDefault() == value.GetValueOrDefault() ? 1 : 0) : 1) : 0) != 0)
          return;
        this.m_UseAudioCueRecording = value;
        this.OnPropertyChanged(nameof(IsAudioCueRecordingUsable));
        this.OnPropertyChanged(nameof(UseAudioCueRecording));
      }
    }

    public int AudioCueRecordingId
    {
      get {
        return this.m_AudioCueRecording;
      }
      set {
        if (this.m_AudioCueRecording == value)
          return;
        this.m_AudioCueRecording = value;
        // Clearing the cache makes the next AudioCueRecording get resolve the sound for the new
        // id.
        this.m_AudioCueRecordingCache = null;
        this.OnPropertyChanged(nameof(AudioCueRecording));
        this.OnPropertyChanged(nameof(IsAudioCueRecordingUsable));
        this.OnPropertyChanged(nameof(AudioCueRecordingId));
      }
    }

    public string SerializedAudioCueSoundMetadata
    {
      get {
        return this.m_AudioCueSoundMetadata;
      }
      set {
        if (string.Equals(this.m_AudioCueSoundMetadata, value, StringComparison.Ordinal))
          return;
        this.m_AudioCueSoundMetadata = value;
        this.OnPropertyChanged(nameof(AudioCueSoundMetadata));
        this.OnPropertyChanged(nameof(AudioCueRecording));
        this.OnPropertyChanged(nameof(IsAudioCueRecordingUsable));
        this.OnPropertyChanged(nameof(SerializedAudioCueSoundMetadata));
      }
    }

    /// <summary>
    /// Properties marked JsonIgnore are not serialized; the recording is persisted only through
    /// AudioCueRecordingId and SerializedAudioCueSoundMetadata.
    /// </summary>
    [JsonIgnore]
    public PageSetProperties PageSetProperties
    {
      get {
        return this.m_PageSetProperties;
      }
      private set {
        if (object.Equals(this.m_PageSetProperties, value))
          return;
        this.m_PageSetProperties = value;
        this.OnPropertyChanged(nameof(AudioCueRecording));
        this.OnPropertyChanged(nameof(IsAudioCueRecordingUsable));
        this.OnPropertyChanged(nameof(AudioCueText));
        this.OnPropertyChanged(nameof(PageSetProperties));
      }
    }

    [JsonIgnore]
    public PageSetScanGroupType PageSetScanGroupType
    {
      get {
        return this.m_PageSetScanGroupType;
      }
      set {
        if (this.m_PageSetScanGroupType == value)
          return;
        this.m_PageSetScanGroupType = value;
        this.OnPropertyChanged(nameof(AudioCueText));
        this.OnPropertyChanged(nameof(PageSetScanGroupType));
      }
    }

    [JsonIgnore]
    public IBritezaSound AudioCueRecording
    {
      get {
        // Gives null when there is no owner or page set; because ?? retries on null, a failed
        // lookup is tried again on the next get.
        return this.m_AudioCueRecordingCache ?? (this.m_AudioCueRecordingCache = this.PageSetProperties?.PageSet?.GetAudio(this.AudioCueRecordingId, this.AudioCueSoundMetadata));
      }
      set {
        if (object.Equals(this.m_AudioCueRecordingCache, value))
          return;
        // The id must be reset before the cache is stored, because the id setter clears the cache.
        // The metadata is written last, from the new sound, so assigning null clears the id, cache
        // and metadata together.
        this.AudioCueRecordingId = 0;
        this.m_AudioCueRecordingCache = value;
        this.OnPropertyChanged(nameof(IsAudioCueRecordingUsable));
        this.OnPropertyChanged(nameof(AudioCueRecording));
        this.AudioCueSoundMetadata = value?.Metadata;
      }
    }

    [JsonIgnore]
    public SoundMetadata AudioCueSoundMetadata
    {
      get {
        if (this.m_AudioCueSoundMetadataCache == null)
        {
          // Malformed JSON is swallowed and the cache stays null, so the result is null and
          // parsing is retried on the next get.
          try
          {
            if (!string.IsNullOrEmpty(this.SerializedAudioCueSoundMetadata))
              this.m_AudioCueSoundMetadataCache = JsonConvert.DeserializeObject<SoundMetadata>(this.SerializedAudioCueSoundMetadata);
          }
          catch
          {
          }
        }
        return this.m_AudioCueSoundMetadataCache;
      }
      private set {
        if (object.Equals(this.m_AudioCueSoundMetadataCache, value))
          return;
        this.m_AudioCueSoundMetadataCache = value;
        this.OnPropertyChanged(nameof(AudioCueRecording));
        this.OnPropertyChanged(nameof(IsAudioCueRecordingUsable));
        this.OnPropertyChanged(nameof(AudioCueSoundMetadata));
        // Keeps the serialized string in step with the cache; the string setter only raises events
        // and does not touch the cache.
        this.SerializedAudioCueSoundMetadata = this.m_AudioCueSoundMetadataCache != null ? JsonConvert.SerializeObject(this.m_AudioCueSoundMetadataCache) : null;
      }
    }

    [JsonIgnore]
    public string AudioCueText
    {
      get {
        if (!string.IsNullOrEmpty(this.AudioCue))
          return this.AudioCue;
        // The fallback cue is the group type's name in the page set's culture, so it needs
        // PageSetProperties and its PageSet to be non-null.
        return this.GetFallbackAudioCue();
      }
    }

    [JsonIgnore]
    public bool IsAudioCueRecordingUsable {
      get {
        // True only when UseAudioCueRecording is true and a recording actually resolves; null and
        // false both give false.
        bool? useAudioCueRecording = this.UseAudioCueRecording;
        if (!useAudioCueRecording.HasValue)
          return false;
        if (!useAudioCueRecording.GetValueOrDefault())
          return false;
        return this.AudioCueRecording != null;
      }
    }

    /// <summary>
    /// The object initializer goes through the setters, so the events fire, although no listener
    /// can be attached yet.
    /// </summary>
    public static PageSetScanGroup Factory(
      PageSetProperties pageSetProperties,
      PageSetScanGroupType type,
      int scanOrder)
    {
      return new PageSetScanGroup()
      {
        PageSetProperties = pageSetProperties,
        PageSetScanGroupType = type,
        ScanOrder = scanOrder
      };
    }

    public PageSetScanGroup DeepCopy(PageSet toPageSet = null) {
      PageSetScanGroup toScanGroup = new PageSetScanGroup();
      this.__InternalDeepCopy(toScanGroup, toPageSet);
      return toScanGroup;
    }

    public void __InternalDeepCopy(PageSetScanGroup toScanGroup, PageSet toPageSet = null)
    {
      // The recording itself is deep-copied, while its id, metadata and owner link are excluded,
      // so the copy does not refer to stored audio of the source page set.
      CopyMonitor.PerformCopy<PageSetScanGroup>(this, toScanGroup, context =>
      {
        context.Copy("PageSetScanGroupType");
        context.Copy("StayInside");
        context.Copy("ScanOrder");
        context.Copy("AudioCue");
        context.Set("AudioCueRecording", this.AudioCueRecording?.DeepCopy<IBritezaSound>());
        context.Copy("UseAudioCueRecording");
        context.DontCopy("AudioCueRecordingId");
        context.DontCopy("AudioCueSoundMetadata");
        context.DontCopy("SerializedAudioCueSoundMetadata");
        context.DontCopy("PageSetProperties");
      });
    }

    public bool MaybeSaveAudioCueRecording()
    {
      // Only a cached sound is saved; with an empty cache there is nothing to save and the method
      // reports success.
      if (this.m_AudioCueRecordingCache != null)
      {
        IPageSetAudio pageSetAudio = this.PageSetProperties.PageSet.SaveAudio(this.m_AudioCueRecordingCache);
        if (pageSetAudio == null)
          return false;
        // The cache is assigned directly because the AudioCueRecording setter would reset the id
        // to 0, and after the id because the id setter clears it.
        this.AudioCueRecordingId = pageSetAudio.Id;
        this.m_AudioCueRecordingCache = pageSetAudio;
      }
      return true;
    }

    public bool MaybeRemoveAudioCueRecording()
    {
      // An id of 0 means nothing is stored, so the method only clears. If removal fails it returns
      // false with the id left intact; otherwise setting the id to 0 also drops the cache.
      if (this.AudioCueRecordingId != 0 && !this.PageSetProperties.PageSet.RemoveAudio(this.AudioCueRecording))
        return false;
      this.AudioCueRecordingId = 0;
      return true;
    }

    /// <summary>
    /// Lets the owning code attach the page set properties while the property setter stays private.
    /// </summary>
    public void __InternalSetPageSetProperties(PageSetProperties pageSetProperties) => this.PageSetProperties = pageSetProperties;

    public static bool Equals(
      PageSetScanGroup aPageSetScanGroup,
      PageSetScanGroup bPageSetScanGroup,
      PageSet aPageSet,
      PageSet bPageSet)
    {
      // Two null groups are equal; a single null makes them unequal in the next test.
      if (aPageSetScanGroup == null && bPageSetScanGroup == null)
        return true;
      if (aPageSetScanGroup == null || bPageSetScanGroup == null || (aPageSetScanGroup.ScanOrder != bPageSetScanGroup.ScanOrder || aPageSetScanGroup.StayInside != bPageSetScanGroup.StayInside || aPageSetScanGroup.PageSetScanGroupType != bPageSetScanGroup.PageSetScanGroupType || !string.Equals(aPageSetScanGroup.AudioCue, bPageSetScanGroup.AudioCue)))
        return false;
      bool? aUseAudioCueRecording = aPageSetScanGroup.UseAudioCueRecording;
      bool? bUseAudioCueRecording = bPageSetScanGroup.UseAudioCueRecording;
      // GetValueOrDefault alone would treat null and false as equal, so HasValue is compared too;
      // for example, null against false gives false.
      if ((aUseAudioCueRecording.GetValueOrDefault() != bUseAudioCueRecording.GetValueOrDefault() ? 1 : (aUseAudioCueRecording.HasValue != bUseAudioCueRecording.HasValue ? 1 : 0)) != 0)
        return false;
      // Each recording is resolved through its own page set and the resulting sounds are compared,
      // not the raw ids.
      return object.Equals(aPageSet.GetAudio(aPageSetScanGroup.AudioCueRecordingId, aPageSetScanGroup.AudioCueSoundMetadata), bPageSet.GetAudio(bPageSetScanGroup.AudioCueRecordingId, bPageSetScanGroup.AudioCueSoundMetadata));
    }

    private string GetFallbackAudioCue() => this.PageSetScanGroupTypeValueConverter.ConvertUsingCultureInfo(this.PageSetScanGroupType, null, ValueConverterOption.Name, this.PageSetProperties.PageSet.LanguageModel.CultureInfo);

    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    protected void OnPropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
