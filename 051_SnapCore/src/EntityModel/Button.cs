/*
 * Models one persisted button on a page. It holds the button's SQLite.Net columns, a lazily loaded
 * image, audio, symbol color data and command sequence, and a pluggable content-type handler that
 * is rebuilt from a serialized string and decides what pressing the button does. Edits go through
 * nested IEditOperation classes. Their ExecuteAndInvert applies stored values and keeps the ones
 * it replaces, so a second call undoes the first, and Persist then writes the button through Save.
 * DoSave writes the image, recording and color data to the page set before inserting or updating
 * the button row and then its command sequence. DoRemove deletes the command sequence and the row
 * before the stored media.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PropertyChanged;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Briteza.Access;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Briteza.Sas;
using Briteza.Tts;
using SQLiteColumn = SQLite.Net.Attributes.ColumnAttribute;
using SQLiteMaxLength = SQLite.Net.Attributes.MaxLengthAttribute;
using SQLiteUnique = SQLite.Net.Attributes.UniqueAttribute;
using Snap.Core.Commands;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.Locale;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;
using Svg;
using Voice = Snap.Core.EntityModel.Voice;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.Storage;

namespace Snap.Core.EntityModel
{
    public class Button : PersistedElement, IButton, IColorReplacementInfoProvider
    {
        /// <summary>
        /// Services shared by every Button, resolved from CoreIoc on first use through the
        /// properties in the Services region and cached for the life of the process.
        /// </summary>
        private static ISnapSas _sasHelper;
        private static ISnapProductManager _snapProductManager;
        private static ISecondaryDisplayController _secondaryDisplayController;

        /// <summary>
        /// Per-instance logger. It is used by the DeepCopy trace and to observe the fire-and-forget
        /// secondary display tasks started during speech playback.
        /// </summary>
        private readonly ILogger _logger;

        #region Table Column Getter
        
        /// <summary>
        /// Loads the CommandSequence row linked to a button; GetCommandSequence runs it only while
        /// _commandSequence is still null.
        /// </summary>
        private static readonly OneToOneQuery<Button, CommandSequence> CommandSequenceQuery = new OneToOneQuery<Button, CommandSequence>(b => b.CommandSequence);

        #endregion Table Column Getter
        
        #region Table Column Information
        
        /// <summary>
        /// Column descriptors used only by GetSearchData to build qualified column and table names.
        /// Renaming one of these properties changes the generated SQL text.
        /// </summary>
        private static readonly TableColumn ButtonIdCol = Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.Id);
        private static readonly TableColumn ButtonElementReferenceIdCol = Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.ElementReferenceId);
        private static readonly TableColumn ButtonBorderColorCol = Snap.Core.Common.TableColumn.Factory<Button, BritezaColor>(button => button.BorderColor);
        private static readonly TableColumn ButtonLabelCol = Snap.Core.Common.TableColumn.Factory<Button, string>(button => button.Label);
        private static readonly TableColumn ButtonBorderThicknessCol = Snap.Core.Common.TableColumn.Factory<Button, float>(button => button.BorderThickness);
        private static readonly TableColumn ButtonCommandFlagsCol = Snap.Core.Common.TableColumn.Factory<Button, ButtonCommandFlags>(button => button.CommandFlags);
        private static readonly TableColumn ButtonPageSetImageIdCol = Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.PageSetImageId);
        private static readonly TableColumn ButtonLibrarySymbolIdCol = Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.LibrarySymbolId);
        private static readonly TableColumn ButtonSymbolColorDataIdCol = Snap.Core.Common.TableColumn.Factory<Button, int>(button => button.SymbolColorDataId);
        private static readonly TableColumn ButtonSmartSymLayoutCol = Snap.Core.Common.TableColumn.Factory<Button, SmartSymLayout?>(button => button.SmartSymLayout);
        
        /// <summary>
        /// ElementReference columns: its Id and PageId drive the two joins, and the colors are
        /// returned as BackgroundColor and LabelColor.
        /// </summary>
        private static readonly TableColumn ElementReferenceIdCol = Snap.Core.Common.TableColumn.Factory<ElementReference, int>(reference => reference.Id);
        private static readonly TableColumn ElementReferencePageIdCol = Snap.Core.Common.TableColumn.Factory<ElementReference, int>(reference => reference.PageId);
        private static readonly TableColumn ElementReferenceBackgroundColorCol = Snap.Core.Common.TableColumn.Factory<ElementReference, BritezaColor>(reference => reference.BackgroundColor);
        private static readonly TableColumn ElementReferenceForegroundColorCol = Snap.Core.Common.TableColumn.Factory<ElementReference, BritezaColor>(reference => reference.ForegroundColor);
        
        /// <summary>
        /// Page columns selected so a search hit carries the page title and the page's serialized
        /// symbol person colors.
        /// </summary>
        private static readonly TableColumn PageIdCol = Snap.Core.Common.TableColumn.Factory<Page, int>(page => page.Id);
        private static readonly TableColumn PageTitleCol = Snap.Core.Common.TableColumn.Factory<Page, string>(page => page.Title);
        private static readonly TableColumn PageSerializedSymbolPersonColorsCol = Snap.Core.Common.TableColumn.Factory<Page, string>(page => page.SerializedSymbolPersonColors);
        
        #endregion Table Column Information

        /// <summary>
        /// Chooses the handler class for each content type. Any ContentType without an entry, such
        /// as Regular, yields a null ContentTypeHandler. Each listed type is built by
        /// Activator.CreateInstance with (button, null) and copied by FactoryCopy with (button,
        /// handler), so each needs a public two-argument constructor of that shape.
        /// </summary>
        private static readonly Dictionary<ButtonContentType, Type> ContentTypeHandlerMap = new Dictionary<ButtonContentType, Type>
        {
            { ButtonContentType.Predictor, typeof(PredictorButtonHandler) },
            { ButtonContentType.Keyboard, typeof(KeyboardButtonHandler) },
            { ButtonContentType.Inflector, typeof(InflectorButtonHandler) },
            { ButtonContentType.Grammar, typeof(GrammarButtonHandler) },
            { ButtonContentType.ImpliedSubject, typeof(ImpliedSubjectHandler) },
        };

        /// <summary>
        /// Runs for every instance, including rows that SQLite.Net materializes through the
        /// parameterless constructor, so CoreIoc.Provider must be able to resolve ILoggerFactory
        /// before any button is loaded.
        /// </summary>
        public Button()
        {
            _logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger<Button>();
        }

        #region Table Columns

        /// <summary>
        /// Zero means the row has not been inserted yet. DoSave inserts when it is 0 and updates
        /// otherwise, and DoRemove sets it back to 0 after deleting.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        {
            get { return _id; }
            private set { _id = value; }
        }
        
        #region Label

        /// <summary>
        /// Who set the label: NotSet, User or Command. DoSave recomputes it from Label on every
        /// save unless it is Command, which is left untouched.
        /// </summary>
        public ButtonPropertyOwnership LabelOwnership
        {
            get { return _labelOwnership; }
            set { _labelOwnership = value; }
        }
        
        #endregion Label

        #region Image

        /// <summary>
        /// Same ownership scheme for the image. The image edit operations downgrade it to NotSet
        /// when the image is cleared, unless it is Command.
        /// </summary>
        public ButtonPropertyOwnership ImageOwnership
        {
            get { return _imageOwnership; }
            set { _imageOwnership = value; }
        }
        
        #endregion Image

        public LinkIndicatorStyle? LinkIndicatorStyle
        {
            get { return _linkIndicatorStyle; }
            set { _linkIndicatorStyle = value; }
        }

        public string ContentTag
        {
            get { return _contentTag; }
            set { _contentTag = value; }
        }
        
        /// <summary>
        /// Stored through GetUniqueId and __InternalSetUniqueId. Factory assigns a new Guid, and
        /// DeepCopy keeps the source's value only when copying into another page set.
        /// </summary>
        public Guid UniqueId
        {
            get { return GetUniqueId(); }
            private set { __InternalSetUniqueId(value); }
        }
        
        /// <summary>
        /// One of two image sources. After DoSave at most one of LibrarySymbolId and PageSetImageId
        /// is nonzero: library images set this one and embedded images set PageSetImageId. The
        /// Image setter zeroes both so the next save resolves them again.
        /// </summary>
        [AlsoNotifyFor(nameof(Image), nameof(CurrentImage))]
        public int LibrarySymbolId
        {
            get { return _librarySymbolId; }
            private set { _librarySymbolId = value; }
        }
        
        /// <summary>
        /// Indexed id of an image embedded in the page set; nonzero means DoRemove deletes that
        /// image along with the button.
        /// </summary>
        [Indexed]
        [AlsoNotifyFor(nameof(Image), nameof(CurrentImage))]
        public int PageSetImageId
        {
            get { return _pageSetImageId; }
            private set { _pageSetImageId = value; }
        }
        
        /// <summary>
        /// Row id of the stored SymbolColorData. DoSave sets it after saving the color data and
        /// resets it to 0 when the data has been cleared.
        /// </summary>
        [AlsoNotifyFor(nameof(SymbolColorData))]
        public int SymbolColorDataId
        {
            get { return _symbolColorDataId; }
            private set { _symbolColorDataId = value; }
        }

        /// <summary>
        /// Row id of the saved message recording, written by DoSave from the audio the page set
        /// returns; the MessageRecording setter resets it to 0 until the next save.
        /// </summary>
        [Indexed]
        [AlsoNotifyFor(nameof(MessageRecording), nameof(IsMessageRecordingUsable))]
        public int MessageRecordingId
        {
            get { return _messageRecordingId; }
            set { _messageRecordingId = value; }
        }

        /// <summary>
        /// The getter loads or creates the sequence on first access. The setter ignores a value
        /// that Equals the current one; any other value rewires the command observers through
        /// SetCommandSequence, which is why the generated equality check is switched off.
        /// </summary>
        [OneToOne]
        [DoNotCheckEquality]
        public CommandSequence CommandSequence
        {
            get { return GetCommandSequence(); }
            private set
            {
                if (Equals(_commandSequence, value)) return;

                SetCommandSequence(value);
            }
        }

        /// <summary>
        /// Copied from ElementReference.Id at the start of every DoSave, so the stored foreign key
        /// follows whatever reference object is attached.
        /// </summary>
        [ForeignKey(typeof(ElementReference))]
        public int ElementReferenceId
        {
            get { return _elementReferenceId; }
            private set { _elementReferenceId = value; }
        }
        
        [OneToOne]
        public override ElementReference ElementReference
        {
            get { return _elementReference; }
            protected set { _elementReference = value; }
        }

        /// <summary>
        /// JSON form of MessageSoundMetadata as stored in the table; the MessageSoundMetadata
        /// setter rewrites it, and its getter parses it lazily.
        /// </summary>
        [AlsoNotifyFor(nameof(MessageSoundMetadata), nameof(MessageRecording), nameof(IsMessageRecordingUsable))]
        public string SerializedMessageSoundMetadata
        {
            get { return _serializedMessageSoundMetadata; }
            private set { _serializedMessageSoundMetadata = value; }
        }
        
        #region Label

        /// <summary>
        /// Goes through SetLabel, so assigning Label also overwrites CurrentLabel and discards any
        /// inflected or placeholder text being shown.
        /// </summary>
        public string Label
        {
            get { return GetLabel(); }
            set { SetLabel(value); }
        }
        
        #endregion Label

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public BritezaColor BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        public float BorderThickness
        {
            get { return _borderThickness; }
            set { _borderThickness = value; }
        }
        
        public string FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }
        
        public float? FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        
        public BritezaFontStyle? FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; }
        }

        public SmartSymLayout? SmartSymLayout
        {
            get { return _smartSymLayout; }
            set { _smartSymLayout = value; }
        }

        /// <summary>
        /// Kept in step with the command sequence by UpdateCommandFlags, which ORs in each
        /// command's flags. DeepCopy skips it because the copy's commands recompute it.
        /// </summary>
        [AlsoNotifyFor(nameof(CommandSequence))]
        public ButtonCommandFlags CommandFlags
        {
            get { return _commandFlags; }
            set { _commandFlags = value; }
        }
        
        /// <summary>
        /// Assigning a different type through SetContentType notifies the old handler and discards
        /// it together with any pending serialized data. The next ContentTypeHandler read builds a
        /// default handler for the new type.
        /// </summary>
        [AlsoNotifyFor(nameof(ContentTypeHandler), nameof(SerializedContentTypeHandler))]
        public ButtonContentType ContentType
        {
            get { return GetContentType(); }
            set { SetContentType(value); }
        }
        
        /// <summary>
        /// Persisted handler state. The getter returns the pending string loaded from the row or,
        /// once the handler exists, the handler's current Serialize() output. The setter stores
        /// only a string that differs ordinally from the pending one.
        /// </summary>
        [DoNotCheckEquality]
        [AlsoNotifyFor(nameof(ContentTypeHandler))]
        public string SerializedContentTypeHandler
        {
            get { return GetSerializedContentTypeHandler(); }
            private set
            {
                if (string.Equals(_serializedContentTypeHandler, value, StringComparison.Ordinal)) return;

                SetSerializedContentTypeHandler(value);
            }
        }
        
        /// <summary>
        /// Nullable switch for the message recording; IsMessageRecordingUsable treats only an
        /// explicit true as on.
        /// </summary>
        [AlsoNotifyFor(nameof(IsMessageRecordingUsable))]
        public bool? UseMessageRecording
        {
            get { return _useMessageRecording; }
            set { _useMessageRecording = value; }
        }
        
        /// <summary>
        /// Any value other than None makes both IsMessageRecordingUsable and
        /// IsAudioCueRecordingUsable report false, whatever recordings are attached.
        /// </summary>
        [AlsoNotifyFor(nameof(IsMessageRecordingUsable), nameof(IsAudioCueRecordingUsable))]
        public ActiveContentType ActiveContentType
        {
            get { return _activeContentType; }
            set { _activeContentType = value; }
        }

        #endregion Table Columns

        #region Model leftovers

        /// <summary>
        /// Free-form runtime slot that is not stored and not copied by DeepCopy.
        /// </summary>
        [Ignore]
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Loaded lazily from the page set by the two ids; a button without a Page or PageSet gets
        /// null, which is not cached, so the load is retried on the next read.
        /// </summary>
        [Ignore]
        [AlsoNotifyFor(nameof(CurrentImage))]
        public IBritezaImage Image
        {
            // PageSet.GetImage receives this button as its last argument, which lets the lookup
            // reach the button when needed (the button also implements
            // IColorReplacementInfoProvider).
            get { return _image ?? (_image = Page?.PageSet?.GetImage(PageSetImageId, LibrarySymbolId, this)); }
            // Assigning a new image clears both stored ids so DoSave re-resolves the image, and it
            // replaces CurrentImage. It also derives fresh SymbolColorData from the image, so a
            // plain image clears the old color data on the next save.
            set
            {
                if (Equals(_image, value)) return;

                LibrarySymbolId = PageSetImageId = 0;
                _image = value;
                CurrentImage = value;
                TrySetSymbolColorData(_image);
            }
        }

        /// <summary>
        /// A null _colorData means the color data was never touched, and DoSave then leaves the
        /// stored row alone. The getter binds a Lazy to TryGetSymbolColorData so the database
        /// lookup runs once. The setter pins a fixed value, and a pinned null makes DoSave delete
        /// the stored row.
        /// </summary>
        [Ignore]
        [DoNotCheckEquality]
        private SymbolColorData SymbolColorData
        {
            get
            {
                if (_colorData == null)
                    _colorData = new Lazy<SymbolColorData>(TryGetSymbolColorData);
                return _colorData.Value;
            }
            set
            {
                _colorData = new Lazy<SymbolColorData>(() => value);
            }
        }

        // The setter is written out so reflection finds it on Button: the content type change to
        // Inflector sets Language through typeof(Button)'s property.
        public override string Language { get => base.Language; set => base.Language = value; }

        #endregion

        #region Services

        /// <summary>
        /// Resolved on the first speech or key playback and then reused by all buttons.
        /// </summary>
        [Ignore]
        private static ISnapSas SasHelper => _sasHelper ?? (_sasHelper = CoreIoc.Provider.Resolve<ISnapSas>());

        [Ignore]
        private static ISnapProductManager SnapProductManager => _snapProductManager ?? (_snapProductManager = CoreIoc.Provider.Resolve<ISnapProductManager>());

        [Ignore]
        private static ISecondaryDisplayController SecondaryDisplayController => _secondaryDisplayController ?? (_secondaryDisplayController = CoreIoc.Provider.Resolve<ISecondaryDisplayController>());

        #endregion Services

        #region Convenience properties
        
        /// <summary>
        /// Built on first read. The type comes from ContentTypeHandlerMap; an unmapped ContentType
        /// returns null without caching, so each read repeats the lookup. The private setter is
        /// used by edit operations to install a handler instance, and by SetContentType with null
        /// to force a rebuild.
        /// </summary>
        [Ignore]
        [AlsoNotifyFor(nameof(SerializedContentTypeHandler))]
        public ContentTypeHandlerBase ContentTypeHandler
        {
            get
            {
                if (_contentTypeHandler == null)
                {
                    Type typeOfHandler;
                    if (!ContentTypeHandlerMap.TryGetValue(ContentType, out typeOfHandler)) return null;

                    // The null second argument is the copyFrom parameter, so the handler's
                    // constructor applies its own defaults.
                    _contentTypeHandler = (ContentTypeHandlerBase)Activator.CreateInstance(typeOfHandler, this, null);
                    // A pending string from the database or from __InternalSetContentTypeHandler
                    // restores the saved settings. InitializeWithData reports failure only through
                    // its ignored return value.
                    if (string.IsNullOrEmpty(_serializedContentTypeHandler))
                        _contentTypeHandler.InitializeWithoutData();
                    else
                        _contentTypeHandler.InitializeWithData(_serializedContentTypeHandler);
                    // Once consumed, the string is dropped so the SerializedContentTypeHandler
                    // getter serializes the live handler from now on.
                    _serializedContentTypeHandler = null;
                }
                return _contentTypeHandler;
            }
            private set { _contentTypeHandler = value; }
        }
        
        /// <summary>
        /// The getter parses SerializedMessageSoundMetadata once. Malformed JSON is swallowed and
        /// leaves null, so a bad string is parsed again on every read. The setter keeps both forms
        /// in step and writes a null string for null metadata.
        /// </summary>
        [Ignore]
        [AlsoNotifyFor(nameof(MessageRecording), nameof(IsMessageRecordingUsable))]
        public SoundMetadata MessageSoundMetadata
        {
            get
            {
                if (_messageSoundMetadata == null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(SerializedMessageSoundMetadata))
                        {
                            _messageSoundMetadata = JsonConvert.DeserializeObject<SoundMetadata>(SerializedMessageSoundMetadata);
                        }
                    }
                    catch
                    {
                    }
                }

                return _messageSoundMetadata;
            }
            private set
            {
                _messageSoundMetadata = value;
                SerializedMessageSoundMetadata = _messageSoundMetadata != null ? JsonConvert.SerializeObject(_messageSoundMetadata) : null;
            }
        }
        
        /// <summary>
        /// Reading MessageRecording here can trigger its lazy load from the page set.
        /// </summary>
        [Ignore]
        public bool IsMessageRecordingUsable => ActiveContentType == ActiveContentType.None && (UseMessageRecording == true && MessageRecording != null);

        /// <summary>
        /// Temporary override for the displayed background, set by ImpliedSubjectHandler's
        /// highlight. A null override falls back to BackgroundColor. Notifications are raised by
        /// hand because the property is excluded from woven notification.
        /// </summary>
        [Ignore, DoNotNotify]
        public BritezaColor CurrentBackgroundColor
        {
            get { return _currentBackgroundColor ?? BackgroundColor; }
            private set
            {
                _currentBackgroundColor = value;
                this.SafeRaisePropertyChanged(nameof(CurrentBackgroundColor));
            }
        }

        /// <summary>
        /// Alias for the inherited ForegroundColor; it skips the write when the value Equals the
        /// current one.
        /// </summary>
        [Ignore]
        public BritezaColor LabelColor
        {
            get { return ForegroundColor; }
            set
            {
                if (Equals(LabelColor, value)) return;

                ForegroundColor = value;
            }
        }

        /// <summary>
        /// Setting the base color also drops any override and raises CurrentBackgroundColor so
        /// views redraw. The early return compares the new value with the override field, not with
        /// the stored base color.
        /// </summary>
        [Ignore, DoNotNotify]
        public override BritezaColor BackgroundColor
        {
            get { return base.BackgroundColor; }
            set
            {
                if (Equals(_currentBackgroundColor, value)) return;

                base.BackgroundColor = value;
                _currentBackgroundColor = null;
                this.SafeRaisePropertyChanged(nameof(CurrentBackgroundColor));
            }
        }
        
        /// <summary>
        /// Text actually displayed. Label assignments, content handlers and the active-content and
        /// copy operations write it; it is not stored or copied.
        /// </summary>
        [Ignore]
        public string CurrentLabel
        {
            get { return _currentLabel; }
            set { _currentLabel = value; }
        }

        /// <summary>
        /// Adds the active-content rule to the base check: any active content type reports the
        /// audio cue recording as unusable.
        /// </summary>
        [Ignore]
        public override bool IsAudioCueRecordingUsable => ActiveContentType == ActiveContentType.None && base.IsAudioCueRecordingUsable;
        
        /// <summary>
        /// Every assignment, even to the same value, notifies the user's access method with
        /// ButtonAccessibilityChanged, which is why the generated equality check is off.
        /// </summary>
        [Ignore]
        [DoNotCheckEquality]
        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;
                Page?.PageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ButtonAccessibilityChanged, null);
            }
        }
        
        /// <summary>
        /// Falls back to Image and caches it. Assigning null only clears the cache, so the next
        /// read shows Image again; a later null assignment by an active-content operation is
        /// therefore undone by the next read.
        /// </summary>
        [Ignore]
        public IBritezaImage CurrentImage
        {
            get { return _currentImage ?? (_currentImage = Image); }
            set { _currentImage = value; }
        }
        
        /// <summary>
        /// Lazily loaded from the page set by MessageRecordingId and MessageSoundMetadata. The
        /// setter zeroes the id until the next save and copies the sound's metadata into the stored
        /// JSON; a null sound clears the metadata.
        /// </summary>
        [Ignore]
        [AlsoNotifyFor(nameof(IsMessageRecordingUsable))]
        public IBritezaSound MessageRecording
        {
            get { return _messageRecording ?? (_messageRecording = Page?.PageSet?.GetAudio(MessageRecordingId, MessageSoundMetadata)); }
            set
            {
                if (Equals(_messageRecording, value)) return;

                MessageRecordingId = 0;
                _messageRecording = value;
                MessageSoundMetadata = value?.Metadata;
            }
        }

        [Ignore]
        public ButtonUsageCount CachedUsageCount
        {
            get { return _cachedUsageCount; }
            set { _cachedUsageCount = value; }
        }
        
        #endregion

        #region Static Methods

        /// <summary>
        /// Looks up one button row with its element reference and page through two inner joins and
        /// returns the first mapped row, or null when the id matches nothing. The lines are joined
        /// with newlines. The id is an int, so the interpolated WHERE clause can only contain a
        /// number; for example buttonId 42 ends the query with "= 42".
        /// </summary>
        public static ButtonSearchData GetSearchData(IPageSet pageSet, int buttonId)
        {
            string query = new[]
            {
                "SELECT",
                ButtonIdCol.FullColumnName + " AS ButtonId,",
                ButtonBorderColorCol.FullColumnName + " AS BorderColor,",
                ButtonLabelCol.FullColumnName + " AS Label,",
                ButtonBorderThicknessCol.FullColumnName + " AS BorderWidth,",
                ButtonCommandFlagsCol.FullColumnName + " AS CommandFlags,",
                ButtonPageSetImageIdCol.FullColumnName + " AS PageSetImageId,",
                ButtonLibrarySymbolIdCol.FullColumnName + " AS LibrarySymbolId,",
                ButtonSymbolColorDataIdCol.FullColumnName + " AS SymbolColorDataId,",
                ButtonSmartSymLayoutCol.FullColumnName + " AS ButtonLayout,",
                ElementReferenceIdCol.FullColumnName + " AS ElementReferenceId,",
                ElementReferenceBackgroundColorCol.FullColumnName + " AS BackgroundColor,",
                ElementReferenceForegroundColorCol.FullColumnName + " AS LabelColor,",
                PageIdCol.FullColumnName + " AS PageId,",
                PageTitleCol.FullColumnName + " AS PageName,",
                PageSerializedSymbolPersonColorsCol.FullColumnName + " AS PageSerializedSymbolPersonColors",
                "FROM " + ButtonIdCol.TableName,
                "INNER JOIN " + ElementReferenceIdCol.TableName + " ON " + ElementReferenceIdCol.FullColumnName + " = " + ButtonElementReferenceIdCol.FullColumnName,
                "INNER JOIN " + PageIdCol.TableName + " ON " + PageIdCol.FullColumnName + " = " + ElementReferencePageIdCol.FullColumnName,
                $"WHERE {ButtonIdCol.FullColumnName} = {buttonId}"
            }.Combine("\n");

            // The query runs through the page set's Execute wrapper against its database
            // connection.
            return pageSet.Execute(db => db.Query<ButtonSearchData>(query)).FirstOrDefault();
        }

        #endregion Static Methods
        
        /// <summary>
        /// Undoable label change. Its constructor captures the button's LabelOwnership at creation,
        /// so the operation should be built just before it is executed.
        /// </summary>
        private class ChangeButtonLabelOperation : IEditOperation
        {
            private string _label;
            private ButtonPropertyOwnership _labelOwnership;
            
            protected Button Button;

            public ChangeButtonLabelOperation(Button button, string label, string descriptionKey)
            {
                Button = button;
                _label = label;
                _labelOwnership = Button.LabelOwnership;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            /// <summary>
            /// Swaps rather than sets. After the call the fields hold the label and ownership that
            /// were replaced, so the next call restores them.
            /// </summary>
            public void ExecuteAndInvert()
            {
                var currentLabel = Button.Label;
                var currentLabelOwnership = Button.LabelOwnership;
                
                Button.Label = _label;
                // && binds tighter than ?:, so the test is "not Command and empty label". Tracing
                // it: ownership User with label "" gives NotSet; ownership Command with label ""
                // gives the captured ownership; any non-empty label gives the captured ownership.
                Button.LabelOwnership = Button.LabelOwnership != ButtonPropertyOwnership.Command && 
                        string.IsNullOrEmpty(_label) ? ButtonPropertyOwnership.NotSet : _labelOwnership;

                _label = currentLabel;
                _labelOwnership = currentLabelOwnership;
            }

            public void Persist()
            {
                Button.Save(true);
            }

            /// <summary>
            /// Merges a later label change on the same button by running and persisting it at once;
            /// simulate only reports whether a merge is possible. This operation still holds the
            /// label from before both edits, so one undo of it restores that label.
            /// </summary>
            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                var label = with as ChangeButtonLabelOperation;
                if (label == null || Button != label.Button) return false;
                if (simulate) return true;
                label.ExecuteAndInvert();
                label.Persist();
                return true;
            }
        }
        
        /// <summary>
        /// Undoable image change that also swaps ImageOwnership, SmartSymLayout and the symbol
        /// color data, because assigning Image resets the color data.
        /// </summary>
        private class ChangeButtonImageOperation : IEditOperation
        {
            private SymbolColorData _colorData;
            private IBritezaImage _image;
            private ButtonPropertyOwnership _imageOwnership;
            private SmartSymLayout? _smartSymLayout;

            protected Button Button;
            
            public ChangeButtonImageOperation(Button button, IBritezaImage image, string descriptionKey)
            {
                Button = button;
                _image = image;
                _imageOwnership = Button.ImageOwnership;
                _smartSymLayout = Button.SmartSymLayout;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                var currentImage = Button.Image;
                var currentImageOwnership = Button.ImageOwnership;
                var currentSmartSymLayout = Button.SmartSymLayout;
                // Read before Image is assigned, because the Image setter replaces SymbolColorData
                // with data derived from the new image.
                var currentColorData = Button.SymbolColorData;

                Button.Image = _image;
                // Same precedence as the label rule: clearing the image downgrades ownership to
                // NotSet unless it is Command; otherwise the captured ownership is applied.
                Button.ImageOwnership = Button.ImageOwnership != ButtonPropertyOwnership.Command && _image == null ? ButtonPropertyOwnership.NotSet : _imageOwnership;
                // A TextOnly layout is cleared to null when a user-owned image arrives so the new
                // image can appear. This reads the ownership just written above, so these two
                // statements must stay in this order.
                Button.SmartSymLayout = (Button.SmartSymLayout == Snap.Core.Common.SmartSymLayout.TextOnly && _image != null &&
                                         Button.ImageOwnership == ButtonPropertyOwnership.User) ?
                                         (SmartSymLayout?)null :
                                         _smartSymLayout;

                // The fields now describe the state that was replaced; Persist deletes that image
                // and color data.
                _image = currentImage;
                _imageOwnership = currentImageOwnership;
                _smartSymLayout = currentSmartSymLayout;
                _colorData = currentColorData;
            }

            /// <summary>
            /// Removes the image and color data that this execute or undo took off the button, then
            /// saves the button with its children.
            /// </summary>
            public void Persist()
            {
                Button.Page.PageSet.RemoveImage(_image);
                _colorData?.Remove(Button.Page.PageSet);
                Button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Combined label-and-image edit. Unlike the single-field operations, a Command ownership
        /// is never overwritten here, because the ownership assignments sit inside the if
        /// statements.
        /// </summary>
        private class ChangeButtonLabelAndImageOperation : IEditOperation
        {
            private SymbolColorData _colorData;
            private IBritezaImage _image;
            private ButtonPropertyOwnership _imageOwnership;
            private string _label;
            private ButtonPropertyOwnership _labelOwnership;
            private SmartSymLayout? _smartSymLayout;
            
            protected Button Button;

            public ChangeButtonLabelAndImageOperation(Button button, string label, IBritezaImage image, string descriptionKey)
            {
                Button = button;
                _label = label;
                _labelOwnership = Button.LabelOwnership;
                _image = image;
                _imageOwnership = Button.ImageOwnership;
                _smartSymLayout = Button.SmartSymLayout;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                var currentLabel = Button.Label;
                var currentLabelOwnership = Button.LabelOwnership;
                var currentImage = Button.Image;
                var currentImageOwnership = Button.ImageOwnership;
                var currentSmartSymLayout = Button.SmartSymLayout;
                var currentColorData = Button.SymbolColorData;

                Button.Label = _label;
                // When ownership is not Command, an empty label becomes NotSet and any other label
                // gets the ownership captured at construction.
                if (Button.LabelOwnership != ButtonPropertyOwnership.Command)
                    Button.LabelOwnership = string.IsNullOrEmpty(_label) ? ButtonPropertyOwnership.NotSet : _labelOwnership;

                Button.Image = _image;

                if (Button.ImageOwnership != ButtonPropertyOwnership.Command)
                    Button.ImageOwnership = _image == null ? ButtonPropertyOwnership.NotSet : _imageOwnership;

                // Same layout rule as the image-only operation: a TextOnly layout is cleared when
                // a user-owned image is applied.
                Button.SmartSymLayout = (Button.SmartSymLayout == Snap.Core.Common.SmartSymLayout.TextOnly && _image != null &&
                                        Button.ImageOwnership == ButtonPropertyOwnership.User) ?
                                            (SmartSymLayout?)null :
                                            _smartSymLayout;

                _label = currentLabel;
                _labelOwnership = currentLabelOwnership;
                _image = currentImage;
                _imageOwnership = currentImageOwnership;
                _smartSymLayout = currentSmartSymLayout;
                _colorData = currentColorData;
            }

            public void Persist()
            {
                Button.Page.PageSet.RemoveImage(_image);
                _colorData?.Remove(Button.Page.PageSet);
                Button.Save(true);
            }

            /// <summary>
            /// Merges a later combined edit on the same button by executing and persisting it at
            /// once, in the same way as the label operation.
            /// </summary>
            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                var label = with as ChangeButtonLabelAndImageOperation;
                if (label == null || Button != label.Button) return false;

                if (simulate) return true;
                
                label.ExecuteAndInvert();
                label.Persist();
                return true;
            }
        }
        
        /// <summary>
        /// Swaps either the message recording or the audio cue recording; any ButtonAudioType other
        /// than Message targets the audio cue.
        /// </summary>
        private class ChangeButtonAudioOperation : IEditOperation
        {
            private readonly Button _button;
            private readonly ButtonAudioType _buttonAudioType;

            private IBritezaSound _audio;
            
            public ChangeButtonAudioOperation(Button button, IBritezaSound audio, ButtonAudioType buttonAudioType, string descriptionKey)
            {
                _button = button;
                _audio = audio;
                _buttonAudioType = buttonAudioType;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                IBritezaSound currentAudio;
                if (_buttonAudioType == ButtonAudioType.Message)
                {
                    currentAudio = _button.MessageRecording;
                    _button.MessageRecording = _audio;
                }
                else
                {
                    currentAudio = _button.AudioCueRecording;
                    _button.AudioCueRecording = _audio;
                }

                _audio = currentAudio;
            }

            /// <summary>
            /// Saves the button first, then deletes from the page set the recording that the last
            /// execute or undo removed from the button.
            /// </summary>
            public void Persist()
            {
                _button.Save(true);
                _button.Page.PageSet.RemoveAudio(_audio);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Undoable content tag change. Tracing it with prev A and next B: the first call sets B
        /// and leaves next A, prev B; the second call sets A and leaves next B, prev A.
        /// </summary>
        private class ButtonContentTagOperation : IEditOperation
        {
            private readonly Button _button;
            private string _contentTagNext;
            private string _contentTagPrev;
            
            public ButtonContentTagOperation(Button button, string newTag, string descriptionKey)
            {
                _button = button;
                _contentTagPrev = button.ContentTag;
                _contentTagNext = newTag;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                _button.ContentTag = _contentTagNext;
                _contentTagNext = _contentTagPrev;
                _contentTagPrev = _button.ContentTag;
            }

            public void Persist()
            {
                _button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Undoable content-type change. The constructor pre-computes the property values and
        /// commands that the new type needs. Only Regular supplies a replacement command
        /// (DoMessage); every other type swaps in an empty list, so executing it clears the
        /// button's commands and undo puts them back.
        /// </summary>
        private class ChangeButtonContentTypeOperation : IEditOperation
        {
            private readonly Button _button;
            private readonly List<CommandHandler> _commandsToSwap;
            private readonly List<Tuple<PropertyInfo, object>> _propsAndNewValues;

            private ContentTypeHandlerBase _cachedContentTypeHandler;
            private bool _restoreContentTypeHandler;

            public ChangeButtonContentTypeOperation(Button button, ButtonContentType newType, string descriptionKey)
            {
                _button = button;
                DescriptionKey = descriptionKey;

                _propsAndNewValues = new List<Tuple<PropertyInfo, object>>();
                _commandsToSwap = new List<CommandHandler>();

                // Each case queues the property writes that type needs. Property lookups are by
                // name, and a name that does not resolve gives a null PropertyInfo, which
                // ExecuteAndInvert skips.
                switch (newType)
                {
                    case ButtonContentType.Regular:
                        _commandsToSwap.Add(new DoMessage());
                        break;
                    case ButtonContentType.Inflector:
                        // Inflector and Predictor buttons first lose label, image, message, audio
                        // cue and active content through ClearButtonContent.
                        ClearButtonContent();
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("Language"),
                            _button.LanguageModel.Name));
                        break;
                    case ButtonContentType.Keyboard:
                        // Keyboard keys drop all whitespace and keep at most MaxKeyLabelLength
                        // characters. For example "Hello World Again" becomes "HelloWorldAgain"
                        // (15 characters) and is cut to "HelloWorld".
                        var label = Regex.Replace(_button.Label ?? string.Empty, @"\s+", "");
                        if (label.Length > Button.KeyboardButtonHandler.MaxKeyLabelLength)
                            label = label.Substring(0, Button.KeyboardButtonHandler.MaxKeyLabelLength);
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("Label"),label));
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("AudioCue"), null));
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("ActiveContentType"), ActiveContentType.None));
                        break;
                    // Grammar and implied-subject buttons keep their label but lose the message,
                    // audio cue and active content, because they speak their word tokens.
                    case ButtonContentType.ImpliedSubject:
                    case ButtonContentType.Grammar:
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("Message"), null));
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("AudioCue"), null));
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof (Button).GetRuntimeProperty("ActiveContentType"), ActiveContentType.None));
                        break;
                    case ButtonContentType.Predictor:
                        ClearButtonContent();
                        break;
                }

                // ContentType is queued last so the earlier writes happen under the old type. Its
                // setter then discards the old handler.
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof(Button).GetRuntimeProperty("ContentType"), newType));
            }

            public string DescriptionKey { get; }

            /// <summary>
            /// On the first and every odd call this captures the outgoing handler. The commands are
            /// swapped, each queued property stores its current value in place of the new one, and
            /// the list is reversed so undo restores in the opposite order.
            /// </summary>
            public void ExecuteAndInvert()
            {
                if (!_restoreContentTypeHandler)
                    _cachedContentTypeHandler = _button.ContentTypeHandler;

                var oldCommands = new List<CommandHandler>(_button.CommandSequence.Commands);
                _button.CommandSequence.Commands.Clear();
                foreach (var command in _commandsToSwap) _button.CommandSequence.Commands.Add(command);
                _commandsToSwap.Clear();
                _commandsToSwap.AddRange(oldCommands);

                for (int i = 0; i < _propsAndNewValues.Count; i++)
                {
                    var tuple = _propsAndNewValues[i];
                    var propInfo = tuple.Item1;
                    if (propInfo == null) continue;

                    // Replaces the pair in place, so after the loop the list holds the values
                    // needed to reverse this call.
                    _propsAndNewValues[i] = new Tuple<PropertyInfo, object>(propInfo, propInfo.GetValue(_button));
                    propInfo.SetValue(_button, tuple.Item2);
                }
                _propsAndNewValues.Reverse();

                // On undo, the restored ContentType has already nulled the handler, so a copy of
                // the saved handler bound to this button is installed. The cache is cleared so the
                // next redo captures afresh.
                if (_restoreContentTypeHandler && _cachedContentTypeHandler != null)
                {
                    _button.ContentTypeHandler = _cachedContentTypeHandler.FactoryCopy(_button);
                    _cachedContentTypeHandler = null;
                }
                _restoreContentTypeHandler = !_restoreContentTypeHandler;
                // Any disabled state left by the previous handler (inflector or predictor buttons
                // can disable themselves) is cleared in both directions.
                _button.Disabled = false;

                // Only the types that queue an ActiveContentType write trigger the refresh; the
                // check sees the boxed enum value whether it is new or restored.
                if (_propsAndNewValues.Any(v => v.Item2 is ActiveContentType))
                    _button.Page.RefreshActiveContentUpdaters();
            }

            public void Persist()
            {
                _button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }

            /// <summary>
            /// Queues resets of the label, image, their ownerships, the message, the audio cue and
            /// the active content type.
            /// </summary>
            private void ClearButtonContent()
            {
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("Label"), null));
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("LabelOwnership"), ButtonPropertyOwnership.NotSet));
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("Image"), null));
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ImageOwnership"), ButtonPropertyOwnership.NotSet));
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("Message"), null));
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("AudioCue"), null));
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ActiveContentType"), ActiveContentType.None));
            }
        }
        
        /// <summary>
        /// Undoable replacement of the content-type handler, with label adjustments that depend on
        /// the new handler's type. A null handler returns before any state is captured.
        /// </summary>
        private class ChangeButtonContentTypeHandlerOperation : IEditOperation
        {
            private readonly Button _button;
            private readonly Action _postExecuteAndInvertAction;
            private readonly List<Tuple<PropertyInfo, object>> _propsAndNewValues;
            private LocalizableEnumValueConverter<KeyType> _keyTypeConverter;

            private LocalizableEnumValueConverter<KeyType> KeyTypeConverter => _keyTypeConverter ?? (_keyTypeConverter = new KeyTypeValueConverter());

            public ChangeButtonContentTypeHandlerOperation(Button button, ContentTypeHandlerBase newHandler, string descriptionKey)
            {
                if (newHandler == null) return;

                _button = button;
                DescriptionKey = descriptionKey;

                _propsAndNewValues = new List<Tuple<PropertyInfo, object>>();

                // For an inflector, the displayed label becomes either the localized inflector
                // name or the plain label, depending on DisplayInflection.
                if (newHandler is InflectorButtonHandler)
                {
                    var inflectorHandler = (InflectorButtonHandler) newHandler;
                    if (inflectorHandler.DisplayInflection)
                    {
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof(Button).GetRuntimeProperty("CurrentLabel"),
                            _button?.LanguageModel?.GetLocalizedInflectorString(
                                _button?.LanguageModel?.Name, inflectorHandler.Inflector?.Name)));
                    }
                    else
                    {
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                            typeof(Button).GetRuntimeProperty("CurrentLabel"), _button.Label));
                    }
                }
                else if (newHandler is PredictorButtonHandler)
                {
                    // For a predictor, the handler left on the button after each execute or undo
                    // is reset to its default content.
                    _postExecuteAndInvertAction = () =>
                    {
                        ((_button.ContentTypeHandler as PredictorButtonHandler))?.SetToDefaultContent();
                    };
                }
                else if (newHandler is KeyboardButtonHandler)
                {
                    // A special key takes its localized key name as its label. A key set back to
                    // RegularKey clears the label only if the current handler held a special key
                    // and a label exists. The cast requires the button's current handler to be a
                    // KeyboardButtonHandler.
                    var keyboardHandler = (KeyboardButtonHandler)newHandler;
                    
                    if (keyboardHandler.Key != KeyType.RegularKey)
                    {
                        var label = KeyTypeConverter.ConvertUsingCultureInfo(keyboardHandler.Key, typeof (string), null, button.LanguageModel.CultureInfo);
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("Label"), label));
                    }
                    else if (((KeyboardButtonHandler) _button.ContentTypeHandler).Key != KeyType.RegularKey && !string.IsNullOrEmpty(_button.Label))
                    {
                        _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("Label"), null));
                    }
                }

                // The handler itself is applied last, after the label writes queued above.
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ContentTypeHandler"), newHandler));
            }

            public string DescriptionKey { get; }

            /// <summary>
            /// Each call swaps the queued values with the button's current ones. Unlike the
            /// content-type operation the list is not reversed, so undo writes in the same order.
            /// </summary>
            public void ExecuteAndInvert()
            {
                for (int i = 0; i < _propsAndNewValues.Count; i++)
                {
                    var tuple = _propsAndNewValues[i];
                    var propInfo = tuple.Item1;
                    if (propInfo == null) continue;

                    _propsAndNewValues[i] = new Tuple<PropertyInfo, object>(propInfo, propInfo.GetValue(_button));
                    propInfo.SetValue(_button, tuple.Item2);
                }

                _postExecuteAndInvertAction?.Invoke();
            }

            public void Persist()
            {
                _button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Undoable language change. For Inflector buttons it also resets the inflector to the new
        /// language model's reset inflector; for special keyboard keys it relocalizes the key
        /// label; buttons with active content relocalize their page's content updaters.
        /// </summary>
        private class ChangeButtonLanguageOperation : IEditOperation
        {
            private readonly Button _button;
            private string _language;
            private ChangeButtonContentTypeHandlerOperation _contentTypeOperation;

            public ChangeButtonLanguageOperation(Button button, string language, string descriptionKey)
            {
                _button = button;
                _language = language;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            /// <summary>
            /// The language is swapped first, so LanguageModel already reflects the new language
            /// when the nested handler operation is built.
            /// </summary>
            public void ExecuteAndInvert()
            {
                string previousLanguage = _button.Language;
                _button.Language = _language;
                _language = previousLanguage;

                if (_button.ContentType == ButtonContentType.Inflector)
                {
                    // The nested operation is created on the first call only and then toggled on
                    // each later call, so it undoes and redoes together with the language.
                    if (_contentTypeOperation == null)
                    {
                        // A copy bound to this button is edited, so the live handler stays
                        // untouched until the nested operation installs the copy.
                        var handler = _button.ContentTypeHandler.FactoryCopy(_button) as InflectorButtonHandler;
                        if (handler != null)
                        {
                            handler.Inflector = _button.LanguageModel.ResetInflector;
                            _contentTypeOperation = new ChangeButtonContentTypeHandlerOperation(_button, handler, DescriptionKey);
                        }
                    }

                    _contentTypeOperation?.ExecuteAndInvert();
                }
                else if (_button.ContentType == ButtonContentType.Keyboard)
                {
                    var keyboardHandler = _button.ContentTypeHandler as KeyboardButtonHandler;
                    if (keyboardHandler != null && keyboardHandler.Key != KeyType.RegularKey)
                        keyboardHandler.TryLocalize();
                }

                if (_button.ActiveContentType != ActiveContentType.None)
                {
                    _button.Page.LocalizeContentUpdaters();
                }
            }

            public void Persist()
            {
                _button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Undoable change of the button's active content (live status shown on the button). The
        /// constructor captures the current recordings for Persist to delete, decides whether the
        /// commands may be replaced, and queues either a restore of the static label and image or a
        /// wipe of message and audio content.
        /// </summary>
        private class ChangeButtonActiveContentTypeOperation : IEditOperation
        {
            private readonly Button _button;
            private readonly List<CommandHandler> _commandsToSwap;
            private readonly List<Tuple<PropertyInfo, object>> _propsAndNewValues;
            private readonly bool _replaceActions;

            private IBritezaSound _audioCueRecording;
            private IBritezaSound _messageRecording;

            public ChangeButtonActiveContentTypeOperation(Button button, ActiveContentType newType, string descriptionKey, bool autoPopulateAction = true)
            {
                _button = button;
                DescriptionKey = descriptionKey;
                _messageRecording = (IBritezaSound) typeof (Button).GetRuntimeProperty("MessageRecording").GetValue(_button);
                _audioCueRecording = (IBritezaSound) typeof (Button).GetRuntimeProperty("AudioCueRecording").GetValue(_button);

                _propsAndNewValues = new List<Tuple<PropertyInfo, object>>();
                _commandsToSwap = new List<CommandHandler>();

                // Decided once from the commands present at construction and reused for undo, so
                // redo and undo swap the same lists.
                _replaceActions = autoPopulateAction && ShouldReplaceActions();

                switch (newType)
                {
                    case ActiveContentType.AccessMethodPauseState:
                        _commandsToSwap.Add(new PauseAccessMethod());
                        break;
                    case ActiveContentType.ChatMode:
                        _commandsToSwap.Add(new ToggleChatMode());
                        break;
                    case ActiveContentType.SpeechMuteUnmute:
                        _commandsToSwap.Add(new VolumeMute());
                        break;
                    case ActiveContentType.FeedbackMuteUnmute:
                        _commandsToSwap.Add(new FeedbackVolumeMute());
                        break;
                    case ActiveContentType.SpeakingState:
                        _commandsToSwap.Add(new SpeakMessageWindow());
                        break;
                    case ActiveContentType.PartnerWindowPowerState:
                        _commandsToSwap.Add(new PartnerWindowTogglePower());
                        break;
                    case ActiveContentType.CurrentBoardmakerActivity:
                        _commandsToSwap.Add(new OpenCurrentAtlasActivity());
                        break;
                    case ActiveContentType.DesktopAccessState:
                        _commandsToSwap.Add(new ToggleDesktopAccess());
                        break;
                    case ActiveContentType.MessageWindowUndoState:
                        _commandsToSwap.Add(new UndoMessageWindow());
                        break;
                    case ActiveContentType.MessageWindowRedoState:
                        _commandsToSwap.Add(new RedoMessageWindow());
                        break;
                    case ActiveContentType.VocabularyPlannerState:
                        _commandsToSwap.Add(new ToggleVocabularyPlanner());
                        break;
                    // We want to add DoMessage handlers in case the action of a plain label button is swapped
                    case ActiveContentType.None:
                    case ActiveContentType.Date:
                    case ActiveContentType.DayOfTheWeek:
                    case ActiveContentType.Time:
                    case ActiveContentType.BatteryLevel:
                    case ActiveContentType.SpeechVolume:
                    case ActiveContentType.FeedbackVolume:
                    case ActiveContentType.AccessItConnectionStatus:
                    case ActiveContentType.PartnerWindowBrightness:
                    case ActiveContentType.AccessTime:
                    case ActiveContentType.Year:
                        _commandsToSwap.Add(new DoMessage());
                        break;
                }

                // Returning to None restores CurrentLabel and CurrentImage from Label and Image.
                // Any other type blanks the display and clears the message, both recordings and
                // their use flags, and the audio cue.
                if (newType == ActiveContentType.None)
                {
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("CurrentLabel"), _button.Label));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("CurrentImage"), _button.Image));
                }
                else
                {
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("CurrentLabel"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("CurrentImage"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof(Button).GetRuntimeProperty("Message"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("MessageRecording"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("UseMessageRecording"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("AudioCue"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("AudioCueRecording"), null));
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(typeof (Button).GetRuntimeProperty("UseAudioCueRecording"), null));
                }

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ActiveContentType"), newType));
            }

            public string DescriptionKey { get; }

            /// <summary>
            /// _messageRecording and _audioCueRecording keep the values captured at construction
            /// across every execute.
            /// </summary>
            public void ExecuteAndInvert()
            {
                var oldMessageRecording = _messageRecording;
                var oldAudioCueRecording = _audioCueRecording;

                if (_replaceActions)
                {
                    var oldCommands = new List<CommandHandler>(_button.CommandSequence.Commands);
                    _button.CommandSequence.Commands.Clear();
                    foreach (var command in _commandsToSwap) _button.CommandSequence.Commands.Add(command);
                    _commandsToSwap.Clear();
                    _commandsToSwap.AddRange(oldCommands);
                }

                // The swap-and-record loop matches the content-type operation, and the reversal
                // below makes undo restore ActiveContentType first.
                for (int i = 0; i < _propsAndNewValues.Count; i++)
                {
                    var (propInfo, value) = _propsAndNewValues[i];
                    if (propInfo == null) continue;

                    _propsAndNewValues[i] = new Tuple<PropertyInfo, object>(propInfo, propInfo.GetValue(_button));
                    propInfo.SetValue(_button, value);
                }
                _propsAndNewValues.Reverse();
                _button.Disabled = false;
                
                // Runs in both directions so the page starts or stops the live updater for this
                // button.
                _button.Page.RefreshActiveContentUpdaters();

                _messageRecording = oldMessageRecording;
                _audioCueRecording = oldAudioCueRecording;
            }

            /// <summary>
            /// Deletes the recordings the button held before this operation from the page set, then
            /// saves the button.
            /// </summary>
            public void Persist()
            {
                _button.Page.PageSet.RemoveAudio(_messageRecording);
                _button.Page.PageSet.RemoveAudio(_audioCueRecording);
                _button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }

            /// <summary>
            /// Commands are replaced only if there are none, or there is exactly one that is a
            /// DoMessage or that belongs to the current active content type. For example a ChatMode
            /// button whose only command is ToggleChatMode qualifies, while any button with two
            /// commands keeps them.
            /// </summary>
            private bool ShouldReplaceActions()
            {
                var actions = _button.CommandSequence.Commands;

                if (!actions.Any()) return true;

                return actions.Count == 1 && (actions[0] is DoMessage || CommandIsActiveContentAssociated(actions[0], _button.ActiveContentType));
            }

            /// <summary>
            /// Mirrors the constructor's switch: true when the command is the one that switch
            /// assigns to the given active content type.
            /// </summary>
            private static bool CommandIsActiveContentAssociated(CommandHandler command, ActiveContentType activeContentType)
            {
                return (command is PauseAccessMethod && activeContentType == ActiveContentType.AccessMethodPauseState) ||
                       (command is ToggleChatMode && activeContentType == ActiveContentType.ChatMode) ||
                       (command is VolumeMute && activeContentType == ActiveContentType.SpeechMuteUnmute) ||
                       (command is FeedbackVolumeMute && activeContentType == ActiveContentType.FeedbackMuteUnmute) ||
                       (command is SpeakMessageWindow && activeContentType == ActiveContentType.SpeakingState) ||
                       (command is PartnerWindowTogglePower && activeContentType == ActiveContentType.PartnerWindowPowerState) ||
                       (command is OpenCurrentAtlasActivity && activeContentType == ActiveContentType.CurrentBoardmakerActivity) ||
                       (command is ToggleDesktopAccess && activeContentType == ActiveContentType.DesktopAccessState) ||
                       (command is UndoMessageWindow && activeContentType == ActiveContentType.MessageWindowUndoState) ||
                       (command is RedoMessageWindow && activeContentType == ActiveContentType.MessageWindowRedoState) ||
                       (command is ToggleVocabularyPlanner && activeContentType == ActiveContentType.VocabularyPlannerState);
            }
        }
        
        /// <summary>
        /// Undoable conversion of the button into a regular message button whose label is the
        /// message window text. The image, message, both recordings, the audio cue and the active
        /// content are cleared.
        /// </summary>
        private class CopyMessageWindowToButtonOperation : IEditOperation
        {
            private readonly Button _button;
            private readonly List<CommandHandler> _commandsToSwap;
            private readonly List<Tuple<PropertyInfo, object>> _propsAndNewValues;

            private IBritezaSound _audioCueRecording;

            private ContentTypeHandlerBase _cachedContentTypeHandler;
            private IBritezaImage _image;
            private bool _invert;
            private IBritezaSound _messageRecording;

            public CopyMessageWindowToButtonOperation(Button button, string messageWindowText, string descriptionKey)
            {
                _button = button;
                DescriptionKey = descriptionKey;
                _image = (IBritezaImage)typeof (Button).GetRuntimeProperty("Image").GetValue(_button);
                _messageRecording = (IBritezaSound) typeof (Button).GetRuntimeProperty("MessageRecording").GetValue(_button);
                _audioCueRecording = (IBritezaSound) typeof (Button).GetRuntimeProperty("AudioCueRecording").GetValue(_button);

                _propsAndNewValues = new List<Tuple<PropertyInfo, object>>();
                _commandsToSwap = new List<CommandHandler>();

                // With the Replace option the commands become a single DoMessage. Otherwise the
                // current commands are kept and a DoMessage is appended when none is present.
                if (button.Page.PageSet.CopyToMode.CopyToActionsOption == CopyToActionsOption.Replace)
                {
                    _commandsToSwap.Add(new DoMessage());
                }
                else
                {
                    _commandsToSwap.AddRange(_button.CommandSequence.Commands);
                    if (!_button.CommandSequence.Commands.Any(a => (a is DoMessage)))
                    {
                        _commandsToSwap.Add(new DoMessage());
                    }
                }

                // An ImageOnly layout would hide the new text once the image is cleared, so it is
                // switched to TextOnly.
                if (_button.SmartSymLayout == Snap.Core.Common.SmartSymLayout.ImageOnly)
                {
                    _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                        typeof (Button).GetRuntimeProperty("SmartSymLayout"),
                        Snap.Core.Common.SmartSymLayout.TextOnly));
                }

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("LabelOwnership"),
                    ButtonPropertyOwnership.User));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof(Button).GetRuntimeProperty("CurrentLabel"),
                    messageWindowText));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof(Button).GetRuntimeProperty("Label"),
                    messageWindowText));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ImageOwnership"),
                    ButtonPropertyOwnership.NotSet));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("CurrentImage"), null));
                
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("Image"), null));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("Message"), null));
                
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("MessageRecording"), null));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("UseMessageRecording"), null));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof(Button).GetRuntimeProperty("AudioCue"), null));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("AudioCueRecording"), null));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("UseAudioCueRecording"), null));
                
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ContentType"), ButtonContentType.Regular));

                // CurrentLabel is written again after ContentType, because the ContentType setter
                // calls the old handler's OnContentTypeChanging. For predictor handlers, and
                // inflector handlers that display their inflection, that call sets CurrentLabel to
                // null.
                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("CurrentLabel"), messageWindowText));

                _propsAndNewValues.Add(new Tuple<PropertyInfo, object>(
                    typeof (Button).GetRuntimeProperty("ActiveContentType"), ActiveContentType.None));
                
                // Captured at construction; undo puts this same instance back after the restored
                // ContentType has discarded the handler.
                _cachedContentTypeHandler = _button.ContentTypeHandler;
            }

            public string DescriptionKey { get; }

            /// <summary>
            /// The first call applies the copy, and later calls alternate between undo and redo,
            /// tracked by _invert.
            /// </summary>
            public void ExecuteAndInvert()
            {
                IBritezaImage image = _image;
                var messageRecording = _messageRecording;
                var audioCueRecording = _audioCueRecording;

                var oldCommands = new List<CommandHandler>(_button.CommandSequence.Commands);
                _button.CommandSequence.Commands.Clear();
                foreach (var command in _commandsToSwap) _button.CommandSequence.Commands.Add(command);
                _commandsToSwap.Clear();
                _commandsToSwap.AddRange(oldCommands);

                for (int i = 0; i < _propsAndNewValues.Count; i++)
                {
                    var (propInfo, value) = _propsAndNewValues[i];
                    if (propInfo == null) continue;

                    _propsAndNewValues[i] = new Tuple<PropertyInfo, object>(propInfo, propInfo.GetValue(_button));
                    propInfo.SetValue(_button, value);
                }
                _propsAndNewValues.Reverse();

                if (_invert) _button.ContentTypeHandler = _cachedContentTypeHandler;

                _button.Disabled = false;
                _button.Page.RefreshActiveContentUpdaters();

                _image = image;
                _messageRecording = messageRecording;
                _audioCueRecording = audioCueRecording;

                _invert = !_invert;
            }

            /// <summary>
            /// Deletes the image and recordings the button had before the copy, then saves the
            /// button.
            /// </summary>
            public void Persist()
            {
                _button.Page.PageSet.RemoveImage(_image);
                _button.Page.PageSet.RemoveAudio(_messageRecording);
                _button.Page.PageSet.RemoveAudio(_audioCueRecording);
                _button.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Base for the behaviours behind special content types; the attribute makes handlers raise
        /// property change notifications. A handler round-trips through Serialize and
        /// InitializeWithData, or starts fresh through InitializeWithoutData. The copyFrom argument
        /// is ignored here, and subclass constructors read their settings from it.
        /// </summary>
        [AddINotifyPropertyChangedInterface]
        public abstract class ContentTypeHandlerBase : IVisitModeAction
        {
            private bool _extendsVisitMode;
            
            public abstract void PerformActions();
            public abstract void InitializeWithoutData();

            protected abstract void DoInitializeWithData(string data);
            
            public abstract string Serialize();
            public abstract void OnContentTypeChanging();

            protected ContentTypeHandlerBase(Button ownerButton, ContentTypeHandlerBase copyFrom = null)
            {
                OwnerButton = ownerButton;
            }

            public Button OwnerButton { get; }
            public virtual string DefaultLabel => null;
            public virtual bool CanAutoPopulate => true;
            public virtual bool WillDoMessageOnActivation => false;
            /// <summary>
            /// Sound is expected only if the handler inserts a message, and either no message
            /// window is visible or the user speaks on insert.
            /// </summary>
            public virtual bool WillProduceSound => WillDoMessageOnActivation &&
                    (!OwnerButton.Page.PageSet.ActiveMessageWindowVisible ||
                    OwnerButton.Page.PageSet.User.Settings.SpeakOnInsertToMessageWindow);
            public virtual bool WillChangeScreen => false;

            public virtual bool ParticipatesInVisitMode => true;

            public virtual bool ExtendsVisitMode
            {
                get { return _extendsVisitMode; }
                set { _extendsVisitMode = value; }
            }

            /// <summary>
            /// Creates a handler of the same runtime type for another button, passing this instance
            /// as copyFrom so the subclass constructor copies its settings.
            /// </summary>
            public ContentTypeHandlerBase FactoryCopy(Button ownerButton)
            {
                return (ContentTypeHandlerBase)Activator.CreateInstance(GetType(), ownerButton, this);
            }
            
            /// <summary>
            /// Any exception from the subclass parser is swallowed and reported as false; the
            /// handler then keeps whatever state the parser reached.
            /// </summary>
            public bool InitializeWithData(string data)
            {
                bool success = true;
                try
                {
                    DoInitializeWithData(data);
                }
                catch
                {
                    success = false;
                }
                return success;
            }

            /// <summary>
            /// Localizes a resource key with the owner button's language-model culture; a null
            /// language model passes a null culture.
            /// </summary>
            protected string Localize(string key)
            {
                return key.Localize(OwnerButton.LanguageModel?.CultureInfo);
            }

            /// <summary>
            /// False only on a toolbar page while it is in CopyTo mode; handlers then leave
            /// Disabled alone.
            /// </summary>
            protected bool CanToggleButtonEnabled()
            {
                return OwnerButton.Page.PageType != PageType.ToolBar || OwnerButton.Page.Mode != PageSetMode.CopyTo;
            }
        }

        /// <summary>
        /// Handler for buttons whose word can be inflected while composing a message. Activation
        /// runs DoMessage, and the serialized form is always empty.
        /// </summary>
        public class GrammarButtonHandler : ContentTypeHandlerBase
        {
            private IWordToken _inflectedWordToken;
            private IReadOnlyList<IWordToken> _uninflectedWordTokens;

            public GrammarButtonHandler(Button ownerButton, GrammarButtonHandler copyFrom)
                : base(ownerButton, copyFrom)
            {
            }

            public override bool WillDoMessageOnActivation => true;

            /// <summary>
            /// Tokens of the trimmed label, cached until UpdateCurrentLabel is called with reset. A
            /// label change alone does not refresh them.
            /// </summary>
            private IReadOnlyList<IWordToken> UninflectedWordTokens
            {
                get { return _uninflectedWordTokens ?? (_uninflectedWordTokens = OwnerButton.LanguageModel.WordTokenize((OwnerButton.Label ?? string.Empty).Trim()).ToList()); }
            }

            public override void PerformActions()
            {
                DoMessage.Execute(OwnerButton, ButtonMessageAction.Automatic);
            }

            public override void InitializeWithoutData()
            {
            }

            public override void OnContentTypeChanging()
            {
            }

            protected override void DoInitializeWithData(string data)
            {
            }

            public override string Serialize()
            {
                return string.Empty;
            }

            /// <summary>
            /// Returns the single inflected token when one is active, otherwise the label's tokens,
            /// each recreated through the language model's FactoryWordToken.
            /// </summary>
            public IEnumerable<IWordToken> GetWordTokens()
            {
                return (_inflectedWordToken?.AsEnumerable() ?? UninflectedWordTokens)
                    .Select(wt => OwnerButton.LanguageModel.FactoryWordToken(wt));
            }

            /// <summary>
            /// Updates the button's current label.
            /// </summary>
            public virtual void UpdateCurrentLabel(IMessageWindow messageWindow, bool reset, bool canAutomorph)
            {
                // Reset restores the plain label and forgets both cached tokens, so the next
                // update re-tokenizes the current label.
                if (reset)
                {
                    OwnerButton.CurrentLabel = OwnerButton.Label;
                    _inflectedWordToken = null;
                    _uninflectedWordTokens = null;
                    return;
                }

                // Until we allow GrammarButtons to be more than one word (meaning mutliple key presses),
                // We do not need to inflect part of a Grammar button since all words are bound together
                if (UninflectedWordTokens.Count != 1) return;

                IWordToken inflectedWordToken = null;

                // the active manual inflector binds words together when it inflects. The previously inflected button
                // should remain inflected if the inflector is still active

                IInflector activeManualInflector = null;

                // The manual inflector is applied to the previously inflected token when there is
                // one, so a second manual inflection builds on the first.
                activeManualInflector = messageWindow.GetManualInflector(OwnerButton.LanguageModel);
                if (activeManualInflector != null)
                {
                    inflectedWordToken = activeManualInflector.TryInflect(
                        _inflectedWordToken ?? UninflectedWordTokens.Single(),
                        true);
                }
                
                // The predictive inflector is used only when the manual one produced nothing and
                // the caller allows automorphing, and it always starts from the uninflected token.
                if ((inflectedWordToken == null) && canAutomorph)
                {
                    // build potential label with automorph
                    var activePredictiveInflector = messageWindow.GetPredictiveInflector(OwnerButton.LanguageModel);
                    if (activePredictiveInflector != null)
                    {
                        inflectedWordToken = activePredictiveInflector.TryInflect(UninflectedWordTokens.Single(), true);
                    }
                }

                // A new inflection is shown and remembered; otherwise the earlier inflection stays
                // while a manual inflector is active; otherwise the button reverts to the
                // uninflected word.
                if (inflectedWordToken != null)
                {
                    _inflectedWordToken = inflectedWordToken;
                    OwnerButton.CurrentLabel = _inflectedWordToken.Text;
                }
                else if ((_inflectedWordToken != null) && (activeManualInflector != null))
                {
                    OwnerButton.CurrentLabel = _inflectedWordToken.Text;
                }
                else
                {
                    _inflectedWordToken = null;
                    OwnerButton.CurrentLabel = UninflectedWordTokens.Single().Text;
                }
            }
        }
        
        /// <summary>
        /// Grammar handler whose activation can register a sticky manual inflector for an implied
        /// subject. While that inflector reports itself valid, the button shows the captured label
        /// on a highlighted background.
        /// </summary>
        public class ImpliedSubjectHandler : GrammarButtonHandler
        {
            private string _inflectingLabel;
            private bool _isInflecting;

            public ImpliedSubjectHandler(Button ownerButton, GrammarButtonHandler copyFrom)
                : base(ownerButton, copyFrom)
            {
            }

            public override bool ExtendsVisitMode => true;

            public override bool ParticipatesInVisitMode => false;

            /// <summary>
            /// Reset clears the highlight and restores the label. While inflecting, the captured
            /// label is shown. Otherwise the grammar update runs without automorphing.
            /// </summary>
            public override void UpdateCurrentLabel(IMessageWindow messageWindow, bool reset, bool canAutomorph)
            {
                if (reset)
                {
                    UpdateVisualState(true);
                    base.UpdateCurrentLabel(messageWindow, true, false);
                    return;
                }
                if (_isInflecting)
                {
                    OwnerButton.CurrentLabel = _inflectingLabel;
                    UpdateVisualState();
                    return;
                }

                base.UpdateCurrentLabel(messageWindow, false, false);
            }

            /// <summary>
            /// Callback given to the message window with the sticky inflector; it tracks validity
            /// and drops the captured label once the inflector becomes invalid.
            /// </summary>
            private void OnValidityChanged(bool valid)
            {
                _isInflecting = valid;
                if (!_isInflecting) _inflectingLabel = null;
                UpdateVisualState();
            }

            /// <summary>
            /// The highlight keeps hue and saturation and moves brightness by 75 toward the middle.
            /// For example a value of 200 becomes 125 and a value of 100 becomes 175.
            /// </summary>
            private void UpdateVisualState(bool reset = false)
            {
                if (reset || !_isInflecting)
                {
                    OwnerButton.CurrentBackgroundColor = OwnerButton.BackgroundColor;
                    return;
                }

                int hue, sat, val;
                OwnerButton.BackgroundColor.ToHSV(out hue, out sat, out val);

                if (val > 120) val -= 75;
                else val += 75;

                OwnerButton.CurrentBackgroundColor = BritezaColor.FromHSV(hue, sat, val);
            }
            
            /// <summary>
            /// The text checked for an implied subject is the message if it is not blank, otherwise
            /// the current label, otherwise an empty string.
            /// </summary>
            private void ApplySubjectInflection()
            {
                var label = !string.IsNullOrWhiteSpace(OwnerButton.Message) ?
                    OwnerButton.Message :
                    !string.IsNullOrWhiteSpace(OwnerButton.CurrentLabel) ?
                        OwnerButton.CurrentLabel :
                        String.Empty;

                IInflector inflector;
                Func<IReadOnlyList<IWordToken>, int, bool> wordBindPredicate;

                bool hasImpliedSubject = OwnerButton.LanguageModel.GetNullSubjectInflector(label, out inflector, out wordBindPredicate); 
                    
                if (hasImpliedSubject)
                {
                    _inflectingLabel = label;
                    OwnerButton.Page.PageSet.MessageWindow.AddStickyManualInflector(inflector, wordBindPredicate, OnValidityChanged);
                }
            }

            /// <summary>
            /// Activation tries to start an implied-subject inflection first. The normal message
            /// action is skipped only when _isInflecting is already true after registration, which
            /// depends on OnValidityChanged having run by then.
            /// </summary>
            public override void PerformActions()
            {
                if (!_isInflecting)
                {
                    ApplySubjectInflection();
                    if (_isInflecting) return;
                }

                base.PerformActions();
            }
        }

        /// <summary>
        /// Handler for buttons that inflect words in the message window. It stores an inflector
        /// name and three flags as "name,pre,display,extends", each flag written as 1 or 0.
        /// PreInflect and DisplayInflection cannot both be true: the later setter clears the other.
        /// </summary>
        public class InflectorButtonHandler : ContentTypeHandlerBase
        {
            private bool _displayInflection;
            private IInflector _inflector;
            private bool _preInflect;

            public InflectorButtonHandler(Button ownerButton, InflectorButtonHandler copyFrom)
                : base(ownerButton, copyFrom)
            {
                // Copies the source's settings; with no source, Initialize applies its defaults.
                Initialize(copyFrom?.Inflector, copyFrom?.PreInflect, copyFrom?.DisplayInflection, copyFrom?.ExtendsVisitMode);
            }

            public IInflector Inflector
            {
                get { return _inflector; }
                set { _inflector = value; }
            }

            public bool PreInflect
            {
                get { return _preInflect; }
                set
                {
                    _preInflect = value;
                    if (_preInflect && _displayInflection)
                    {
                        DisplayInflection = false;
                    }
                }
            }

            public bool DisplayInflection
            {
                get { return _displayInflection; }
                set
                {
                    _displayInflection = value;
                    if (_preInflect && _displayInflection)
                    {
                        PreInflect = false;
                    }
                }
            }

            /// <summary>
            /// Activating the button changes the screen unless it extends visit mode.
            /// </summary>
            public override bool WillChangeScreen => !ExtendsVisitMode;

            /// <summary>
            /// When inactive, the static label or inflector name is shown and the button is
            /// enabled. When active, the button is disabled if the last unbound word has no
            /// inflected form for this inflector, and with DisplayInflection that form, or empty,
            /// is shown.
            /// </summary>
            public void UpdateIfNecessary(bool active)
            {
                if (!active)
                {
                    OwnerButton.CurrentLabel = DisplayInflection
                        ? OwnerButton.LanguageModel.GetLocalizedInflectorString(OwnerButton.LanguageModel.Name, Inflector.Name)
                        : OwnerButton.Label;

                    if (CanToggleButtonEnabled()) OwnerButton.Disabled = false;
                    return;
                }

                string lastInflectedWord = null;
                if (Inflector != null)
                {
                    bool lastInflectedWordIsInflected;
                    lastInflectedWord = OwnerButton.Page.PageSet.MessageWindow.GetInflectedFormOfLastUnboundWord(Inflector, out lastInflectedWordIsInflected);
                }

                if (CanToggleButtonEnabled()) OwnerButton.Disabled = lastInflectedWord == null;

                if (DisplayInflection) OwnerButton.CurrentLabel = lastInflectedWord ?? String.Empty;
                else OwnerButton.CurrentLabel = OwnerButton.Label;
            }

            /// <summary>
            /// Does nothing without an inflector or when the inflector belongs to a different
            /// language model. PreInflect queues the inflector for the next word; otherwise the
            /// last word is inflected, but only when a message window is visible.
            /// </summary>
            public override void PerformActions()
            {
                if (Inflector == null) return;

                if (Inflector.LanguageModel != OwnerButton.LanguageModel)
                {
                    return;
                }

                if (PreInflect)
                {
                    OwnerButton.Page.PageSet.MessageWindow.AddManualInflector(Inflector);
                    return;
                }

                if (!OwnerButton.Page.PageSet.ActiveMessageWindowVisible)
                    return;

                var speakCharacter = OwnerButton.Page.PageSet.User.Settings.SpeakOnInsertToMessageWindow;

                OwnerButton.Page.PageSet.MessageWindow.InflectLastWordToken(Inflector, speakCharacter);
            }

            /// <summary>
            /// Picks the first inflector not used by other inflector buttons on the page. When none
            /// is found, including when there are no such buttons, the constructor's default (the
            /// collection's first inflector) is kept. The label code below requires a non-null
            /// Inflector.
            /// </summary>
            public override void InitializeWithoutData()
            {
                IInflector inflector = GetNextUnusedInflectorForButton(OwnerButton);
                if (inflector != null)
                    Inflector = inflector;

                OwnerButton.CurrentLabel = OwnerButton.LanguageModel.GetLocalizedInflectorString(
                    OwnerButton.LanguageModel.Name, Inflector.Name);
            }

            public override void OnContentTypeChanging()
            {
                if (DisplayInflection)
                {
                    OwnerButton.CurrentLabel = null;
                }
            }

            /// <summary>
            /// Missing trailing fields become null and take Initialize's defaults, and a flag is
            /// true only for the exact text 1. For example "name,1" gives PreInflect false and
            /// DisplayInflection true, because the DisplayInflection default of true clears
            /// PreInflect; "name,1,0" gives PreInflect true and ExtendsVisitMode true.
            /// </summary>
            protected override void DoInitializeWithData(string data)
            {
                char[] splitter = {','};
                var splitData = data.Split(splitter);
                
                IInflector inflector = null;
                IInflector parsedInflector;
                // An inflector name that is not found in the current language model leaves null,
                // so Initialize falls back to the first inflector of the collection.
                if (splitData.Length > 0 && OwnerButton.LanguageModel.InflectorCollection.InflectorForName.TryGetValue(splitData[0], out parsedInflector))
                {
                    inflector = parsedInflector;
                }

                bool? preInflect = null;
                if (splitData.Length > 1)
                {
                    preInflect = splitData[1] == "1";
                }

                bool? displayInflection = null;
                if (splitData.Length > 2)
                {
                    displayInflection = splitData[2] == "1";
                }

                bool? extendsVisitMode = null;
                if (splitData.Length > 3)
                {
                    extendsVisitMode = splitData[3] == "1";
                }

                Initialize(inflector, preInflect, displayInflection, extendsVisitMode);

                OwnerButton.CurrentLabel = DisplayInflection
                    ? OwnerButton.LanguageModel.GetLocalizedInflectorString(OwnerButton.LanguageModel.Name, Inflector.Name)
                    : OwnerButton.Label;
            }

            /// <summary>
            /// Produces the format DoInitializeWithData reads. For example PreInflect false,
            /// DisplayInflection true and ExtendsVisitMode false give "name,0,1,0".
            /// </summary>
            public override string Serialize()
            {
                return $"{Inflector?.Name ?? string.Empty},{(PreInflect ? "1" : "0")},{(DisplayInflection ? "1" : "0")},{(ExtendsVisitMode ? "1" : "0")}";
            }

            /// <summary>
            /// Two handlers are equal when inflector and all three flags match; the hash XORs the
            /// same four values, so equal handlers hash alike.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as InflectorButtonHandler;
                return other != null
                       && Inflector.Equals(other.Inflector)
                       && PreInflect.Equals(other.PreInflect)
                       && DisplayInflection.Equals(other.DisplayInflection)
                       && ExtendsVisitMode.Equals(other.ExtendsVisitMode);
            }

            public override int GetHashCode()
            {
                return Inflector.GetHashCode()
                       ^ PreInflect.GetHashCode()
                       ^ DisplayInflection.GetHashCode()
                       ^ ExtendsVisitMode.GetHashCode();
            }

            /// <summary>
            /// Order matters: DisplayInflection is applied after PreInflect and may clear it, and
            /// ExtendsVisitMode defaults to the PreInflect value left after that.
            /// </summary>
            private void Initialize(IInflector inflector, bool? preInflect, bool? displayInflection, bool? extendsVisitMode)
            {
                Inflector = inflector ?? OwnerButton?.LanguageModel?.InflectorCollection?.Inflectors?.ElementAt(0);
                PreInflect = preInflect ?? false;
                DisplayInflection = displayInflection ?? true;
                ExtendsVisitMode = extendsVisitMode ?? PreInflect;
            }

            /// <summary>
            /// Returns null when no other inflector buttons exist on the page, or when every
            /// inflector is already used. Reading the other buttons' ContentTypeHandler can build
            /// their handlers as a side effect.
            /// </summary>
            private IInflector GetNextUnusedInflectorForButton(Button ownerButton)
            {
                var otherInflectorButtons = ownerButton?.Page?.Buttons.Where(b => b != ownerButton && b.ContentType == ButtonContentType.Inflector).ToList();
                if (otherInflectorButtons == null || !otherInflectorButtons.Any()) return null;

                var existingInflectors = new List<IInflector>(otherInflectorButtons.Count());
                foreach (var b in otherInflectorButtons)
                {
                    var handler = b.ContentTypeHandler as InflectorButtonHandler;
                    if (handler?.Inflector != null)
                        existingInflectors.Add(handler.Inflector);
                }

                var next = ownerButton.LanguageModel.InflectorCollection.Inflectors
                    .FirstOrDefault(inflector => !existingInflectors.Contains(inflector));
                return next;
            }
        }

        /// <summary>
        /// Handler for on-screen keyboard keys. It stores the key type and the visit-mode flag as
        /// "Key,1" or "Key,0" and watches language model changes on the page and page set to
        /// relocalize special key labels.
        /// </summary>
        public class KeyboardButtonHandler : ContentTypeHandlerBase, ILocalizable
        {
            /// <summary>
            /// Also used by the content-type operation to trim labels when a button becomes a
            /// keyboard key.
            /// </summary>
            public const int MaxKeyLabelLength = 10;
            private static readonly Lazy<LocalizableEnumValueConverter<KeyType>> _keyTypeConverter = new Lazy<LocalizableEnumValueConverter<KeyType>>(() => new KeyTypeValueConverter());
            
            private readonly Lazy<IKeyboardService> _keyboardService = new Lazy<IKeyboardService>(() => CoreIoc.Provider.Resolve<IKeyboardService>());
            private IDisposable _pageLanguageModelSubscription;
            private IDisposable _pageSetLanguageModelSubscription;

            private KeyType _key;
            
            public KeyboardButtonHandler(Button ownerButton, KeyboardButtonHandler copyFrom)
                : base(ownerButton, copyFrom)
            {
                Initialize(copyFrom?.Key, copyFrom?.ExtendsVisitMode);
                // Both subscriptions watch the property named by nameof(Page.LanguageModel), on
                // the page and on its page set, and are held in fields.
                _pageLanguageModelSubscription = OwnerButton.Page.SafeWeakSubscribe<ILanguageModel>(nameof(Page.LanguageModel), OnLanguageModelChanged);
                _pageSetLanguageModelSubscription = OwnerButton.Page.PageSet.SafeWeakSubscribe<ILanguageModel>(nameof(Page.LanguageModel), OnLanguageModelChanged);
            }

            private IKeyboardService KeyboardService => _keyboardService.Value;

            /// <summary>
            /// A message recording always counts as a message. Special keys never do, and neither
            /// does a regular key with no characters or with only inter-word punctuation. For
            /// example a label of "," yields false when the language model treats a comma as
            /// inter-word punctuation.
            /// </summary>
            public override bool WillDoMessageOnActivation
            {
                get
                {
                    // Message Recordings will play even in a keyboard button that has no code
                    if (OwnerButton.MessageRecording != null)
                        return true;

                    if (Key != KeyType.RegularKey)
                        return false;

                    List<string> characters = GetCharactersToInsert().ToList();
                    if (!characters.Any())
                        return false;

                    return !ContainsOnlyInterWordPunctuation(characters);
                }
            }

            /// <summary>
            /// Additionally requires the user's SpeakCharacters setting.
            /// </summary>
            public override bool WillProduceSound => base.WillProduceSound && OwnerButton.Page.PageSet.User.Settings.SpeakCharacters;

            [AlsoNotifyFor(nameof(WillDoMessageOnActivation))]
            public KeyType Key
            {
                get { return _key; }
                set { _key = value; }
            }

            /// <summary>
            /// Writes the localized key name through Label, which also resets CurrentLabel.
            /// </summary>
            public void Localize()
            {
                OwnerButton.Label = _keyTypeConverter.Value.ConvertUsingCultureInfo(Key, typeof(string), null, OwnerButton.LanguageModel.CultureInfo);
            }

            /// <summary>
            /// Does nothing unless the page set shows an active message window; a missing Page or
            /// PageSet also counts as not visible. Regular keys insert their text. Special keys are
            /// sent as injected keystrokes, the two modifier keys as Ctrl+1 and Ctrl+2, and an
            /// unknown key type throws.
            /// </summary>
            public override void PerformActions()
            {
                if(!OwnerButton?.Page?.PageSet?.ActiveMessageWindowVisible ?? true)
                    return;

                switch (Key)
                {
                    case KeyType.RegularKey:
                        // The guard checks Label even though the inserted text may come from
                        // Message or CurrentLabel, so a regular key with an empty label does
                        // nothing.
                        if (string.IsNullOrEmpty(OwnerButton?.Label))
                            return;

                        var characters = GetCharactersToInsert();

                        var canSpeakCharacters = true;
                        if (OwnerButton.MessageRecording != null)
                        {
                            // If the speaking product is available, the recording plays.
                            // canSpeakCharacters stays true unless TryUseProduct runs the callback
                            // before InsertKeys is reached.
                            SnapProductManager.TryUseProduct(SnapProduct.Speaking, () =>
                            {
                                canSpeakCharacters = false;
                                SasHelper.Play(SnapSas.DefaultSequencer, GetPlayMessageRecordingQuery);
                            });
                        }

                        InsertKeys(characters, canSpeakCharacters);
                        break;
                    case KeyType.Backspace:
                        KeyboardService.KeyDown(new InjectedKey{ Key = KeyCode.Backspace });
                        break;
                    case KeyType.Space:
                        KeyboardService.KeyDown(new InjectedKey{ Key = KeyCode.Space });
                        break;
                    case KeyType.Shift:
                        KeyboardService.KeyDown(new InjectedKey{ Key = KeyCode.Shift });
                        break;
                    case KeyType.CapsLock:
                        KeyboardService.KeyDown(new InjectedKey{ Key = KeyCode.CapsLock });
                        break;
                    case KeyType.Modifier1:
                        KeyboardService.KeyDown(new InjectedKey { Key = KeyCode.Number1, Modifiers = KeyModifier.Control});
                        break;
                    case KeyType.Modifier2:
                        KeyboardService.KeyDown(new InjectedKey { Key = KeyCode.Number2, Modifiers = KeyModifier.Control });
                        break;
                    case KeyType.Enter:
                        KeyboardService.KeyDown(new InjectedKey { Key = KeyCode.Enter});
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            public override void InitializeWithoutData()
            {
            }

            public override void OnContentTypeChanging()
            {
            }

            /// <summary>
            /// For example the Space key with ExtendsVisitMode false serializes as "Space,0".
            /// </summary>
            public override string Serialize()
            {
                return string.Join(",", string.Format("{0}", Key), ExtendsVisitMode ? "1" : "0");
            }

            public override bool Equals(object obj)
            {
                var keyboardHandler = obj as KeyboardButtonHandler;
                return keyboardHandler != null
                       && (Key == keyboardHandler.Key)
                       && (ExtendsVisitMode == keyboardHandler.ExtendsVisitMode);
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode()
                       ^ ExtendsVisitMode.GetHashCode();
            }

            /// <summary>
            /// Split always yields at least one field, so a key is always chosen; a name that
            /// Enum.TryParse rejects falls back to RegularKey. For example "Space" alone leaves
            /// extendsVisitMode null, so Initialize sets it to false because the key is Space.
            /// </summary>
            protected override void DoInitializeWithData(string data)
            {
                char[] splitter = {','};
                var splitData = data.Split(splitter);

                KeyType? key = null;
                if (splitData.Length > 0)
                {
                    KeyType parsedKey;
                    key = Enum.TryParse(splitData[0], out parsedKey) ? parsedKey : KeyType.RegularKey;
                }

                bool? extendsVisitMode = null;
                if (splitData.Length > 1)
                {
                    extendsVisitMode = splitData[1] == "1";
                }
                
                Initialize(key, extendsVisitMode);
                LocalizeIfNonRegularKey();
            }

            private void OnLanguageModelChanged(object sender, PropertyChangedEventArgs e)
            {
                LocalizeIfNonRegularKey();
            }

            /// <summary>
            /// Relocalizes only special keys, and only when the button has no language of its own,
            /// so it follows the page or page set language model.
            /// </summary>
            private void LocalizeIfNonRegularKey()
            {
                if(Key != KeyType.RegularKey && string.IsNullOrEmpty(OwnerButton.Language))
                {
                    Localize();
                }
            }
            
            /// <summary>
            /// Characters are spoken only when playback did not take over and the user enables both
            /// speak-on-insert and speak-characters; insertion still needs a visible message
            /// window.
            /// </summary>
            private void InsertKeys(IEnumerable<string> keys, bool canSpeakCharacters = true)
            {
                var pageSet = OwnerButton.Page.PageSet;

                var languageModel = OwnerButton.LanguageModel;
                
                if(!pageSet.ActiveMessageWindowVisible)
                    return;

                var userSettings = pageSet.User.Settings;
                var speakOnInsert = userSettings.SpeakOnInsertToMessageWindow;
                var speakCharacters = userSettings.SpeakCharacters;

                var speakCharacter = canSpeakCharacters && speakOnInsert && speakCharacters;
                
                pageSet.MessageWindow.InsertCharacters(keys, languageModel, speakOnInsert, speakCharacter, null);
            }

            /// <summary>
            /// Without stored data, every key except Space extends visit mode.
            /// </summary>
            private void Initialize(KeyType? key, bool? extendsVisitMode)
            {
                Key = key ?? KeyType.RegularKey;
                ExtendsVisitMode = extendsVisitMode ?? (Key != KeyType.Space);
            }

            /// <summary>
            /// The inserted text is the message if present, otherwise the current label, otherwise
            /// the label, split into character strings by BasicTokenizer.
            /// </summary>
            private IEnumerable<string> GetCharactersToInsert()
            {
                if (OwnerButton == null) return new List<string>();
                var textToInsert = OwnerButton.Label;

                if (!string.IsNullOrEmpty(OwnerButton?.Message))
                    textToInsert = OwnerButton.Message;
                else if (!string.IsNullOrEmpty(OwnerButton.CurrentLabel))
                    textToInsert = OwnerButton.CurrentLabel;

                var characters = BasicTokenizer.GetCharacters(textToInsert);

                return characters;
            }

            /// <summary>
            /// Reports false when there is no language model, so the key still counts as producing
            /// a message.
            /// </summary>
            private bool ContainsOnlyInterWordPunctuation(IEnumerable<string> characters)
            {
                var languageModel = OwnerButton?.LanguageModel;
                return (languageModel != null) && characters.All(c => languageModel.IsInterwordPunctuation(c));
            }

            /// <summary>
            /// Plays the button's recording on the user's speech output device, halting other
            /// speech when the user's settings say speech interrupts speech.
            /// </summary>
            private PlaybackContext GetPlayMessageRecordingQuery(PlaybackState context, IUser user)
            {
                return new PlaybackContext
                {
                    PlaybackMode = PlaybackMode.Auto,
                    HaltMode = user.Settings.SpeechInterruptsSpeech ? HaltMode.All : HaltMode.None,
                    Token = new AudioDataToken
                    {
                        AudioData = OwnerButton.MessageRecording.Data,
                        PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                    },
                };
            }
        }
        
        /// <summary>
        /// Handler for word prediction buttons. The persisted type (serialized as its integer
        /// value) chooses the default look, while the live type decides whether activation inserts
        /// the prediction or pages through more predictions.
        /// </summary>
        public class PredictorButtonHandler : ContentTypeHandlerBase
        {
            /// <summary>
            /// Library symbol ids for the next and previous images, passed to GetImage with a
            /// page-set image id of 0.
            /// </summary>
            private static int NextImageSymId = 20172;

            private static int PrevImageSymId = 20171;

            private static string NextLabelKey = "NextPredictions";

            private static string PrevLabelKey = "PreviousPredictions";
            private static IResourceService _resourceService;
            private PredictorButtonType _persistedPredictorButtonType;
            private PredictorButtonType _livePredictorButtonType;
            private PredictorButtonContentUpdater _predictorButtonContentUpdater;
            

            public PredictorButtonHandler(Button ownerButton, PredictorButtonHandler copyFrom)
                : base(ownerButton, copyFrom)
            {
                // Only the persisted type is copied; the live type and content updater are set
                // later by SetToDefaultContent and the page's updaters.
                if (copyFrom != null)
                    _persistedPredictorButtonType = copyFrom._persistedPredictorButtonType;
            }
            
            #region Services
            
            private static IResourceService ResourceService => _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>());
            
            #endregion

            /// <summary>
            /// Setting the persisted type also resets the live type and the placeholder label and
            /// image.
            /// </summary>
            [AlsoNotifyFor(nameof(ExtendsVisitMode))]
            public PredictorButtonType PersistedPredictorButtonType
            {
                get { return _persistedPredictorButtonType; }
                set
                {
                    _persistedPredictorButtonType = value;
                    SetToDefaultContent();
                }
            }

            [AlsoNotifyFor(nameof(WillDoMessageOnActivation))]
            public PredictorButtonType LivePredictorButtonType
            {
                get { return _livePredictorButtonType; }
                set { _livePredictorButtonType = value; }
            }

            public PredictorButtonContentUpdater PredictorButtonContentUpdater
            {
                get { return _predictorButtonContentUpdater; }
                set { _predictorButtonContentUpdater = value; }
            }

            public override bool ParticipatesInVisitMode => true;

            /// <summary>
            /// True for every type but Normal; the inherited setter still writes the base field,
            /// which this getter ignores.
            /// </summary>
            public override bool ExtendsVisitMode => PersistedPredictorButtonType != PredictorButtonType.Normal;

            public override bool WillDoMessageOnActivation => LivePredictorButtonType == PredictorButtonType.Normal;

            /// <summary>
            /// Requires, besides the base conditions, a non-blank message or current label to
            /// speak.
            /// </summary>
            public override bool WillProduceSound
            {
                get
                {
                    var label = !string.IsNullOrWhiteSpace(OwnerButton.Message) ?
                        OwnerButton.Message :
                        !string.IsNullOrWhiteSpace(OwnerButton.CurrentLabel) ?
                            OwnerButton.CurrentLabel :
                            null;

                    return base.WillProduceSound && !string.IsNullOrWhiteSpace(label);
                }
            }

            /// <summary>
            /// A normal prediction is inserted into a visible message window, spoken on insert
            /// according to the user setting; with no visible window it is spoken directly. Next
            /// and previous buttons ask the content updater for more predictions.
            /// </summary>
            public override void PerformActions()
            {
                if (LivePredictorButtonType == PredictorButtonType.Normal)
                {
                    var hasVisibleMessageWindow = false;
                    var speakOnInsert = false;

                    if (OwnerButton.Page.PageSet.ActiveMessageWindowVisible)
                    {
                        hasVisibleMessageWindow = true;
                        speakOnInsert = OwnerButton.Page.PageSet.User.Settings.SpeakOnInsertToMessageWindow;
                    }
                    else
                    {
                        speakOnInsert = true;
                    }
                    
                    if (hasVisibleMessageWindow)
                    {
                        OwnerButton.Page.PageSet.MessageWindow.InsertButton(OwnerButton, speakOnInsert, OwnerButton.Page.PageSet.MessageWindow.WordIsCurrentlyBeingEdited);
                    }
                    else
                    {
                        if (speakOnInsert)
                        {
                            OwnerButton.Speak();
                        }
                    }
                }
                else
                {
                    PredictorButtonContentUpdater?.ShowMorePredictions(OwnerButton);
                }
            }

            public override void InitializeWithoutData()
            {
                SetToDefaultContent();
            }

            public override void OnContentTypeChanging()
            {
                OwnerButton.CurrentLabel = null;
                OwnerButton.CurrentImage = null;
            }

            public override bool Equals(object obj)
            {
                var other = obj as PredictorButtonHandler;
                if (other == null) return false;

                return PersistedPredictorButtonType.Equals(other.PersistedPredictorButtonType);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public void SetToDefaultContent()
            {
                LivePredictorButtonType = PersistedPredictorButtonType;
                SetToDefaultContentForType(PersistedPredictorButtonType);
            }

            public void SetEnabled(bool enabled)
            {
                if (CanToggleButtonEnabled()) OwnerButton.Disabled = !enabled;
            }

            /// <summary>
            /// Normal shows a bracketed localized placeholder with a resource image. Next and
            /// previous show localized captions with library symbol images. Other values leave the
            /// display unchanged.
            /// </summary>
            public void SetToDefaultContentForType(PredictorButtonType type)
            {
                switch (type)
                {
                    case PredictorButtonType.Normal:
                    {
                        var label = "[" + Localize("ButtonContentType_Predictor") + "]";
                        var image = ResourceService.GetImage("Predictor.emf");
                        OwnerButton.CurrentLabel = label;
                        OwnerButton.CurrentImage = image;
                        break;
                    }
                    case PredictorButtonType.NextPredictions:
                        OwnerButton.CurrentLabel = Localize(NextLabelKey);
                        OwnerButton.CurrentImage = OwnerButton.Page?.PageSet?.GetImage(0, NextImageSymId);
                        break;
                    case PredictorButtonType.PrevPredictions:
                        OwnerButton.CurrentLabel = Localize(PrevLabelKey);
                        OwnerButton.CurrentImage = OwnerButton.Page?.PageSet?.GetImage(0, PrevImageSymId);
                        break;
                }
            }

            /// <summary>
            /// Empty or non-numeric data keeps the current persisted type, and any integer is cast
            /// without a range check; for example "2" becomes (PredictorButtonType)2. The display
            /// is reset in every case.
            /// </summary>
            protected override void DoInitializeWithData(string data)
            {
                int parsedData;
                if (!string.IsNullOrEmpty(data) && Int32.TryParse(data, out parsedData))
                {
                    _persistedPredictorButtonType = (PredictorButtonType)parsedData;
                }
                
                SetToDefaultContent();
            }

            public override string Serialize()
            {
                return string.Format("{0}", (int) PersistedPredictorButtonType);
            }
        }

        #region EntityModel Interface Implementation

        /// <summary>
        /// The button's own color data wins when its identifier matches exactly (ordinal
        /// comparison); otherwise the page resolves the identifier.
        /// </summary>
        IColorReplacementInfo IColorReplacementInfoProvider.GetColorReplacementInfo(string identifier, byte[] symbolData)
        {
            var colorData = SymbolColorData;
            if (colorData != null && colorData.Identifier.Equals(identifier, StringComparison.Ordinal))
                return colorData;

            return Page.GetColorReplacementInfo(identifier, symbolData);
        }

        #endregion EntityModel Interface Implementation

        /// <summary>
        /// Saves dependents before the row: the image, message recording and color data get
        /// page-set ids first so the row stores them, then the row is inserted or updated, then the
        /// children. Any step returning false aborts with false.
        /// </summary>
        protected override bool DoSave(bool saveChildren)
        {
            ElementReferenceId = ElementReference.Id;

            // Only an image assigned or loaded since construction is saved. A colorized wrapper is
            // unwrapped so its source image is stored.
            if (_image != null)
            {
                ILibrarySymbolImage symbolLibraryImage;
                var britezaImage = _image;
                var ticolor = britezaImage as IColorizedImage;
                if (ticolor != null)
                    britezaImage = ticolor.Source;

                Func<IBritezaImage> imageChooser;
                // An image that cannot be embedded is stored as a library symbol reference, and
                // the colorized wrapper, or the library image itself, stays on the button.
                if (!ElementReference.Page.PageSet.CanEmbedImage(britezaImage, out symbolLibraryImage))
                {
                    LibrarySymbolId = symbolLibraryImage.LibrarySymbolId;
                    PageSetImageId = 0;

                    imageChooser = () => (IBritezaImage)ticolor ?? symbolLibraryImage;
                }
                else
                {
                    // Embedded images are written to the page set. If saving returned a different
                    // object than the source, a colorized wrapper is rebuilt around the saved copy
                    // with the same color info.
                    var pageSetImage = ElementReference.Page.PageSet.SaveImage(britezaImage);
                    if (pageSetImage == null) // error case
                        return false;

                    PageSetImageId = pageSetImage.Id;
                    LibrarySymbolId = 0;

                    imageChooser = () => ticolor == null ? (IBritezaImage)pageSetImage
                        : britezaImage != pageSetImage ? CoreIoc.Provider.Resolve<IColorizedImageFactory>().Create(pageSetImage, ticolor.ColorInfo)
                        : ticolor;
                }
                
                _image = imageChooser();
            }

            // The recording is saved on every save, and the button keeps the returned object and
            // its id.
            if (_messageRecording != null)
            {
                var newAudio = ElementReference.Page.PageSet.SaveAudio(_messageRecording);
                if (newAudio == null)
                    return false;
                _messageRecording = newAudio;
                MessageRecordingId = newAudio.Id;
            }

            // An untouched color data Lazy leaves storage alone. A value is saved and its id
            // recorded. A pinned null deletes the previously stored row and zeroes the id.
            if (_colorData != null)
            {
                if (_colorData.Value != null)
                {
                    _colorData.Value.Save(ElementReference.Page.PageSet);
                    SymbolColorDataId = _colorData.Value.Id;
                }
                else if (SymbolColorDataId != 0)
                {
                    var colorData = SymbolColorData.TryFind(ElementReference.Page.PageSet, SymbolColorDataId);
                    colorData?.Remove(ElementReference.Page.PageSet);
                    SymbolColorDataId = 0;
                }
            }

            // DO NOT change the order of these two statements
            // If the command sequence is new to the page set, it needs to be saved before the button so that the command sequence Id is used
            var ignored = CommandSequence;
            // Unless the label came from a command, ownership follows the text. For example a
            // label of "Hi" with NotSet becomes User, and an empty label becomes NotSet.
            if(LabelOwnership != ButtonPropertyOwnership.Command)
                LabelOwnership = String.IsNullOrEmpty(Label) ? ButtonPropertyOwnership.NotSet : ButtonPropertyOwnership.User;

            // Insert and Update return the number of affected rows; 0 fails the save.
            if (Id == 0)
            {
                if (ElementReference.Page.PageSet.Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else
            {
                if (ElementReference.Page.PageSet.Execute(db => db.Update(this) == 0))
                    return false;
            }

            // Children are saved only when requested, and a failed command-sequence save fails the
            // whole save.
            if (saveChildren && !CommandSequence.Save(true))
                return false;

            return true;
        }
        
        /// <summary>
        /// An unsaved button (Id 0) has nothing to delete. Otherwise the command sequence goes
        /// first, then the row, then the embedded image, recording and color data, and the ids are
        /// zeroed so a later save inserts a new row.
        /// </summary>
        protected override bool DoRemove()
        {
            if (Id == 0)
                return true;

            if (!CommandSequence.Remove())
                return false;

            if (ElementReference.Page.PageSet.Execute(db => db.Delete(this) == 0))
                return false;

            Id = 0;

            // Only embedded images are deleted; a library symbol reference (LibrarySymbolId)
            // leaves nothing in the page set. Reading Image and MessageRecording here may load
            // them first.
            if (PageSetImageId != 0 && !ElementReference.Page.PageSet.RemoveImage(Image))
                return false;
            if (MessageRecordingId != 0 && !ElementReference.Page.PageSet.RemoveAudio(MessageRecording))
                return false;
            if (SymbolColorDataId != 0)
                SymbolColorData?.Remove(ElementReference.Page.PageSet);
            ElementReferenceId = 0;
            PageSetImageId = 0;
            MessageRecordingId = 0;
            SymbolColorDataId = 0;

            return true;
        }

        private BritezaColor _borderColor;
        private float _borderThickness;
        private ButtonCommandFlags _commandFlags;
        private CommandSequence _commandSequence;
        private ButtonContentType _contentType;
        private ContentTypeHandlerBase _contentTypeHandler;
        private BritezaColor _currentBackgroundColor;
        private string _currentLabel;
        private IBritezaImage _currentImage;
        private bool _disabled;
        private int _elementReferenceId;
        private ElementReference _elementReference;
        private string _fontFamily;
        private float? _fontSize;
        private BritezaFontStyle? _fontStyle;
        private int _id;
        private IBritezaImage _image;
        private ButtonPropertyOwnership _imageOwnership;
        private string _label;
        private ButtonPropertyOwnership _labelOwnership;
        private int _librarySymbolId;
        private string _message;
        private SmartSymLayout? _smartSymLayout;
        private IBritezaSound _messageRecording;
        private int _messageRecordingId;
        private SoundMetadata _messageSoundMetadata;
        private string _serializedMessageSoundMetadata;
        private string _serializedContentTypeHandler;
        /// <summary>
        /// The Commands collection currently subscribed to, compared by reference to detect a
        /// swapped sequence.
        /// </summary>
        private ObservableCollection<CommandHandler> _observedCommands;
        private int _pageSetImageId;
        private object _tag;
        private bool? _useMessageRecording;
        private ActiveContentType _activeContentType;
        private LinkIndicatorStyle? _linkIndicatorStyle;
        private string _contentTag;
        private Lazy<SymbolColorData> _colorData;
        private int _symbolColorDataId;
        private Guid _uniqueId;
        private ButtonUsageCount _cachedUsageCount;

        #region Copy Helper

        /// <summary>
        /// Starts from Factory, so the copy has a new UniqueId unless it goes to another page set.
        /// Media are deep-copied and their ids skipped, so saving the copy writes new rows; runtime
        /// display state is never copied.
        /// </summary>
        public override PersistedElement DeepCopy(IPageSet toPageSet = null)
        {
            Button buttonCopy = Factory();
            if (buttonCopy == null)
                return null;

            if (toPageSet != null)
            {
                buttonCopy.UniqueId = UniqueId;
            }

            CopyHelper(this, buttonCopy, (context) =>
            {
                // custom copy
                context.Set(nameof(BorderColor), BorderColor != null ? new BritezaColor(BorderColor.ARGB) : null);
                context.DontCopy(nameof(LabelColor));

                context.Copy(nameof(BorderThickness));
                context.Copy(nameof(Button.FontFamily));
                context.Copy(nameof(FontSize));
                context.Copy(nameof(FontStyle));
                context.Copy(nameof(SmartSymLayout));
                context.Copy(nameof(LinkIndicatorStyle));
                context.Copy(nameof(ContentTag));

                // label
                context.Copy(nameof(Label));
                context.Copy(nameof(LabelOwnership));

                //Active Content Type
                context.Copy(nameof(Button.ActiveContentType));
                
                // message
                context.Copy(nameof(Message));
                context.Set(nameof(MessageRecording), MessageRecording?.DeepCopy());
                context.Copy(nameof(UseMessageRecording));
                context.DontCopy(nameof(MessageRecordingId));
                context.DontCopy(nameof(MessageSoundMetadata));
                context.DontCopy(nameof(SerializedMessageSoundMetadata));
                _logger.LogTrace($"DeepCopy, Type: {Image?.GetType().Name}, " +
                                 $"PageSetImageId: {PageSetImageId}, " +
                                 $"LibrarySymbolId: {LibrarySymbolId} ");
                // image
                context.Set(nameof(Image), Image?.DeepCopy());
                context.Copy(nameof(ImageOwnership));
                context.DontCopy(nameof(PageSetImageId));
                context.DontCopy(nameof(LibrarySymbolId));
                context.DontCopy(nameof(SymbolColorData));
                context.DontCopy(nameof(SymbolColorDataId));

                // Dont copy
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(ElementReferenceId));
                context.DontCopy(nameof(ElementReference));
                context.DontCopy(nameof(CurrentLabel));
                context.DontCopy(nameof(CurrentBackgroundColor));
                context.DontCopy(nameof(Disabled));
                context.DontCopy(nameof(CurrentImage));
                context.DontCopy(nameof(UniqueId));
                context.DontCopy(nameof(CachedUsageCount));
                context.DontCopy(nameof(Tag));

                // content type
                context.Copy(nameof(ContentType));
                context.Copy(nameof(SerializedContentTypeHandler));
                context.DontCopy(nameof(ContentTypeHandler));
                // Cloned separately
                CommandSequence commandSequenceCopy = CommandSequence.DeepCopy();
                commandSequenceCopy.__InternalSetButton(buttonCopy);
                context.Set(nameof(CommandSequence), commandSequenceCopy);
                context.DontCopy(nameof(CommandFlags));
                // CommandFlags are updated on collection change in CommandSequence
            });

            return buttonCopy;
        }

        #endregion Copy Helper

        #region Other Methods

        /// <summary>
        /// Hands the button to the page set's command processor, which runs its command sequence.
        /// </summary>
        public void PerformButtonActions()
        {
            Page.PageSet.CommandProcessor.ProcessButtonCommands(this);
        }

        /// <summary>
        /// Uses the message unless it is blank, then the current label, else null. For example
        /// Message "  " with CurrentLabel "Go" returns "Go".
        /// </summary>
        public string GetTextToSpeak()
        {
            if (string.IsNullOrWhiteSpace(Message))
            {
                if (string.IsNullOrWhiteSpace(CurrentLabel))
                    return null;
                return CurrentLabel;
            }
            return Message;
        }

        /// <summary>
        /// Plays only if the speaking product can be used. A usable message recording is preferred
        /// over text-to-speech, and with no text nothing plays.
        /// </summary>
        public void Speak()
        {
            SnapProductManager.TryUseProduct(SnapProduct.Speaking, () =>
            {
                if (IsMessageRecordingUsable)
                {
                    SasHelper.Play(SnapSas.DefaultSequencer, GetPlayMessageRecordingQuery);
                }
                else
                {
                    var textToSpeak = GetTextToSpeak();
                    if (textToSpeak == null) return;

                    // The token is built lazily, when the audio helper invokes the factory, using
                    // the button's LanguageModel at that moment.
                    SasHelper.Play(SnapSas.DefaultSequencer, (state, user) => GetPlayTextToSpeakQuery(textToSpeak, user));
                }
            
            });
        }

        private PlaybackContext GetPlayMessageRecordingQuery(PlaybackState context, IUser user)
        {
            return new PlaybackContext
            {
                PlaybackMode = PlaybackMode.Auto,
                HaltMode = user.Settings.SpeechInterruptsSpeech ? HaltMode.All : HaltMode.None,
                Token = new AudioDataToken
                {
                    AudioData = MessageRecording.Data,
                    PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                },
            };
        }
        
        /// <summary>
        /// SpeechStarted is sent when the playback context is built. On playback start the
        /// secondary display receives the sentence parser, if the token carries one; on end or
        /// abort it is told speaking finished and SpeechEnded is sent.
        /// </summary>
        private PlaybackContext GetPlayTextToSpeakQuery(string textToSpeak, IUser user)
        {
            var accessMethod = Page?.PageSet?.User?.AccessMethod;
            accessMethod?.OnScreenModelNotification(ScreenModelNotification.SpeechStarted, null);

            ISasToken token = GetSpeakingToken(user, LanguageModel, SecondaryDisplayController, textToSpeak);
            token.PlaybackDeviceId = user.Settings.SpeechOutputDeviceId;

            return new PlaybackContext
            {
                PlaybackMode = PlaybackMode.Auto,
                HaltMode = user.Settings.SpeechInterruptsSpeech ? HaltMode.All : HaltMode.None,
                Token = token,
                Tag = token,
                PlaybackDelegate = (trigger, tag) =>
                {
                    if (trigger == PlaybackTrigger.PlaybackBegan)
                    {
                        var parser = (tag as SpeechToken)?.Tag as SentenceTokenSequenceParser;
                        if(parser != null)
                            SecondaryDisplayController.UpdateSpeakingText(parser).FireAndForget(_logger);
                    }
                    else if(trigger == PlaybackTrigger.PlaybackAborted ||
                            trigger == PlaybackTrigger.PlaybackEnded)
                    {
                        SecondaryDisplayController.SpeakingFinished().FireAndForget(_logger);
                        accessMethod?.OnScreenModelNotification(ScreenModelNotification.SpeechEnded, null);
                    }
                }
            };
        }

        /// <summary>
        /// Generates the token for either speaking a text to speak or for speaking a message recording.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="languageModel">
        /// We explicitly do *not* use the button's LanguageModel property here. If we're speaking a
        /// message recording, this function is called within a SasHelper.Play() function that delays
        /// speaking for a time (which doesn't allow anything awaiting to complete), so it's better to take
        /// the language model from somewhere more trustworthy.
        /// </param>
        /// <param name="secondaryDisplayController"></param>
        /// <param name="speakingText"></param>
        /// <returns></returns>
        public static SpeechToken GetSpeakingToken(IUser user, ILanguageModel languageModel, ISecondaryDisplayController secondaryDisplayController, string speakingText)
        {
            // Null text is spoken as an empty string.
            speakingText = speakingText ?? string.Empty;
            
            var voice = user.SpeechVoices[languageModel.Name];

            // The text is split into sentences by the language model, and then pronunciation
            // replacements from the voice are applied when building the speakable sequence.
            var sentenceTokens = languageModel.SentenceTokenize(speakingText)
                .Select(s => new SentenceToken(languageModel, s, false))
                .ToList();
            
            var context = voice.CreatePronunciationReplacementContext(PronunciationReplacementOrigination.Standard);
            var speakableText = SpeakableTokenSequence.Factory(sentenceTokens, 0, context.GetPronunciationForWord, voice.Info.Language);
            // Only in the UpdateOnSpeaking mode does the token carry a word callback for
            // highlighting and a parser tag for the displayed text.
            if (secondaryDisplayController.Mode == SecondaryDisplayMode.UpdateOnSpeaking)
            {
                Action<ISasSpeakable, ISasSpeechEvent, object> callback = OnCallback;
                return new SpeechToken
                {
                    Speakable = speakableText,
                    Voice = voice.Info.ToSasVoiceInfo(),
                    Rate = voice.Rate,
                    Pitch = voice.Pitch,
                    Volume = user.GetVolume(voice),
                    SpeechCallback = callback,
                    Tag = new SentenceTokenSequenceParser(sentenceTokens.SplitText()),
                };
            }
            else
            {
                return new SpeechToken
                {
                    Speakable = speakableText,
                    Voice = voice.Info.ToSasVoiceInfo(),
                    Rate = voice.Rate,
                    Pitch = voice.Pitch,
                    Volume = voice.Volume,
                };
            }
            
            // Word events report offsets in the replaced, speakable text, so they are mapped back
            // to the original text before highlighting; any other event clears the highlight to
            // the range (0, 0).
            void OnCallback(ISasSpeakable sasSpeakable, ISasSpeechEvent sasEvent, object userData)
            {
                var speakable = sasSpeakable as SpeakableTokenSequence;
                var speechEvent = sasEvent.GetReadTextEvent();
                if (speakable != null && speechEvent.Trigger == ReadTextTrigger.Word)
                {
                    var range = speakable.GetRangeInOriginalTextForRangeInReplacedText(new BritezaRange<int>(speechEvent.TextOffset, speechEvent.TextLength));
                    secondaryDisplayController.UpdateHighlightTextRange(range);
                }
                else
                {
                    secondaryDisplayController.UpdateHighlightTextRange(new BritezaRange<int>(0, 0));
                }
            }
        }
        
        private ButtonContentType GetContentType()
        {
            return _contentType;
        }

        /// <summary>
        /// Changing the type lets the old handler clean up its display, then drops its pending data
        /// and instance so the next read builds defaults for the new type.
        /// </summary>
        private void SetContentType(ButtonContentType contentType)
        {
            if (contentType == _contentType)
                return;

            _contentTypeHandler?.OnContentTypeChanging();
            _contentType = contentType;
            _serializedContentTypeHandler = null;
            ContentTypeHandler = null;
        }

        /// <summary>
        /// Pending data from the row wins; otherwise the live handler is serialized, and a type
        /// without a handler yields null.
        /// </summary>
        private string GetSerializedContentTypeHandler()
        {
            return _serializedContentTypeHandler ?? ContentTypeHandler?.Serialize();
        }

        private void SetSerializedContentTypeHandler(string serializedContentTypeHandler)
        {
            _serializedContentTypeHandler = serializedContentTypeHandler;
        }

        /// <summary>
        /// Keeps only the serialized form of the given handler. The next ContentTypeHandler read
        /// builds a fresh instance from it, not the passed object; a null handler leads to default
        /// initialization.
        /// </summary>
        public void __InternalSetContentTypeHandler(ContentTypeHandlerBase handler)
        {
            ContentTypeHandler = null;
            SerializedContentTypeHandler = handler?.Serialize();
        }

        private Guid GetUniqueId()
        {
            return _uniqueId;
        }

        public void __InternalSetUniqueId(Guid uniqueId)
        {
            _uniqueId = uniqueId;
        }

        #region Label

        /// <summary>
        /// Every label assignment also replaces the displayed text.
        /// </summary>
        private void SetLabel(string label)
        {
            _label = label;
            CurrentLabel = _label;
        }

        private string GetLabel()
        {
            return _label;
        }

        #endregion Label

        #region Image

        /// <summary>
        /// Looks up stored color data by the current id; a button without a page passes a null page
        /// set to TryFind.
        /// </summary>
        private SymbolColorData TryGetSymbolColorData()
        {
            var mySymbolColorDataId = SymbolColorDataId;
            return SymbolColorData.TryFind(Page?.PageSet, mySymbolColorDataId);
        }

        /// <summary>
        /// Only colorized images with real, non-fallback color replacement info yield data to
        /// store. Any other image pins null, which makes DoSave delete stored data.
        /// </summary>
        private void TrySetSymbolColorData(IBritezaImage image)
        {
            SymbolColorData newSet = null;

            var ticolor = image as IColorizedImage;
            if (ticolor != null)
            {
                var crinfo = ticolor.ColorInfo;
                // if it's a fallback color replacement, then no need to store it.
                if (!(crinfo is IFallbackColorReplacementInfo))
                    newSet = new SymbolColorData(crinfo.Identifier, crinfo.Colors);
            }
            SymbolColorData = newSet;
        }

        #endregion Image

        #region Commands

        /// <summary>
        /// Loads the sequence from the database, or creates one bound to this button when none is
        /// stored, then hooks up command observation. Requires Page and PageSet on first access.
        /// </summary>
        private CommandSequence GetCommandSequence()
        {
            if (_commandSequence == null)
            {
                _commandSequence = Page.PageSet.Execute(db => CommandSequenceQuery.Execute(db, this));

                if (_commandSequence == null)
                {
                    _commandSequence = CommandSequence.Factory();
                    _commandSequence.__InternalSetButton(this);
                }

                OnCommandSequenceAssigned();
            }
            return _commandSequence;
        }

        private void SetCommandSequence(CommandSequence commandSequence)
        {
            _commandSequence = commandSequence;
            OnCommandSequenceAssigned();
        }

        public void __InternalSetCommandSequence(CommandSequence commandSequence)
        {
            SetCommandSequence(commandSequence);
        }

        /// <summary>
        /// Rewires only when the Commands collection is a different object. The old collection and
        /// its items are unsubscribed, the new ones subscribed, and CommandFlags recomputed.
        /// </summary>
        private void OnCommandSequenceAssigned()
        {
            if (!ReferenceEquals(_commandSequence.Commands, _observedCommands))
            {
                if (_observedCommands != null)
                {
                    _observedCommands.CollectionChanged -= OnCommandsCollectionChanged;
                    StopObservingCommands(_observedCommands);
                    _observedCommands = null;
                }

                if (_commandSequence != null)
                {
                    _observedCommands = _commandSequence.Commands;
                    StartObservingCommands(_commandSequence.Commands);
                    _observedCommands.CollectionChanged += OnCommandsCollectionChanged;
                }

                UpdateCommandFlags();
            }
        }

        private void StartObservingCommands(IEnumerable commands)
        {
            foreach (var command in commands.OfType<INotifyPropertyChanged>())
            {
                command.PropertyChanged += OnCommandPropertyChanged;
            }
        }

        private void StopObservingCommands(IEnumerable commands)
        {
            foreach (var command in commands.OfType<INotifyPropertyChanged>())
            {
                command.PropertyChanged -= OnCommandPropertyChanged;
            }
        }

        private void OnCommandPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateCommandFlags();
        }

        /// <summary>
        /// Subscribes to added commands and unsubscribes removed ones, then recomputes the flags.
        /// </summary>
        private void OnCommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null)
                StartObservingCommands(args.NewItems);
            if (args.OldItems != null)
                StopObservingCommands(args.OldItems);

            UpdateCommandFlags();
        }

        /// <summary>
        /// ORs the flags of every command that provides them and adds HasCommands when the list is
        /// non-empty. For example commands with flags A and B give A|B|HasCommands, and no commands
        /// give None. The assignment happens only on change, to avoid redundant notifications.
        /// </summary>
        private void UpdateCommandFlags()
        {
            ButtonCommandFlags flags = ButtonCommandFlags.None;

            foreach (var command in _commandSequence.Commands)
            {
                var flagsProvider = command as ICommandFlagsProvider;
                if (flagsProvider != null)
                {
                    flags |= flagsProvider.CommandFlags;
                }
            }
            if (_commandSequence.Commands.Count > 0)
                flags |= ButtonCommandFlags.HasCommands;

            if (CommandFlags != flags) CommandFlags = flags;
        }
        
        #endregion Commands
        #endregion Other Methods
        
        #region Factory Methods

        
        /// <summary>
        /// Builds a regular button with a new Guid and an empty command sequence pointed back at
        /// it.
        /// </summary>
        public static Button Factory()
        {
            var button = new Button
            {
                ContentType = ButtonContentType.Regular,
                UniqueId = Guid.NewGuid(),
                CommandSequence = CommandSequence.Factory(),
            };
            button.CommandSequence.__InternalSetButton(button);
            return button;
        }

        #endregion Factory Methods

        #region Edit Operation Factories

        /// <summary>
        /// Each factory returns a new operation that captures the button's current state, such as
        /// ownership or recordings, when constructed, so it should be created right before it is
        /// executed.
        /// </summary>
        public IEditOperation FactoryChangeLabelOperation(string label, string descriptionKey)
        {
            return new ChangeButtonLabelOperation(this, label, descriptionKey);
        }

        public IEditOperation FactoryChangeImageOperation(IBritezaImage image, string descriptionKey)
        {
            return new ChangeButtonImageOperation(this, image, descriptionKey);
        }

        public IEditOperation FactoryChangeLabelAndImageOperation(string label, IBritezaImage image, string descriptionKey)
        {
            return new ChangeButtonLabelAndImageOperation(this, label, image, descriptionKey);
        }

        public IEditOperation FactoryChangeButtonAudioOperation(IBritezaSound audio, ButtonAudioType audioType, string descriptionKey)
        {
            return new ChangeButtonAudioOperation(this, audio, audioType, descriptionKey);
        }

        public IEditOperation FactoryButtonContentTagOperation(string newTag, string descriptionKey)
        {
            return new ButtonContentTagOperation(this, newTag, descriptionKey);
        }

        public IEditOperation FactoryChangeButtonContentTypeOperation(ButtonContentType newType, string descriptionKey)
        {
            return new ChangeButtonContentTypeOperation(this, newType, descriptionKey);
        }

        public IEditOperation FactoryChangeButtonContentTypeHandlerOperation(ContentTypeHandlerBase newHandler, string descriptionKey)
        {
            return new ChangeButtonContentTypeHandlerOperation(this, newHandler, descriptionKey);
        }

        /// <summary>
        /// Makes one visibility operation for each placement of this button's element reference
        /// across all page layouts, and batches them into a single page edit.
        /// </summary>
        public IEditOperation FactoryChangeButtonVisibilityOperation(bool visible, string descriptionKey)
        {
            var editOperationBatch = Page.PageLayouts.SelectMany(pl => pl.ElementPlacements.GetIterator()
                    .Where(ep => ep.Element == ElementReference)).Select(ep => ep.PageLayout.FactoryElementPlacementVisibilityOperation(ep, visible, descriptionKey)).ToList();

            return Page.FactoryBatchEditOperation(editOperationBatch, descriptionKey);
        }

        public IEditOperation FactoryChangeButtonLanguageOperation(string language, string descriptionKey)
        {
            return new ChangeButtonLanguageOperation(this, language, descriptionKey);
        }

        /// <summary>
        /// Passing false for autoPopulateAction leaves the button's commands untouched whatever
        /// they are.
        /// </summary>
        public IEditOperation FactoryChangeButtonActiveContentTypeOperation(ActiveContentType newType, string descriptionKey,
            bool autoPopulateAction = true)
        {
            return new ChangeButtonActiveContentTypeOperation(this, newType, descriptionKey, autoPopulateAction);
        }

        public IEditOperation FactoryCopyMessageWindowToButtonOperation(string messageWindowText, string descriptionKey)
        {
            return new CopyMessageWindowToButtonOperation(this, messageWindowText, descriptionKey);
        }

        #endregion Edit Operation Factories
    }
}
