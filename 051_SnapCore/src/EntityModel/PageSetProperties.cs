/*
 * Holds the display, layout, scanning and command settings of one page set as a single SQLite row,
 * along with its sync metadata. Complex members live as in-memory objects and reach the database
 * through string or byte-array properties: their getters serialize on every read and their setters
 * deserialize on write, using Json.NET, System.Text.Json, MessagePack or a semicolon-joined list.
 * Save writes dependents first (the icon image, offscreen-button commands and scan-group audio
 * cues), then inserts or updates the row and stamps a sync value on both this row and its PageSet.
 * Remove runs the same steps in reverse. Factory builds a new instance filled with defaults, and
 * DeepCopyToAndSave clones one instance into another through CopyMonitor. Save, Remove, IconImage
 * and UpdateSyncValue all go through PageSet, so it must already be assigned, which in this class
 * only __InternalSetPageSet does.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MsgPack;
using MsgPack.Serialization;
using Newtonsoft.Json;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Services;
using Snap.Core.Sync;
using SQLite.Net;
using SQLite.Net.Attributes;
using System.Collections.ObjectModel;
using System.Text.Json;
using Briteza.Access;
using Briteza.Device;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Json;
using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.EntityModel
{
	/// <summary>
	/// Database fields that map to plain columns are auto-properties. Fields that need conversion
	/// pair a private object with a public Serialized... property, and that property is the one the
	/// ORM reads and writes.
	/// </summary>
	public class PageSetProperties : IPersistable, ISyncableItem, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// For each offscreen button, holds a CommandInfo whose live Commands collection, when
		/// non-null, takes precedence over its SerializedCommands text. The constructor seeds
		/// exactly two keys, so lookups for Command1 and Command2 find an entry.
		/// </summary>
		private readonly Dictionary<OffscreenButton, CommandSerializer.CommandInfo> _commands;

		/// <summary>
		/// Cached icon image. It is filled lazily from IconImageId by the IconImage getter, or
		/// replaced through the setter. When non-null, Save stores it through PageSet.SaveImage
		/// before the row is written.
		/// </summary>
		private IBritezaImage _iconImage;

		/// <summary>
		/// Raw stored value. Reads go through GetMessageWindowFontSize, which replaces values close
		/// to zero with DefaultFontSize.
		/// </summary>
		private float _messageWindowFontSize;

		/// <summary>
		/// Raw stored value, which may be null. Reads go through GetMessageWindowTextColor, which
		/// falls back to DefaultMessageWindowTextColor.
		/// </summary>
		private BritezaColor _messageWindowTextColor;

		/// <summary>
		/// Created lazily by OverriddenHomePageUniqueIds. It is set back to null whenever the
		/// serialized setter receives null bytes or fails to unpack them.
		/// </summary>
		private Dictionary<GridDimension, Guid> _overriddenHomePageUniqueIds;

		/// <summary>
		/// Same lifecycle as _overriddenHomePageUniqueIds, but for keyboard page overrides.
		/// </summary>
		private Dictionary<GridDimension, Guid> _overriddenKeyboardPageUniqueIds;

		/// <summary>
		/// Scan group for pages. It round-trips through SerializedPagePageSetScanGroup, and Save
		/// and Remove handle its audio cue.
		/// </summary>
		private PageSetScanGroup _pagePageSetScanGroup;

		private PageSetScanGroup _toolbarPageSetScanGroup;

		private PageSetScanGroup _messageBarPageSetScanGroup;

		private ISymbolPersonColors _symbolPersonColors;

		private LanguageSettingsCollection _languageSettingsCollection;

		private ScrollButtonStyle _scrollButtonStyle;

		private PageSetDefaults _pageSetDefaults;

		#endregion

		/// <summary>
		/// Seeds the two offscreen-button slots. The command helpers return null or do nothing for
		/// a button with no entry, so without these entries neither button would ever hold
		/// commands.
		/// </summary>
		public PageSetProperties()
		{
			_commands = new Dictionary<OffscreenButton, CommandSerializer.CommandInfo>();
			_commands[OffscreenButton.Command1] = new CommandSerializer.CommandInfo();
			_commands[OffscreenButton.Command2] = new CommandSerializer.CommandInfo();
		}

		#region Properties

		// ReSharper disable MemberCanBePrivate.Global
		// ReSharper disable UnusedAutoPropertyAccessor.Local
		[PrimaryKey, AutoIncrement]
		public int Id { get; private set; }

		public string ContentIdentifier { get; private set; }

		public string ContentVersion { get; private set; }

		public string SchemaVersion { get; private set; }

		public Guid UniqueId { get; private set; }

		public string Language { get; set; }

		/// <summary>
		/// Together with SyncHash, this forms SyncValue. UpdateSyncValue writes both columns
		/// directly with SQL rather than through a full row update.
		/// </summary>
		public DateTime Timestamp { get; private set; }

		public long SyncHash { get; private set; }

		public Guid DefaultHomePageUniqueId { get; set; }

		/// <summary>
		/// Column form of OverriddenHomePageUniqueIds: a MessagePack map from grid dimension to
		/// page id. Each read packs the dictionary again, so the getter returns a new array, or
		/// null when the dictionary was never created or packing failed.
		/// </summary>
		public byte[] SerializedHomePageUniqueIdOverrides
		{
			get => GetSerializedHomePageOverrides();
			private set
			{
				// For arrays, Equals compares references. Because the getter always builds a fresh
				// array, this check only returns early when both sides are null.
				if (Equals(SerializedHomePageUniqueIdOverrides, value))
				{
					return;
				}

				SetSerializedHomePageOverrides(value);
			}
		}

		public Guid DefaultKeyboardPageUniqueId { get; set; }

		/// <summary>
		/// Keyboard counterpart of SerializedHomePageUniqueIdOverrides, backed by
		/// OverriddenKeyboardPageUniqueIds and using the same MessagePack format.
		/// </summary>
		public byte[] SerializedKeyboardPageUniqueIdOverrides
		{
			get => GetSerializedKeyboardPageOverrides();
			private set
			{
				if (Equals(SerializedKeyboardPageUniqueIdOverrides, value))
				{
					return;
				}

				SetSerializedKeyboardPageOverrides(value);
			}
		}

		[Obsolete("PageSet now has a ToolBar per language - this property is unused")]
		public Guid ToolBarUniqueId { get; set; }

		public Guid DashboardUniqueId { get; set; }

		public Guid MessageBarUniqueId { get; set; }

		public bool MessageBarVisible { get; set; }

		public ToolbarLocation ToolbarLocation { get; set; } = DefaultToolbarLocation;

		public bool GridVisible { get; set; }

		public bool SceneVisible { get; set; }

		public string FriendlyName { get; set; }

		public string Description { get; set; }

		public int IconImageId { get; private set; }

		/// <summary>
		/// Column form of PreferredGridDimensions: each non-empty entry's GridDimension.Serialize()
		/// output, joined with GridDimSeparator. A null or empty string loads as an empty
		/// collection.
		/// </summary>
		public string SerializedPreferredGridDimensions
		{
			get => SerializePreferredGridDimensions();
			private set
			{
				// The comparison serializes the current collection first, so assigning the text
				// the getter would already produce leaves the collection object unchanged.
				if (string.Equals(SerializedPreferredGridDimensions, value, StringComparison.Ordinal))
				{
					return;
				}

				DeserializePreferredGridDimensions(value);
			}
		}

		public GridDimension GridDimension { get; set; }

		public SmartSymLayout SmartSymLayout { get; set; }

		public string FontFamily { get; set; }

		public float FontSize { get; set; }

		public BritezaFontStyle FontStyle { get; set; }

		public BritezaColor PageBackgroundColor { get; set; }

		public BritezaColor MessageBarBackgroundColor { get; set; }

		public BritezaColor MessageWindowBackgroundColor { get; set; }

		public BritezaColor MessageWindowHighlightColor { get; set; }

		public BritezaColor ToolBarBackgroundColor { get; set; }

		/// <summary>
		/// The setter compares against the raw field rather than the getter. When the field is
		/// null, assigning the default colour still stores it.
		/// </summary>
		public BritezaColor MessageWindowTextColor
		{
			get => GetMessageWindowTextColor();
			set
			{
				if (Equals(_messageWindowTextColor, value))
				{
					return;
				}

				SetMessageWindowTextColor(value);
			}
		}

		/// <summary>
		/// Exact float comparison against the raw field. A stored 0 compared with an incoming 1.0
		/// differs, so 1.0 is stored even though the getter already reported 1.0.
		/// </summary>
		public float MessageWindowFontSize
		{
			get => GetMessageWindowFontSize();
			set
			{
				if (_messageWindowFontSize == value)
				{
					return;
				}

				SetMessageWindowFontSize(value);
			}
		}

		public float GridMarginFactor { get; set; } = DefaultGridMargin;

		public LinkIndicatorStyle LinkIndicatorStyle { get; set; } = LinkIndicatorStyle.Icons;

		public BritezaColor LinkIndicatorCornerTabColor { get; set; }

		/// <summary>
		/// Column form of the first offscreen button's commands. GetSerializedCommands rebuilds the
		/// text from the live collection whenever one exists, so edits made to the collection are
		/// picked up at save time.
		/// </summary>
		public string SerializedOffscreenButton1Commands
		{
			get => GetSerializedCommands(OffscreenButton.Command1);
			private set
			{
				if (string.Equals(SerializedOffscreenButton1Commands, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedCommands(OffscreenButton.Command1, value);
			}
		}

		public string SerializedOffscreenButton2Commands
		{
			get => GetSerializedCommands(OffscreenButton.Command2);
			private set
			{
				if (string.Equals(SerializedOffscreenButton2Commands, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedCommands(OffscreenButton.Command2, value);
			}
		}

		public GridDimension? ToolBarGridDimension { get; set; }

		public bool? PreferNavigationButtons { get; set; }

		public string MessageWindowFontFamily { get; set; } = DefaultFontFamily;

		/// <summary>
		/// Json.NET text of the page scan group. A null group serializes to the JSON literal null
		/// rather than a null string, unlike the other Serialized... columns below.
		/// </summary>
		public string SerializedPagePageSetScanGroup
		{
			get => GetSerializedPagePageSetScanGroup();
			set
			{
				if (string.Equals(SerializedPagePageSetScanGroup, value, StringComparison.Ordinal)) {
					return;
				}

				SetSerializedPagePageSetScanGroup(value);
			}
		}

		public string SerializedToolbarPageSetScanGroup
		{
			get => GetSerializedToolbarPageSetScanGroup();
			set
			{
				if (string.Equals(SerializedToolbarPageSetScanGroup, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedToolbarPageSetScanGroup(value);
			}
		}

		public string SerializedMessageBarPageSetScanGroup
		{
			get => GetSerializedMessageBarPageSetScanGroup();
			set
			{
				if (string.Equals(SerializedMessageBarPageSetScanGroup, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedMessageBarPageSetScanGroup(value);
			}
		}

		/// <summary>
		/// System.Text.Json text of SymbolPersonColors, using the shared SerializerOptions with the
		/// symbol colour converters. Null in either direction means no colours.
		/// </summary>
		public string SerializedSymbolPersonColors
		{
			get => GetSerializedSymbolPersonColors();
			set
			{
				if (string.Equals(SerializedSymbolPersonColors, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedSymbolPersonColors(value);
			}
		}

		public bool VocabPlannerEnabled { get; set; }

		public Guid VocabPlannerCurrentListUniqueId { get; set; }

		[Obsolete("AutomorphingModel has been migrated into SerializedLanguageSettingsCollection - this property is unused")]
		public int AutomorphingModel { get; set; }

		public int CapabilityFlags { get; set; }

		/// <summary>
		/// Reinterprets the stored int as the uint-backed flag enum. For example, a CapabilityFlags
		/// value of 9 has the ToolBar (1) and DynamicGrid (8) bits set.
		/// </summary>
		private PageSetCapabilities Capabilities => (PageSetCapabilities) CapabilityFlags;

		public bool HasToolBarCapability => Capabilities.HasFlag(PageSetCapabilities.ToolBar);

		public bool HasMessageBarCapability => Capabilities.HasFlag(PageSetCapabilities.MessageBar);

		public bool HasSwipeNavigationCapability => Capabilities.HasFlag(PageSetCapabilities.SwipeNavigation);

		public bool HasDynamicGridCapability => Capabilities.HasFlag(PageSetCapabilities.DynamicGrid);

		/// <summary>
		/// Each toggle or override capability also needs its parent capability. For example,
		/// CapabilityFlags = 48 sets both toggle bits (16 + 32), yet both toggle properties return
		/// false because bits 1 and 2 are clear.
		/// </summary>
		public bool HasToolBarToggleCapability => HasToolBarCapability && Capabilities.HasFlag(PageSetCapabilities.ToolBarToggle);

		public bool HasMessageBarToggleCapability => HasMessageBarCapability && Capabilities.HasFlag(PageSetCapabilities.MessageBarToggle);

		public bool HasPageDynamicGridOverrideCapability => HasDynamicGridCapability && Capabilities.HasFlag(PageSetCapabilities.PageDynamicGridOverride);

		public bool HasPageMessageBarToggleOverrideCapability => HasMessageBarCapability && Capabilities.HasFlag(PageSetCapabilities.PageMessageBarToggleOverride);

		public bool HasVocabPlannerCapability => Capabilities.HasFlag(PageSetCapabilities.VocabPlanner);

		/// <summary>
		/// JSON object of string keys and values. It is read through GetConfigurationInfo and used
		/// by PreConfiguredPages to pick message bar and dashboard page ids.
		/// </summary>
		public string SerializedConfigurationInfo { get; set; }

		public bool ButtonSearchAllowDuplicateMatches { get; set; }

		public bool ButtonSearchShowHiddenPaths { get; set; }

		public bool ButtonSearchPathIsAccessible { get; set; }

		/// <summary>
		/// Json.NET text of LanguageSettingsCollection. On load, the setter binds the deserialized
		/// collection back to this instance.
		/// </summary>
		public string SerializedLanguageSettingsCollection
		{
			get => GetSerializedLanguageSettingsCollection();
			set
			{
				if (string.Equals(SerializedLanguageSettingsCollection, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedLanguageSettingsCollection(value);
			}
		}

		public string SerializedScrollButtonStyle
		{
			get => GetSerializedScrollButtonStyle();
			set
			{
				if (string.Equals(SerializedScrollButtonStyle, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedScrollButtonStyle(value);
			}
		}

		public string SerializedPageSetDefaults
		{
			get => GetSerializedPageSetDefaults();
			set
			{
				if (string.Equals(SerializedPageSetDefaults, value, StringComparison.Ordinal))
				{
					return;
				}

				SetSerializedPageSetDefaults(value);
			}
		}

		// ReSharper restore UnusedAutoPropertyAccessor.Local
		// ReSharper restore MemberCanBePrivate.Global

		#endregion

		public bool Save(bool bSaveChildren = true)
		{
			// Images unfortunately tell us to save the image first to decouple images from pages, then
			// we save ourselves
			if (_iconImage != null)
			{
				// The image is stored before the row, so IconImageId can hold the stored image's
				// Id. A null result aborts the save before anything else is written.
				IPageSetImage ridp = PageSet.SaveImage(_iconImage);
				if (ridp == null)
				{
					return false;
				}

				// IconImageId takes the stored image's Id, and that column is written by the
				// insert or update below.
				_iconImage = ridp;
				IconImageId = ridp.Id;
			}

			// Permitting our offscreen button actions to save prevents us from getting out of sync
			// when working with offscreen button actions in the editor
			foreach (CommandHandler action in OffscreenButton1Commands)
			{
				// Reading OffscreenButton1Commands also materializes the collection from its
				// serialized text and subscribes OnCommandsCollectionChanged if that has not
				// happened yet.
				action.Save();
			}

			foreach (CommandHandler action2 in OffscreenButton2Commands)
			{
				action2.Save();
			}

			// Save any audio cues that have been recorded
			if (!PagePageSetScanGroup.MaybeSaveAudioCueRecording())
			{
				// A failure here returns after the image and command saves above have already
				// happened. Nothing is rolled back.
				return false;
			}

			if (!ToolbarPageSetScanGroup.MaybeSaveAudioCueRecording())
			{
				return false;
			}

			if (!MessageBarPageSetScanGroup.MaybeSaveAudioCueRecording())
			{
				return false;
			}

			// An Id of 0 means the row has never been inserted. Either call returning 0 affected
			// rows counts as failure, and the sync values are then not updated.
			if (Id == 0)
			{
				if (PageSet.Execute(db => db.Insert(this) == 0))
				{
					return false;
				}
			}
			else
			{
				if (PageSet.Execute(db => db.Update(this) == 0))
				{
					return false;
				}
			}

			// The row's own sync stamp and its PageSet's stamp are refreshed together. Each call
			// reads DateTime.UtcNow separately, so the two timestamps may differ slightly.
			UpdateSyncValue(new SyncValue(DateTime.UtcNow));
			PageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));
			return true;
		}

		public bool Remove()
		{
			// Only a row that was inserted is deleted. A Delete that affects 0 rows stops the
			// removal before any dependent cleanup.
			if (Id != 0)
			{
				if (PageSet.Execute(db => db.Delete(this) == 0))
				{
					return false;
				}
			}

			// Setting Id to 0 before the cleanup makes UpdateSyncValue below treat this instance
			// as deleted: it skips the row update and records a deletion in SyncData.
			Id = 0;

			// Reading IconImage here may load the image from PageSet first, because the removal
			// needs the image object and not only its id.
			if (IconImageId != 0 && !PageSet.RemoveImage(IconImage))
			{
				return false;
			}

			if (!PagePageSetScanGroup.MaybeRemoveAudioCueRecording())
			{
				return false;
			}

			if (!ToolbarPageSetScanGroup.MaybeRemoveAudioCueRecording())
			{
				return false;
			}

			if (!MessageBarPageSetScanGroup.MaybeRemoveAudioCueRecording())
			{
				return false;
			}

			// The id is cleared only after the image and all three audio cues have been removed.
			IconImageId = 0;

			UpdateSyncValue(new SyncValue(DateTime.UtcNow));
			PageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));
			return true;
		}

		#region Non-DB properties

		// ReSharper disable MemberCanBePrivate.Global
		// ReSharper disable UnusedAutoPropertyAccessor.Local
		[Ignore]
		public PageSet PageSet { get; private set; }

		[Ignore]
		public IBritezaImage IconImage
		{
			// Caches the loaded image. If GetImage returns null, nothing is cached and the next
			// read tries again.
			get => _iconImage ?? (_iconImage = PageSet.GetImage(IconImageId, 0));
			private set
			{
				if (Equals(_iconImage, value))
				{
					return;
				}

				// Clearing the id marks the new image as not yet stored, so the next Save stores
				// it through SaveImage and records the new id.
				IconImageId = 0;
				_iconImage = value;
			}
		}

		[Ignore]
		public BritezaFontStyle MessageWindowFontStyle { get; private set; } = DefaultFontStyle;

		[Ignore]
		public bool MessageWindowLabelAboveSymbol { get; private set; } = DefaultMessageWindowLabelAboveSymbol;

		[Ignore]
		public ObservableCollection<GridDimensionInfo> PreferredGridDimensions { get; set; } =
			new ObservableCollection<GridDimensionInfo>();

		/// <summary>
		/// Creates an empty dictionary on first access, including after the serialized setter set
		/// the field to null. Entries added here are packed on the next read of
		/// SerializedHomePageUniqueIdOverrides.
		/// </summary>
		[Ignore]
		public Dictionary<GridDimension, Guid> OverriddenHomePageUniqueIds =>
			_overriddenHomePageUniqueIds ?? (_overriddenHomePageUniqueIds = new Dictionary<GridDimension, Guid>());

		[Ignore]
		public Dictionary<GridDimension, Guid> OverriddenKeyboardPageUniqueIds =>
			_overriddenKeyboardPageUniqueIds ?? (_overriddenKeyboardPageUniqueIds = new Dictionary<GridDimension, Guid>());

		[Ignore]
		public ObservableCollection<CommandHandler> OffscreenButton1Commands
		{
			// Materializes the commands from the serialized text on first access. Later reads
			// return the same collection object.
			get => GetButtonCommands(OffscreenButton.Command1);
			set
			{
				// This comparison runs the getter, so assigning a collection first materializes
				// the old one and subscribes to it before SetButtonCommands unsubscribes it again.
				if (Equals(OffscreenButton1Commands, value))
				{
					return;
				}

				SetButtonCommands(OffscreenButton.Command1, value);
			}
		}

		[Ignore]
		public ObservableCollection<CommandHandler> OffscreenButton2Commands
		{
			get => GetButtonCommands(OffscreenButton.Command2);
			set
			{
				if (Equals(OffscreenButton2Commands, value))
				{
					return;
				}

				SetButtonCommands(OffscreenButton.Command2, value);
			}
		}

		[Ignore]
		public PageSetScanGroup PagePageSetScanGroup
		{
			get => _pagePageSetScanGroup;
			set
			{
				// Plain reference swap. Unlike the serialized setters, this does not set the
				// group's type or owner, so callers assigning a group here are responsible for
				// that.
				if(Equals(_pagePageSetScanGroup, value))
				{
					return;
				}

				_pagePageSetScanGroup = value;
			}
		}

		[Ignore]
		public PageSetScanGroup ToolbarPageSetScanGroup
		{
			get => _toolbarPageSetScanGroup;
			set
			{
				if (Equals(_toolbarPageSetScanGroup, value))
				{
					return;
				}

				_toolbarPageSetScanGroup = value;
			}
		}

		[Ignore]
		public PageSetScanGroup MessageBarPageSetScanGroup
		{
			get => _messageBarPageSetScanGroup;
			set
			{
				if (Equals(_messageBarPageSetScanGroup, value))
				{
					return;
				}

				_messageBarPageSetScanGroup = value;
			}
		}

		[Ignore]
		public ISymbolPersonColors SymbolPersonColors
		{
			get => _symbolPersonColors;
			set
			{
				if (Equals(_symbolPersonColors, value))
				{
					return;
				}
				_symbolPersonColors = value;
			}
		}

		[Ignore]
		public LanguageSettingsCollection LanguageSettingsCollection
		{
			get => _languageSettingsCollection;
			set
			{
				if (Equals(_languageSettingsCollection, value))
				{
					return;
				}

				_languageSettingsCollection = value;
			}
		}

		[Ignore]
		public ScrollButtonStyle ScrollButtonStyle
		{
			get => _scrollButtonStyle;
			set
			{
				if (Equals(_scrollButtonStyle, value))
				{
					return;
				}
				_scrollButtonStyle = value;
			}
		}

		[Ignore]
		public PageSetDefaults PageSetDefaults
		{
			get => _pageSetDefaults;
			set
			{
				if (Equals(_pageSetDefaults, value))
				{
					return;
				}
				_pageSetDefaults = value;
			}
		}
		// ReSharper restore UnusedAutoPropertyAccessor.Local
		// ReSharper restore MemberCanBePrivate.Global

		#endregion


		#region Helper Methods

		public static PageSetProperties Factory()
		{
			// The object initializer runs the property setters. MessageWindowTextColor and
			// MessageWindowFontSize therefore store their defaults in the raw fields, and
			// ScrollButtonStyle and PageSetDefaults receive the shared static default instances by
			// reference.
			var properties = new PageSetProperties
			{
				SchemaVersion = SnapVersions.PageSetSchemaVersion.ToString(),
				UniqueId = Guid.NewGuid(),
				Language = PageSet.NullLanguage,
				MessageBarVisible = DefaultMessageBarVisible,
				ToolbarLocation = DefaultToolbarLocation,
				GridVisible = DefaultGridVisible,
				SceneVisible = DefaultSceneVisible,
				GridDimension = DefaultGridDimension,
				SmartSymLayout = DefaultSmartSymLayout,
				FontFamily = DefaultFontFamily,
				FontSize = DefaultFontSize,
				FontStyle = DefaultFontStyle,
				PageBackgroundColor = DefaultPageBackgroundColor,
				MessageBarBackgroundColor = DefaultMessageBarBackgroundColor,
				ToolBarBackgroundColor = DefaultToolBarBackgroundColor,
				MessageWindowTextColor = DefaultMessageWindowTextColor,
				MessageWindowFontSize = DefaultFontSize,
				MessageWindowBackgroundColor = DefaultMessageWindowBackgroundColor,
				MessageWindowFontFamily = DefaultFontFamily,
				MessageWindowFontStyle = DefaultFontStyle,
				MessageWindowLabelAboveSymbol = DefaultMessageWindowLabelAboveSymbol,
				MessageWindowHighlightColor = DefaultMessageWindowHighlightColor,
				GridMarginFactor = DefaultGridMargin,
				ButtonSearchAllowDuplicateMatches = DefaultButtonSearchAllowDuplicateMatches,
				ButtonSearchShowHiddenPaths = DefaultButtonSearchShowHiddenPaths,
				ButtonSearchPathIsAccessible = DefaultButtonSearchPathIsAccessible,
				ScrollButtonStyle = DefaultScrollButtonStyle,
				LinkIndicatorCornerTabColor = DefaultLinkIndicatorCornerTabColor,
				PageSetDefaults = DefaultPageSetDefaults,
			};

			// The scan groups are created after the initializer so each receives the fully
			// initialized instance as its owner. The three groups get the numbers 1, 2 and 3
			// respectively.
			properties.PagePageSetScanGroup = PageSetScanGroup.Factory(properties, PageSetScanGroupType.Page, 1);
			properties.ToolbarPageSetScanGroup = PageSetScanGroup.Factory(properties, PageSetScanGroupType.Toolbar, 2);
			properties.MessageBarPageSetScanGroup =
				PageSetScanGroup.Factory(properties, PageSetScanGroupType.MessageBar, 3);

			return properties;
		}

		/// <summary>
		/// Overwrites target with a copy of this instance and then saves target. Reference-typed
		/// members (image, colours, commands, scan groups, language settings, styles) are cloned or
		/// rebuilt so the two instances share no mutable objects. Target keeps its own Id, PageSet
		/// and sync stamp columns.
		/// </summary>
		public void DeepCopyToAndSave(PageSetProperties target)
		{
			CopyMonitor.PerformCopy(
				this,
				target,
				context =>
				{
					// Id equality will result in duplicates of the same object so here we specifically define what does not
					// get copied by not calling Copy and we define what should get copied by calling Copy
					context.DontCopy("PageSet");
					context.DontCopy("Id");
					context.Copy("SyncValue");
					context.DontCopy("Timestamp");
					context.DontCopy("SyncHash");
					context.Copy("SchemaVersion");
					context.Copy("UniqueId");
					context.Copy("ContentIdentifier");
					context.Copy("ContentVersion");
					context.Copy("Language");
					context.Copy("FriendlyName");
					context.Copy("Description");

					// The target's existing icon is removed from the target's PageSet before it is
					// replaced, so the old stored image does not remain behind after the copy.
					if (target.IconImage != null)
					{
						target.PageSet.RemoveImage(target.IconImage);
					}

					context.Set("IconImage", IconImage?.DeepCopy());
					// An id of 0 together with a non-null image makes target.Save store the copied
					// image as a new image in the target's PageSet.
					context.Set("IconImageId", 0);

					context.Copy("ToolBarUniqueId");
					context.Copy("DashboardUniqueId");
					context.Copy("MessageBarUniqueId");

					context.Copy("GridDimension");
					context.Copy("MessageBarVisible");
					context.Copy("ToolbarLocation");
					context.Copy("GridVisible");
					context.Copy("SceneVisible");
					context.Copy("GridMarginFactor");
					context.Copy("LinkIndicatorStyle");
					// Colours are rebuilt from ARGB so the target does not share BritezaColor
					// instances with the source.
					context.Set("LinkIndicatorCornerTabColor", new BritezaColor(LinkIndicatorCornerTabColor.ARGB));

					context.Copy("ToolBarGridDimension");
					context.Copy("PreferNavigationButtons");

					// The commands are cloned one by one. Their serialized forms are skipped below
					// so the cloned collections are what the target keeps.
					var clonedOffscreenButton1Commands =
						new ObservableCollection<CommandHandler>(OffscreenButton1Commands.Select(cmd => cmd.DeepCopy()));
					context.Set("OffscreenButton1Commands", clonedOffscreenButton1Commands);

					var clonedOffscreenButton2Commands =
						new ObservableCollection<CommandHandler>(OffscreenButton2Commands.Select(cmd => cmd.DeepCopy()));
					context.Set("OffscreenButton2Commands", clonedOffscreenButton2Commands);
					context.DontCopy("SerializedOffscreenButton1Commands");
					context.DontCopy("SerializedOffscreenButton2Commands");

					context.Copy("SmartSymLayout");
					context.Copy("FontFamily");
					context.Copy("FontSize");
					context.Copy("FontStyle");
					context.Set("PageBackgroundColor", new BritezaColor(PageBackgroundColor.ARGB));
					context.Set("MessageBarBackgroundColor", new BritezaColor(MessageBarBackgroundColor.ARGB));
					context.Set("ToolBarBackgroundColor", new BritezaColor(ToolBarBackgroundColor.ARGB));
					context.Set("MessageWindowTextColor", new BritezaColor(MessageWindowTextColor.ARGB));
					context.Copy("MessageWindowFontSize");
					context.Set("MessageWindowBackgroundColor", new BritezaColor(MessageWindowBackgroundColor.ARGB));
					context.Copy("MessageWindowFontFamily");
					context.Copy("MessageWindowFontStyle");
					context.Set("MessageWindowHighlightColor", new BritezaColor(MessageWindowHighlightColor.ARGB));
					context.Copy("MessageWindowLabelAboveSymbol");

					// The text form is copied and the collection is skipped, which gives the
					// target a collection of its own built from the same text.
					context.Copy("SerializedPreferredGridDimensions");
					context.DontCopy("PreferredGridDimensions");


					context.Copy("DefaultHomePageUniqueId");
					// The override bytes are passed as a separate array, so the target never
					// shares a buffer with this instance.
					context.Set("SerializedHomePageUniqueIdOverrides", SerializedHomePageUniqueIdOverrides?.ToArray());

					context.Copy("DefaultKeyboardPageUniqueId");
					context.Set("SerializedKeyboardPageUniqueIdOverrides", SerializedKeyboardPageUniqueIdOverrides?.ToArray());

					// The clone is pointed at target before it is handed over, and the target's
					// previous audio cue is removed from the target's PageSet first.
					var clonedPagePageSetScanGroup = PagePageSetScanGroup.DeepCopy();
					clonedPagePageSetScanGroup.__InternalSetPageSetProperties(target);

					if (target.PagePageSetScanGroup?.AudioCueRecording != null)
					{
						target.PageSet.RemoveAudio(target.PagePageSetScanGroup.AudioCueRecording);
					}

					context.Set("PagePageSetScanGroup", clonedPagePageSetScanGroup);

					var clonedToolbarPageSetScanGroup = ToolbarPageSetScanGroup.DeepCopy();
					clonedToolbarPageSetScanGroup.__InternalSetPageSetProperties(target);

					if (target.ToolbarPageSetScanGroup?.AudioCueRecording != null)
					{
						target.PageSet.RemoveAudio(target.ToolbarPageSetScanGroup.AudioCueRecording);
					}

					context.Set("ToolbarPageSetScanGroup", clonedToolbarPageSetScanGroup);

					var clonedMessageBarPageSetScanGroup = MessageBarPageSetScanGroup.DeepCopy();
					clonedMessageBarPageSetScanGroup.__InternalSetPageSetProperties(target);

					if (target.MessageBarPageSetScanGroup?.AudioCueRecording != null)
					{
						target.PageSet.RemoveAudio(target.MessageBarPageSetScanGroup.AudioCueRecording);
					}

					context.Set("MessageBarPageSetScanGroup", clonedMessageBarPageSetScanGroup);

					context.DontCopy("SerializedPagePageSetScanGroup");
					context.DontCopy("SerializedToolbarPageSetScanGroup");
					context.DontCopy("SerializedMessageBarPageSetScanGroup");

					// Builds the copy through the SymbolPersonColors copy constructor, keeping
					// null as null.
					context.Set("SymbolPersonColors", SymbolPersonColors == null ? null : new SymbolPersonColors(SymbolPersonColors));
					context.DontCopy("SerializedSymbolPersonColors");

					// The language settings copy receives target, so the copied collection belongs
					// to the target rather than to this instance.
					context.Set("LanguageSettingsCollection", LanguageSettingsCollection?.DeepCopy(target));
					context.DontCopy("SerializedLanguageSettingsCollection");

					context.Copy("VocabPlannerEnabled");
					context.Copy("VocabPlannerCurrentListUniqueId");

					context.Copy("AutomorphingModel");
					context.Copy("CapabilityFlags");

					context.Copy("SerializedConfigurationInfo");

					context.Copy("ButtonSearchAllowDuplicateMatches");
					context.Copy("ButtonSearchShowHiddenPaths");
					context.Copy("ButtonSearchPathIsAccessible");

					context.Set("ScrollButtonStyle", ScrollButtonStyle?.DeepCopy());
					context.DontCopy("SerializedScrollButtonStyle");
					context.Set("PageSetDefaults", PageSetDefaults?.DeepCopy());
					context.DontCopy("SerializedPageSetDefaults");
				});
			// Persists target with all its copied children, including the new icon copy and the
			// scan-group audio cues.
			target.Save();
		}

		// Used by PageSet.DeepCopy only to set a proper PageSet value during the copy process
		public void __InternalSetPageSet(PageSet pageSet)
		{
			PageSet = pageSet;
		}

		// Used by PageSet.DeepCopy only to set a proper unique id so that PageSets remain consistent with a single
		// PageSetProperties having the same unique id as the parent PageSet
		public void __InternalSetUniqueId(Guid uid)
		{
			UniqueId = uid;
		}


		// Used by PageSet.DeepCopy only to set a proper schema version
		public void __InternalSetSchemaVersion(Version version)
		{
			// Stored as the Version's string form, matching what Factory writes from
			// SnapVersions.PageSetSchemaVersion.
			SchemaVersion = version.ToString();
		}

		// This is to support backward compatibility for older offscreen message
		// where the MessageWindowTextColor property was added after the initial release
		private BritezaColor GetMessageWindowTextColor()
		{
			// A row loaded without this value leaves the field null, and that maps to the default
			// colour.
			return _messageWindowTextColor ?? DefaultMessageWindowTextColor;
		}

		private void SetMessageWindowTextColor(BritezaColor val)
		{
			_messageWindowTextColor = val;
		}

		// This is to support backward compatibility for older offscreen message
		// where the MessageWindowFontSize property was added after the initial release
		private float GetMessageWindowFontSize()
		{
			// Any magnitude below 0.1 counts as unset. For example, a stored 0 or 0.05 reads as
			// 1.0, while 0.5 reads as 0.5.
			return Math.Abs(_messageWindowFontSize) < .1 ? DefaultFontSize : _messageWindowFontSize;
		}

		private void SetMessageWindowFontSize(float val)
		{
			_messageWindowFontSize = val;
		}

		private string SerializePreferredGridDimensions()
		{
			if (PreferredGridDimensions != null)
			{
				// Entries whose IsEmpty is true are dropped. With two non-empty entries, the
				// result is the two serialized dimensions separated by ";".
				return string.Join(GridDimSeparator, PreferredGridDimensions
					.Where(info => !info.IsEmpty)
					.Select(info => info.GridDimension.Serialize()));
			}

			return string.Empty;
		}

		private void DeserializePreferredGridDimensions(string serializedGridDimensions)
		{
			// Each segment between separators becomes one GridDimensionInfo through the
			// GridDimension(string) constructor.
			PreferredGridDimensions = string.IsNullOrEmpty(serializedGridDimensions)
				? new ObservableCollection<GridDimensionInfo>()
				: new ObservableCollection<GridDimensionInfo>(
					serializedGridDimensions.Split(GridDimSeparator.ToCharArray())
						.Select(s => new GridDimensionInfo(new GridDimension(s))));
		}

		/// <summary>
		/// MessagePack serializer for <see cref="GridDimension"/>
		/// </summary>
		public class MessagePackGridDimensionSerializer : MessagePackSerializer<GridDimension>
		{
			/// <summary>Initializes a new instance of the <see cref="MessagePackGridDimensionSerializer"/> class.</summary>
			/// <remarks>
			/// This constructor is for the framework internal use. Do not use this directly from user code.
			/// </remarks>
			public MessagePackGridDimensionSerializer()
				: this(SerializationContext.Default) { }

			/// <summary>Initializes a new instance of the <see cref="MessagePackGridDimensionSerializer"/> class.</summary>
			/// <param name="context">The serialization context.</param>
			/// <remarks>
			/// This constructor is for the framework internal use. Do not use this directly from user code.
			/// </remarks>
			public MessagePackGridDimensionSerializer(SerializationContext context)
				: base(context) { }

			/// <summary>
			/// A dimension is packed as a two-element array, columns first. For example, the 7-by-4
			/// default packs as [7, 4].
			/// </summary>
			protected override void PackToCore(Packer packer, GridDimension value)
			{
				packer.PackArrayHeader(2);
				packer.Pack(value.Columns);
				packer.Pack(value.Rows);
			}

			protected override GridDimension UnpackFromCore(Unpacker unpacker)
			{
				// Expects an array header followed by two 32-bit integers, in the order written by
				// PackToCore. Any other layout throws SerializationException, which the callers
				// below catch.
				if (unpacker.IsArrayHeader && unpacker.ReadInt32(out var columns) && unpacker.ReadInt32(out var rows))
				{
					return new GridDimension(columns, rows);
				}

				throw new System.Runtime.Serialization.SerializationException();
			}
		}

		/// <summary>
		/// A new context is built on each call with the grid-dimension serializer registered, so
		/// dictionary keys pack as two-integer arrays. Any packing failure returns null.
		/// </summary>
		private byte[] GetSerializedHomePageOverrides()
		{
			if (_overriddenHomePageUniqueIds != null)
			{
				try
				{
					var serializingContext = new SerializationContext();
					serializingContext.Serializers.RegisterOverride(new MessagePackGridDimensionSerializer(serializingContext));
					var serializer = MessagePackSerializer.Get<Dictionary<GridDimension, Guid>>(serializingContext);
					using (var stream = new MemoryStream())
					{
						serializer.Pack(stream, _overriddenHomePageUniqueIds);
						return stream.ToArray();
					}
				}
				catch (Exception)
				{
					// any excpetions beyond this point is a problem - but we're past syntax errors so just
					// return a default value to indicate that things are broken
				}
			}

			return null;
		}

		private void SetSerializedHomePageOverrides(byte[] bytes)
		{
			// Stays null when bytes is null or unpacking throws, so bad data leaves no overrides.
			// OverriddenHomePageUniqueIds then recreates an empty dictionary.
			Dictionary<GridDimension, Guid> overriddenHomePagedUniqueIds = null;
			if (bytes != null)
			{
				try
				{
					var deserializingContext = new SerializationContext();
					deserializingContext.Serializers.RegisterOverride(new MessagePackGridDimensionSerializer(deserializingContext));
					var serializer = MessagePackSerializer.Get<Dictionary<GridDimension, Guid>>(deserializingContext);
					using (var stream = new MemoryStream(bytes))
					{
						overriddenHomePagedUniqueIds = serializer.Unpack(stream);
					}
				}
				catch (Exception)
				{
					// any excpetions beyond this point is a problem - but we're past syntax errors so just
					// return a default value to indicate that things are broken
				}
			}

			_overriddenHomePageUniqueIds = overriddenHomePagedUniqueIds;
		}

		private byte[] GetSerializedKeyboardPageOverrides()
		{
			if (_overriddenKeyboardPageUniqueIds != null)
			{
				try
				{
					var serializingContext = new SerializationContext();
					serializingContext.Serializers.RegisterOverride(new MessagePackGridDimensionSerializer(serializingContext));
					var serializer = MessagePackSerializer.Get<Dictionary<GridDimension, Guid>>(serializingContext);
					using (var stream = new MemoryStream())
					{
						serializer.Pack(stream, _overriddenKeyboardPageUniqueIds);
						return stream.ToArray();
					}
				}
				catch (Exception)
				{
					// any excpetions beyond this point is a problem - but we're past syntax errors so just
					// return a default value to indicate that things are broken
				}
			}

			return null;
		}

		private void SetSerializedKeyboardPageOverrides(byte[] bytes)
		{
			// Same handling as the home page setter: null or unreadable bytes leave the keyboard
			// overrides null.
			Dictionary<GridDimension, Guid> overriddenKeyboardPagedUniqueIds = null;
			if (bytes != null)
			{
				try
				{
					var deserializingContext = new SerializationContext();
					deserializingContext.Serializers.RegisterOverride(new MessagePackGridDimensionSerializer(deserializingContext));
					var serializer = MessagePackSerializer.Get<Dictionary<GridDimension, Guid>>(deserializingContext);
					using (var stream = new MemoryStream(bytes))
					{
						overriddenKeyboardPagedUniqueIds = serializer.Unpack(stream);
					}
				}
				catch (Exception)
				{
					// any excpetions beyond this point is a problem - but we're past syntax errors so just
					// return a default value to indicate that things are broken
				}
			}

			_overriddenKeyboardPageUniqueIds = overriddenKeyboardPagedUniqueIds;
		}

		private void SetSerializedCommands(OffscreenButton button, string serializedCommands)
		{
			_commands.TryGetValue(button, out var info);
			if (info == null)
			{
				return;
			}

			// Dropping the live collection makes the next GetButtonCommands rebuild it from the
			// new text, and the next GetSerializedCommands return that text unchanged.
			info.Commands = null;
			info.SerializedCommands = serializedCommands;
		}

		private string GetSerializedCommands(OffscreenButton button)
		{
			_commands.TryGetValue(button, out var info);
			if (info == null)
			{
				return null;
			}

			// A live collection takes precedence and is serialized again on every read. Without
			// one, the stored text is returned as it is.
			info.SerializedCommands = info.Commands != null
				? CommandSerializer.GetSerializedCommands(info.Commands)
				: info.SerializedCommands;

			return info.SerializedCommands;
		}

		private ObservableCollection<CommandHandler> GetButtonCommands(OffscreenButton button)
		{
			_commands.TryGetValue(button, out var info);
			if (info == null)
			{
				return null;
			}

			if (info.Commands != null)
			{
				return info.Commands;
			}

			// Missing text produces an empty collection. Each loaded command receives this
			// instance's PageSet before the collection is returned.
			info.Commands = info.SerializedCommands != null
				? CommandSerializer.DeserializeCommandHandlers(info.SerializedCommands)
				: new ObservableCollection<CommandHandler>();
			foreach (var cmd in info.Commands)
			{
				cmd.PageSet = PageSet;
			}

			// From here on, every add or remove on the collection triggers Save through
			// OnCommandsCollectionChanged.
			info.Commands.CollectionChanged += OnCommandsCollectionChanged;
			return info.Commands;
		}

		private void SetButtonCommands(OffscreenButton button, ObservableCollection<CommandHandler> commands)
		{
			_commands.TryGetValue(button, out var info);
			if (info == null)
			{
				return;
			}

			// ReSharper disable once PossibleNullReferenceException : Null check already taken care of above
			if (info.Commands != null)
			{
				// Unsubscribing here means changes to a replaced collection no longer trigger Save
				// on this instance.
				info.Commands.CollectionChanged -= OnCommandsCollectionChanged;
			}

			info.Commands = commands;
			// Clearing the text makes GetSerializedCommands derive it from the new collection. A
			// null collection instead makes GetButtonCommands create an empty one on the next
			// read.
			info.SerializedCommands = null;

			if (info.Commands != null)
			{
				info.Commands.CollectionChanged += OnCommandsCollectionChanged;
			}
		}

		private void OnCommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A Move only reorders existing items, so no command is told it is about to be
			// deleted. Remove and Replace supply the outgoing items in OldItems.
			if (e.Action != NotifyCollectionChangedAction.Move && e.OldItems != null)
			{
				foreach (var cmd in e.OldItems.Cast<CommandHandler>())
				{
					cmd.OnAboutToBeDeleted();
				}
			}

			// Persist on any change to the outer collection changed event
			Save();
		}

		/// <summary>
		/// Separator used both to join and to split the preferred grid dimensions column.
		/// </summary>
		private const string GridDimSeparator = ";";

		private string GetSerializedPagePageSetScanGroup()
		{
			return JsonConvert.SerializeObject(PagePageSetScanGroup);
		}

		private void SetSerializedPagePageSetScanGroup(string serializedPagePageSetScanGroup)
		{
			if (serializedPagePageSetScanGroup == null)
			{
				PagePageSetScanGroup = null;
				return;
			}

			// The group type is set from the column that was read, not from the JSON, and the
			// owner is bound to this instance.
			PagePageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(serializedPagePageSetScanGroup);
			PagePageSetScanGroup.PageSetScanGroupType = PageSetScanGroupType.Page;
			PagePageSetScanGroup.__InternalSetPageSetProperties(this);
		}

		private string GetSerializedToolbarPageSetScanGroup()
		{
			return JsonConvert.SerializeObject(ToolbarPageSetScanGroup);
		}

		private void SetSerializedToolbarPageSetScanGroup(string serializedToolbarPageSetScanGroup)
		{
			if (serializedToolbarPageSetScanGroup == null)
			{
				ToolbarPageSetScanGroup = null;
				return;
			}

			ToolbarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(serializedToolbarPageSetScanGroup);
			ToolbarPageSetScanGroup.PageSetScanGroupType = PageSetScanGroupType.Toolbar;
			ToolbarPageSetScanGroup.__InternalSetPageSetProperties(this);
		}

		private string GetSerializedMessageBarPageSetScanGroup()
		{
			return JsonConvert.SerializeObject(MessageBarPageSetScanGroup);
		}

		private void SetSerializedMessageBarPageSetScanGroup(string serializedMessageBarPageSetScanGroup)
		{
			if (serializedMessageBarPageSetScanGroup == null)
			{
				MessageBarPageSetScanGroup = null;
				return;
			}

			MessageBarPageSetScanGroup =
				JsonConvert.DeserializeObject<PageSetScanGroup>(serializedMessageBarPageSetScanGroup);
			MessageBarPageSetScanGroup.PageSetScanGroupType = PageSetScanGroupType.MessageBar;
			MessageBarPageSetScanGroup.__InternalSetPageSetProperties(this);
		}

		/// <summary>
		/// Shared by the serialize and deserialize calls below, so symbol colour types round-trip
		/// through the same converters.
		/// </summary>
		private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions()
			.AddSymbolColorConverters();

		private string GetSerializedSymbolPersonColors()
		{
			if (SymbolPersonColors == null)
			{
				return null;
			}

			return System.Text.Json.JsonSerializer.Serialize(SymbolPersonColors, SerializerOptions);
		}

		private void SetSerializedSymbolPersonColors(string serializedSymbolPersonColors)
		{
			if (serializedSymbolPersonColors == null)
			{
				SymbolPersonColors = null;
				return;
			}

			// Deserializes to the concrete SymbolPersonColors class, because the property is typed
			// as an interface.
			SymbolPersonColors = System.Text.Json.JsonSerializer.Deserialize<Briteza.SymbolColoring.SymbolPersonColors>(serializedSymbolPersonColors, SerializerOptions);
		}

		public IReadOnlyDictionary<string, string> GetConfigurationInfo()
		{
			if (SerializedConfigurationInfo == null)
			{
				return new Dictionary<string, string>();
			}
			else
			{
				// Text holding the JSON literal null deserializes to null and falls back to an
				// empty dictionary. Malformed JSON throws from here.
				return JsonConvert.DeserializeObject<Dictionary<string, string>>(SerializedConfigurationInfo) ??
				       new Dictionary<string, string>();
			}
		}

		private string GetSerializedLanguageSettingsCollection()
		{
			if (LanguageSettingsCollection == null)
			{
				return null;
			}

			return JsonConvert.SerializeObject(LanguageSettingsCollection);
		}

		private void SetSerializedLanguageSettingsCollection(string serializedLanguageSettingsCollection)
		{
			if (serializedLanguageSettingsCollection == null)
			{
				LanguageSettingsCollection = null;
				return;
			}

			LanguageSettingsCollection = JsonConvert.DeserializeObject<LanguageSettingsCollection>(serializedLanguageSettingsCollection);
			// Binds the deserialized collection back to this instance, in the same way the
			// scan-group setters bind their groups.
			LanguageSettingsCollection.__InternalSetPageSetProperties(this);
		}

		private string GetSerializedScrollButtonStyle()
		{
			if (ScrollButtonStyle == null)
			{
				return null;
			}

			return JsonConvert.SerializeObject(ScrollButtonStyle);
		}

		private void SetSerializedScrollButtonStyle(string serializedScrollButtonStyle)
		{
			if (serializedScrollButtonStyle == null)
			{
				ScrollButtonStyle = null;
				return;
			}

			ScrollButtonStyle = JsonConvert.DeserializeObject<ScrollButtonStyle>(serializedScrollButtonStyle);
		}

		private string GetSerializedPageSetDefaults()
		{
			if (PageSetDefaults == null)
			{
				return null;
			}

			return JsonConvert.SerializeObject(PageSetDefaults);
		}

		private void SetSerializedPageSetDefaults(string serializedPageSetDefaults)
		{
			if (serializedPageSetDefaults == null)
			{
				PageSetDefaults = null;
				return;
			}

			PageSetDefaults = JsonConvert.DeserializeObject<PageSetDefaults>(serializedPageSetDefaults);
		}

		/// <summary>
		/// Switches the message bar and dashboard ids to the preconfigured pages for the given
		/// device setup, and returns a map from each replaced id to its new id. For example, if the
		/// message bar changes from A to B, the result is {A: B} and MessageBarUniqueId becomes B.
		/// </summary>
		public Dictionary<Guid, Guid> UpdatePreConfiguredPages(OperatingSystem? operatingSystem, AccessMethodType? accessMethodType)
		{
			var preConfiguredPageMapping = new Dictionary<Guid, Guid>();
			// With neither input, the ids are left untouched and an empty map is returned.
			if (!operatingSystem.HasValue && !accessMethodType.HasValue)
			{
				// we have nothing to use for a configuration change
				return preConfiguredPageMapping;
			}

			var preConfiguredPages = PreConfiguredPages.Factory(this, operatingSystem, accessMethodType);
			if (preConfiguredPages.MessageBarUniqueId != MessageBarUniqueId)
			{
				preConfiguredPageMapping.Add(MessageBarUniqueId, preConfiguredPages.MessageBarUniqueId);
				MessageBarUniqueId = preConfiguredPages.MessageBarUniqueId;
			}

			if (preConfiguredPages.DashboardUniqueId != DashboardUniqueId)
			{
				// The guard avoids the duplicate-key exception from Dictionary.Add when the old
				// dashboard id equals the old message bar id already added as a key. The dashboard
				// is still reassigned either way.
				if (!preConfiguredPageMapping.ContainsKey(DashboardUniqueId))
				{
					preConfiguredPageMapping.Add(DashboardUniqueId, preConfiguredPages.DashboardUniqueId);
				}
				DashboardUniqueId = preConfiguredPages.DashboardUniqueId;
			}

			return preConfiguredPageMapping;
		}

		/// <summary>
		/// Resolves message bar and dashboard page ids from the page set's configuration info,
		/// keyed by the strings below.
		/// </summary>
		public class PreConfiguredPages
		{
			public Guid MessageBarUniqueId { get; private set; }
			public Guid DashboardUniqueId { get; private set; }

			private static string ShareMessageBar = "ShareMessageBar";
			private static string PauseMessageBar = "PauseMessageBar";
			private static string WindowsTouchDashboard = "WindowsTouchDashboard";
			private static string iOSTouchDashboard = "iOSTouchDashboard";
			private static string WindowsGazeDashboard = "WindowsGazeDashboard";
			private static string iOSGazeDashboard = "iOSGazeDashboard";

			/// <summary>
			/// Returns all six configuration keys that Factory may look up.
			/// </summary>
			public static IReadOnlyList<string> AllKeys()
			{
				return new List<string>
				{
					ShareMessageBar,
					PauseMessageBar,
					WindowsTouchDashboard,
					iOSTouchDashboard,
					WindowsGazeDashboard,
					iOSGazeDashboard
				};
			}

			public static IReadOnlyList<string> MessageBarKeys()
			{
				return new List<string> { ShareMessageBar, PauseMessageBar };
			}

			public static PreConfiguredPages Factory(
				PageSetProperties pageSetProperties,
				OperatingSystem? operatingSystem,
				AccessMethodType? accessMethodType)
			{
				// Starts from the current ids, so any key missing from the configuration keeps the
				// existing page.
				var messageBarUniqueId = pageSetProperties.MessageBarUniqueId;
				var dashboardUniqueId = pageSetProperties.DashboardUniqueId;

				// apply site variable defaults
				var configurationInfo = pageSetProperties.GetConfigurationInfo();
				// With no configuration entries, both ids stay as they are.
				if (configurationInfo.Count != 0)
				{
					if (accessMethodType.HasValue)
					{
						// MouseDwell and GazeSelection use the pause message bar key, and every
						// other access method uses the share key. new Guid throws on text that is
						// not a valid Guid.
						if (accessMethodType == AccessMethodType.MouseDwell || accessMethodType == AccessMethodType.GazeSelection)
						{
							if (configurationInfo.TryGetValue(PauseMessageBar, out var pauseMsg))
							{
								messageBarUniqueId = new Guid(pauseMsg);
							}
						}
						else
						{
							if (configurationInfo.TryGetValue(ShareMessageBar, out var shareMsg))
							{
								messageBarUniqueId = new Guid(shareMsg);
							}
						}
					}

					// Only iOS and Windows have dashboard keys. GazeSelection picks the gaze dashboard
					// and any other access method picks the touch one. Without an access method
					// the dashboard is kept.
					string dashBoardKey = null;
					if (operatingSystem.HasValue)
					{
						// For example, iOS with GazeSelection selects iOSGazeDashboard, and iOS
						// with any other access method selects iOSTouchDashboard.
						if (operatingSystem == OperatingSystem.iOS)
						{
							if (accessMethodType.HasValue)
							{
								if (accessMethodType == AccessMethodType.GazeSelection) dashBoardKey = iOSGazeDashboard;
								else if (accessMethodType.HasValue) dashBoardKey = iOSTouchDashboard;
							}
						}
						else if (operatingSystem == OperatingSystem.Windows)
						{
							if (accessMethodType.HasValue)
							{
								if (accessMethodType == AccessMethodType.GazeSelection) dashBoardKey = WindowsGazeDashboard;
								else if (accessMethodType.HasValue) dashBoardKey = WindowsTouchDashboard;
							}
						}
					}

					// A selected key that is absent from the configuration leaves the dashboard id
					// unchanged.
					if (dashBoardKey != null && configurationInfo.TryGetValue(dashBoardKey, out var dashboardInfo))
					{
						dashboardUniqueId = new Guid(dashboardInfo);
					}
				}

				return new PreConfiguredPages
				{
					MessageBarUniqueId = messageBarUniqueId,
					DashboardUniqueId = dashboardUniqueId
				};
			}
		}

		#endregion

		#region ISyncableItem

		/// <summary>
		/// Fixed id shared by every instance. SyncIdentifier is therefore identical for all
		/// PageSetProperties objects.
		/// </summary>
		public static Guid PageSetPropertiesUniqueId = Guid.Parse("964627c8-e6ef-4b89-b22b-d05e2e2d9aa9");

		public static SyncIdentifier PageSetPropertiesSyncIdentifier =
			new SyncIdentifier(SyncableItemType.PageSetProperties.ToString(), PageSetPropertiesUniqueId.ToString());

		// ReSharper disable MemberCanBePrivate.Global
		// ReSharper disable UnusedAutoPropertyAccessor.Local
		[Ignore]
		public SyncIdentifier SyncIdentifier => new SyncIdentifier(SyncableItemType.PageSetProperties.ToString(),
			PageSetPropertiesUniqueId.ToString());

		[Ignore]
		public SyncValue SyncValue
		{
			// Combines the two stored columns. The setter reads value.Timestamp as UTC ticks and
			// copies SyncHash unchanged.
			get => new SyncValue(Timestamp, SyncHash);
			private set
			{
				if (Equals(SyncValue, value))
				{
					return;
				}

				Timestamp = new DateTime(value.Timestamp, DateTimeKind.Utc);
				SyncHash = value.SyncHash;
			}
		}
		// ReSharper restore UnusedAutoPropertyAccessor.Local
		// ReSharper restore MemberCanBePrivate.Global

		private static readonly TableColumn TimestampTableColumn =
			TableColumn.Factory<PageSetProperties, DateTime>(pageSetProperties => pageSetProperties.Timestamp);

		private static readonly TableColumn SyncHashTableColumn =
			TableColumn.Factory<PageSetProperties, long>(pageSetProperties => pageSetProperties.SyncHash);

		private static readonly TableColumn IdTableColumn =
			TableColumn.Factory<PageSetProperties, int>(pageSetProperties => pageSetProperties.Id);

		/// <summary>
		/// Targets the table that holds the Timestamp column. The three placeholders are bound in
		/// UpdateSyncValue in the order timestamp, hash, id.
		/// </summary>
		private static readonly string UpdateSyncValueQuery = $"UPDATE {TimestampTableColumn.TableName} " +
															  $"SET {TimestampTableColumn} = ?, {SyncHashTableColumn} = ? " +
															  $"WHERE {IdTableColumn} = ?";

		/// <summary>
		/// Stores the new value in memory, then writes only the timestamp and hash columns when the
		/// row exists. The SyncData entry is updated in every case, marked deleted when Id is 0,
		/// which is how Remove records a deletion.
		/// </summary>
		public void UpdateSyncValue(SyncValue syncValue)
		{
			SyncValue = syncValue;
			var deleted = Id == 0;

			// Carefully cross-reference between this file and the column annotations. Note that we can update
			// just two columns here rather than the entire object.
			PageSet.Execute(db =>
			{
				if (!deleted)
				{
					var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, UpdateSyncValueQuery);
					// If the statement cannot be prepared, the column update is skipped and only
					// SyncData is written.
					if (stmt != null)
					{
						db.Platform.SQLiteApi.BindInt64(stmt, 1, SyncValue.Timestamp);
						db.Platform.SQLiteApi.BindInt64(stmt, 2, SyncValue.SyncHash);
						db.Platform.SQLiteApi.BindInt(stmt, 3, Id);
						db.Platform.SQLiteApi.Step(stmt);
						db.Platform.SQLiteApi.Finalize(stmt);
					}
				}

				// Deliberately update the SyncData table after the previous update in case PageSet doesn't exist yet
				// for foreign key integrity. This can happen if a PageSet is being downloaded and the sync hash for
				// the PageSet itself hasn't been set yet
				SyncData.Update(db, SyncData.Factory(this, deleted), true);
			});
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Passes the calling member's name, filled in by CallerMemberName, to the overridable
			// overload.
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// Raises the event only when there are subscribers.
			PropertyChanged?.Invoke(this, eventArgs);
		}

		#endregion

		public static readonly bool DefaultMessageBarVisible = true;
		public static readonly bool DefaultToolBarVisible = true;
		public static readonly bool DefaultSceneVisible = false;
		public static readonly bool DefaultGridVisible = true;
		/// <summary>
		/// Seven columns by four rows, following the (columns, rows) constructor order used in
		/// UnpackFromCore.
		/// </summary>
		public static readonly GridDimension DefaultGridDimension = new GridDimension(7, 4);
		public static readonly SmartSymLayout DefaultSmartSymLayout = SmartSymLayout.TextBottomImageTop;
		public static readonly string DefaultFontFamily = "Cambridge";
		/// <summary>
		/// Also used as the fallback for MessageWindowFontSize when the stored value is close to
		/// zero.
		/// </summary>
		public static readonly float DefaultFontSize = 1.0f;
		public static readonly BritezaFontStyle DefaultFontStyle = BritezaFontStyle.None;
		public static readonly BritezaColor DefaultPageBackgroundColor = BritezaColors.Ash;
		public static readonly BritezaColor DefaultMessageBarBackgroundColor = BritezaColors.Gray;
		public static readonly BritezaColor DefaultToolBarBackgroundColor = BritezaColors.Graphite;
		public static readonly bool DefaultMessageWindowLabelAboveSymbol = false;
		public static readonly BritezaColor DefaultMessageWindowBackgroundColor = BritezaColors.PureWhite;
		/// <summary>
		/// Returned by GetMessageWindowTextColor whenever no text colour has been stored.
		/// </summary>
		public static readonly BritezaColor DefaultMessageWindowTextColor = BritezaColors.Pebble;
		public static readonly BritezaColor DefaultMessageWindowHighlightColor = BritezaColors.PureYellow;
		public static readonly float DefaultGridMargin = 12f;
		public static readonly ToolbarLocation DefaultToolbarLocation = ToolbarLocation.Left;
		public static readonly bool DefaultButtonSearchAllowDuplicateMatches = false;
		public static readonly bool DefaultButtonSearchShowHiddenPaths = true;
		public static readonly bool DefaultButtonSearchPathIsAccessible = false;
		public static readonly BritezaColor DefaultLinkIndicatorCornerTabColor = new BritezaColor(0x4B000000);
		public static readonly ScrollButtonStyle DefaultScrollButtonStyle = new ScrollButtonStyle
		{
			ArrowColor = new BritezaColor(4287006342),
			BorderColor = new BritezaColor(4287006342),
			BackgroundColor = new BritezaColor(4294967295),
			BorderWidth = 2,
			UseDefault = true
		};
		public static readonly PageSetDefaults DefaultPageSetDefaults = new PageSetDefaults
		{
			ButtonSearchAllowDuplicateMatches = false,
			ButtonSearchPathIsAccessible = false,
			ButtonSearchShowHiddenPaths = true
		};

		/// <summary>
		/// Bit flags stored in CapabilityFlags. Each value is a distinct power of two, so any
		/// combination can be tested independently.
		/// </summary>
		[Flags]
		private enum PageSetCapabilities : uint
		{
			ToolBar = 1u,
			MessageBar = 2u,
			SwipeNavigation = 4u,
			DynamicGrid = 8u,
			ToolBarToggle = 16u,
			MessageBarToggle = 32u,
			PageDynamicGridOverride = 64u,
			PageMessageBarToggleOverride = 128u,
			VocabPlanner = 256u,
		}
	}
}
