/*
 * Persists the link between a page and one element, either a button or a message window, together
 * with per-link language, audio cue, colours and access overrides. Audio metadata and access
 * overrides are stored as JSON strings in columns and turned back into objects on first read. The
 * element is loaded lazily through a one-to-one query, or a new element is created when nothing
 * can be loaded. Save and Remove run inside the owning page's save transaction and touch the
 * audio, the row and the element in a fixed order.
 */
using PropertyChanged;
using Snap.Core.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Briteza.LanguageModel.Core;
using Path = System.IO.Path;
using SQLite.Net.Interop;

namespace Snap.Core.EntityModel
{
	[AddINotifyPropertyChangedInterface]
	public class ElementReference : IElement, INotifyPropertyChanged
	{
		private AccessSettingOverrides _accessSettingOverrides;
		private IBritezaSound _audioCueRecording;
		private SoundMetadata _audioCueSoundMetadata;
		private PersistedElement _element;
		/// <summary>
		/// Null means no type has been assigned yet. SetElementType allows exactly one assignment.
		/// </summary>
		private ElementType? _elementType;
		private string _language;
		private ILanguageModel _languageModel;
		/// <summary>
		/// Holds JSON read from the column until the AccessSettingOverrides getter parses it.
		/// </summary>
		private string _serializedAccessSettingOverrides;

		public ElementReference()
		{

		}

		/// <summary>
		/// With its own language set, the model is fetched from the page set once and cached until
		/// Language changes. Otherwise the page's model is returned on every read and is not
		/// cached.
		/// </summary>
		[Ignore]
		public ILanguageModel LanguageModel => _language != null ? _languageModel ?? (_languageModel = Page?.PageSet?.GetLanguageModel(_language)) : Page?.LanguageModel;

		[Ignore]
		public IBritezaSound AudioCueRecording
		{
			// The loaded recording is cached. While Page or PageSet is missing the result is null
			// and nothing is cached, so the next read tries again.
			get => _audioCueRecording ?? (_audioCueRecording = Page?.PageSet?.GetAudio(AudioCueRecordingId, AudioCueSoundMetadata));
			// The metadata is assigned last, and its setter writes the JSON column, so the stored
			// metadata matches the new recording.
			set
			{
				if (Equals(_audioCueRecording, value)) return;
				AudioCueRecordingId = 0; // Will be updated when the audio is saved.
				_audioCueRecording = value;
				OnPropertyChanged(Properties.IsAudioCueRecordingUsable);
				OnPropertyChanged(Properties.AudioCueRecording);
				AudioCueSoundMetadata = value?.Metadata;
			}
		}

		[Ignore]
		public SoundMetadata AudioCueSoundMetadata
		{
			get
			{
				// Invalid JSON is swallowed and the field stays null, so every later read parses
				// the string again.
				if (_audioCueSoundMetadata == null)
				{
					try
					{
						if (!string.IsNullOrEmpty(SerializedAudioCueSoundMetadata))
						{
							_audioCueSoundMetadata = JsonConvert.DeserializeObject<SoundMetadata>(SerializedAudioCueSoundMetadata);
						}
					}
					catch
					{
						// Ignore. Will return null.
					}
				}

				return _audioCueSoundMetadata;
			}
			private set
			{
				if (Equals(_audioCueSoundMetadata, value)) return;
				_audioCueSoundMetadata = value;
				OnPropertyChanged(Properties.AudioCueRecording);
				OnPropertyChanged(Properties.IsAudioCueRecordingUsable);
				OnPropertyChanged(Properties.AudioCueSoundMetadata);
				// Keeps the persisted string column in step with the object, so Insert and Update
				// store the current metadata.
				SerializedAudioCueSoundMetadata = _audioCueSoundMetadata != null ? JsonConvert.SerializeObject(_audioCueSoundMetadata) : null;
			}
		}

		/// <summary>
		/// A null UseAudioCueRecording counts as false. Reading AudioCueRecording here can load the
		/// audio from the page set.
		/// </summary>
		[Ignore]
		public bool IsAudioCueRecordingUsable => UseAudioCueRecording == true && AudioCueRecording != null;

		[Ignore]
		public AccessSettingOverrides AccessSettingOverrides
		{
			get
			{
				// Pending JSON is parsed once. With no JSON at all, an empty object is created so
				// that EyeGazeDwellTime can be written into it.
				if (_accessSettingOverrides == null && !string.IsNullOrEmpty(SerializedAccessSettingOverrides))
				{
					_accessSettingOverrides = JsonConvert.DeserializeObject<AccessSettingOverrides>(SerializedAccessSettingOverrides);
					// Clearing the pending string makes GetSerializedAccessSettingOverrides
					// serialize from the object from now on, so later edits reach the column.
					_serializedAccessSettingOverrides = null;
				}
				else if (_accessSettingOverrides == null && string.IsNullOrEmpty(SerializedAccessSettingOverrides))
				{
					_accessSettingOverrides = new AccessSettingOverrides();
				}

				return _accessSettingOverrides;
			}
			private set
			{
				if (Equals(_accessSettingOverrides, value)) return;
				_accessSettingOverrides = value;
				OnPropertyChanged(Properties.EyeGazeDwellTime);
				OnPropertyChanged(Properties.SerializedAccessSettingOverrides);
				OnPropertyChanged(Properties.AccessSettingOverrides);
			}
		}

		[Ignore]
		public int? EyeGazeDwellTime
		{
			get => AccessSettingOverrides?.EyeGazeDwellTime;
			set
			{
				if (EyeGazeDwellTime == value) return;
				// Goes through the getter, which creates or parses the overrides object when
				// needed.
				AccessSettingOverrides.EyeGazeDwellTime = value;
				OnPropertyChanged(Properties.EyeGazeDwellTime);
			}
		}

		/// <summary>
		/// Assigns the type through its setter, which fixes it for the life of the instance.
		/// </summary>
		public static ElementReference Factory(ElementType elementType)
		{
			return new ElementReference
			{
				ElementType = elementType
			};
		}

		/// <summary>
		/// Unparsed JSON is returned unchanged. Otherwise the object is serialized only while a
		/// dwell time is set. Setting the dwell time to 500 stores the object's JSON, and setting
		/// it back to null stores null.
		/// </summary>
		private string GetSerializedAccessSettingOverrides() => _serializedAccessSettingOverrides ?? (_accessSettingOverrides?.EyeGazeDwellTime != null ? JsonConvert.SerializeObject(_accessSettingOverrides) : null);
		private void SetSerializedAccessSettingOverrides(string serializedAccessSettingOverrides) => _serializedAccessSettingOverrides = serializedAccessSettingOverrides;

		/// <summary>
		/// Builds an unsaved copy. Identity fields, the page link and the audio id keep their
		/// defaults so a later save inserts new rows. Colours get fresh instances from their ARGB
		/// values, the recording and the element are deep copied into the target page set, and
		/// access overrides travel only through their serialized string.
		/// </summary>
		public ElementReference DeepCopy(IPageSet toPageSet = null)
		{
			var elementReference = Factory(ElementType);
			if (elementReference == null) return null;
			CopyMonitor.PerformCopy(this, elementReference, context =>
			{
				context.DontCopy(nameof(ElementType));
				context.Copy(nameof(Language));
				context.Copy(nameof(AudioCue));
				context.Set(nameof(AudioCueRecording), AudioCueRecording?.DeepCopy());
				context.Copy(nameof(UseAudioCueRecording));
				context.DontCopy(nameof(AudioCueRecordingId));
				context.DontCopy(nameof(AudioCueSoundMetadata));
				context.DontCopy(nameof(SerializedAudioCueSoundMetadata));
				context.Set(nameof(ForegroundColor), ForegroundColor != null ? new BritezaColor(ForegroundColor.ARGB) : null);
				context.Set(nameof(BackgroundColor), BackgroundColor != null ? new BritezaColor(BackgroundColor.ARGB) : null);
				context.Copy(nameof(SerializedAccessSettingOverrides));
				context.DontCopy(nameof(AccessSettingOverrides));
				context.DontCopy(nameof(EyeGazeDwellTime));
				context.DontCopy(nameof(Id));
				context.DontCopy(nameof(PageId));
				context.DontCopy(nameof(Page));
				context.Set(nameof(Element), Element?.DeepCopy(toPageSet));
			});
			elementReference.Element.__InternalSetElementReference(elementReference); // This is required when fully restoring, as new links are setup after the initial load.
			return elementReference;
		}

		/// <summary>
		/// Page has a private setter, so this is how the owning page attaches itself.
		/// </summary>
		public void __InternalSetPage(Page page) => Page = page;

		#region Element Retrieval

		/// <summary>
		/// Element types without an entry get no query, and GetElement then falls back to
		/// FactoryElement.
		/// </summary>
		private static readonly Dictionary<ElementType, IElementReferenceQuery> ElementTypeQueries = new Dictionary<ElementType, IElementReferenceQuery>
		{
			{ElementType.Button, new ElementReferenceQuery<Button>()},
			{ElementType.MessageWindow, new ElementReferenceQuery<MessageWindowElement>()}
		};

		/// <summary>
		/// An unassigned type reads as the enum's default value.
		/// </summary>
		private ElementType GetElementType() => _elementType ?? default(ElementType);

		private void SetElementType(ElementType value)
		{
			if (_elementType != null)
				throw new InvalidOperationException("An ElementReference cannot change its type.");
			_elementType = value;
		}

		private string GetLanguage() => _language;

		private void SetLanguage(string language)
		{
			_languageModel = null;
			// The language is normalized through LanguageUtilities.ConformToIso. The cached model
			// is dropped so LanguageModel fetches it again for the new language.
			_language = language != null ? LanguageUtilities.ConformToIso(language) : null;
		}

		private PersistedElement GetElement()
		{
			// On the first read, the element is looked up with the type's one-to-one query in the
			// page set's database. If there is no page, no page set, no query or no result, a new
			// element is created instead. Either result is cached.
			if (_element == null)
			{
				ElementTypeQueries.TryGetValue(ElementType, out var query);
				_element = Page?.PageSet?.Execute(db => query?.Execute(db, this)) ?? FactoryElement();
			}

			return _element;
		}

		private void SetElement(PersistedElement element) => _element = element;

		private PersistedElement FactoryElement()
		{
			PersistedElement element = null;
			switch (ElementType)
			{
				case ElementType.Button:
					element = Button.Factory();
					break;
				case ElementType.MessageWindow:
					element = MessageWindowElement.Factory();
					break;
			}

			// Only Button and MessageWindow can be created here. Any other type throws.
			if (element == null)
				throw new NotImplementedException($"Not sure how to factory an element of type {ElementType}. This is a developer error requiring further investigation.");
			// Links the new element back to this reference.
			element.__InternalSetElementReference(this);
			return element;
		}

		private interface IElementReferenceQuery
		{
			PersistedElement Execute(SQLiteConnection db, ElementReference parent);
		}

		/// <summary>
		/// Wraps a one-to-one query on the Element property for one concrete element type, so the
		/// type map can hold every type behind one interface.
		/// </summary>
		private class ElementReferenceQuery<TChild> : IElementReferenceQuery where TChild : PersistedElement
		{
			private readonly OneToOneQuery<ElementReference, TChild> _query;

			public ElementReferenceQuery()
			{
				_query = new OneToOneQuery<ElementReference, TChild>(nameof(ElementReference.Element));
			}

			public PersistedElement Execute(SQLiteConnection db, ElementReference parent) => _query.Execute(db, parent);
		}

		#endregion

		#region Save/Remove

		/// <summary>
		/// Zero means the row has not been inserted yet. DoSave inserts in that case and updates
		/// otherwise.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; private set; }
		public string Language { get => GetLanguage(); set {
			// Compared ordinally against the stored, already normalized value.
			if (string.Equals(_language, value, StringComparison.Ordinal)) return;
			SetLanguage(value);
			OnPropertyChanged(Properties.LanguageModel);
			OnPropertyChanged(Properties.Language);
		} }
		public string AudioCue { get; set; }
		public bool? UseAudioCueRecording { get; set; }
		public BritezaColor ForegroundColor { get; set; }
		public BritezaColor BackgroundColor { get; set; }
		/// <summary>
		/// Zero means no saved recording. DoRemove checks it before removing audio.
		/// </summary>
		[Indexed]
		public int AudioCueRecordingId { get; set; }
		public string SerializedAudioCueSoundMetadata { get; private set; }
		/// <summary>
		/// The getter works out the column value from the pending JSON or the overrides object. The
		/// setter stores raw JSON for lazy parsing.
		/// </summary>
		public string SerializedAccessSettingOverrides { get => GetSerializedAccessSettingOverrides(); private set {
			if (string.Equals(_serializedAccessSettingOverrides, value, StringComparison.Ordinal)) return;
			SetSerializedAccessSettingOverrides(value);
			OnPropertyChanged(Properties.AccessSettingOverrides);
			OnPropertyChanged(Properties.EyeGazeDwellTime);
			OnPropertyChanged(Properties.SerializedAccessSettingOverrides);
		} }
		[OneToOne]
		public PersistedElement Element { get => GetElement(); private set {
			if (Equals(_element, value)) return;
			SetElement(value);
			OnPropertyChanged(Properties.Element);
		} }
		[ForeignKey(typeof(Page))]
		public int PageId { get; private set; }
		[ManyToOne]
		public Page Page { get; private set; }
		public ElementType ElementType { get => GetElementType(); set {
			if (ElementType == value) return;
			SetElementType(value);
			OnPropertyChanged(Properties.Element);
			OnPropertyChanged(Properties.ElementType);
		} }

		/// <summary>
		/// Returns false when there is no page or the transaction does not report success.
		/// </summary>
		public bool Save(bool saveChildren = true) => Page?.PerformSaveTransaction(() => DoSave(saveChildren)) == true;
		/// <summary>
		/// A reference that was never saved counts as removed without touching the database.
		/// </summary>
		public bool Remove() => Id == 0 || Page?.PerformSaveTransaction(DoRemove) == true;

		private bool DoSave(bool saveChildren)
		{
			// If the page has not been saved yet, the page is saved with its children and that
			// result is returned instead of continuing here.
			if (Page.Id == 0)
			{
				return Page.Save(true);
			}
			PageId = Page.Id;

			// The audio is saved before the row is written so the row stores the recording's new
			// id.
			if (_audioCueRecording != null)
			{
				var audio = Page.PageSet.SaveAudio(_audioCueRecording);
				if (audio == null)
					return false;
				_audioCueRecording = audio;
				AudioCueRecordingId = audio.Id;
			}

			if (Id == 0)
			{
				// Execute returns true when no row was affected, which fails the save.
				if (Page.PageSet.Execute(db => db.Insert(this) == 0)) return false;
			}
			else
			{
				if (Page.PageSet.Execute(db => db.Update(this) == 0)) return false;
			}

			// The element is saved after the row, and only when children are requested.
			if (saveChildren && !Element.Save(true)) return false;
			return true;
		}

		private bool DoRemove()
		{
			// The element goes first, then this row, then the audio. A failure at any step returns
			// false at once.
			if (!Element.Remove()) return false;

			if (Page.PageSet.Execute(db => db.Delete(this) == 0)) return false;
			Id = 0;

			// Reading AudioCueRecording here can load the recording from the page set so it can be
			// passed to RemoveAudio.
			if (AudioCueRecordingId != 0 && !Page.PageSet.RemoveAudio(AudioCueRecording))
				return false;
			PageId = 0;
			AudioCueRecordingId = 0;

			return true;
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every setter in this class raises its notifications through this method, using the
		/// shared instances in Properties.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// The change notifications the setters above raise, one shared instance per property.
		/// </summary>
		private static class Properties
		{
			public static readonly PropertyChangedEventArgs AccessSettingOverrides = new PropertyChangedEventArgs(nameof(ElementReference.AccessSettingOverrides));
			public static readonly PropertyChangedEventArgs AudioCueRecording = new PropertyChangedEventArgs(nameof(ElementReference.AudioCueRecording));
			public static readonly PropertyChangedEventArgs AudioCueSoundMetadata = new PropertyChangedEventArgs(nameof(ElementReference.AudioCueSoundMetadata));
			public static readonly PropertyChangedEventArgs Element = new PropertyChangedEventArgs(nameof(ElementReference.Element));
			public static readonly PropertyChangedEventArgs ElementType = new PropertyChangedEventArgs(nameof(ElementReference.ElementType));
			public static readonly PropertyChangedEventArgs EyeGazeDwellTime = new PropertyChangedEventArgs(nameof(ElementReference.EyeGazeDwellTime));
			public static readonly PropertyChangedEventArgs IsAudioCueRecordingUsable = new PropertyChangedEventArgs(nameof(ElementReference.IsAudioCueRecordingUsable));
			public static readonly PropertyChangedEventArgs Language = new PropertyChangedEventArgs(nameof(ElementReference.Language));
			public static readonly PropertyChangedEventArgs LanguageModel = new PropertyChangedEventArgs(nameof(ElementReference.LanguageModel));
			public static readonly PropertyChangedEventArgs SerializedAccessSettingOverrides = new PropertyChangedEventArgs(nameof(ElementReference.SerializedAccessSettingOverrides));
		}
	}
}
