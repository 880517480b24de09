/*
 * Presents several selected buttons through one button-shaped object so that an editor can show
 * and edit them together. Each selected element placement that has a button is wrapped in a nested
 * ButtonSelection, which mirrors the placement's and the button's values through one-way bindings
 * and raises change events by property name. UpdatePropertiesFromModel copies every property the
 * two classes share by name from the wrappers into this object. Where the wrappers disagree, a
 * conflict resolver decides what to show, and those properties are recorded as conflicted. Setting
 * a property here goes the other way: OnMyPropertyChanged hands the new value to a registered or
 * default model updater, which writes it onto each placement or button, and then refreshes. Two
 * pieces of shared state keep the directions apart: _modelUpdateRefCount marks writes coming from
 * the model so setters do not push them back, and _suppressUpdate silences incoming events while
 * this object is writing to the models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MvvmCross.WeakSubscription;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Utilities;
using Briteza.LanguageModel.Core;
using CommandSequence = Snap.Core.EntityModel.CommandSequence;
using ElementPlacement = Snap.Core.EntityModel.ElementPlacement;
using ElementType = Snap.Core.EntityModel.ElementType;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonSelections : IDisposable, IButton, IElement, INotifyPropertyChanged
    {
        #region Member Variables
        /// <summary>
        /// Type of the nested wrapper; UpdatePropertiesFromModel and OnButtonModelPropertyChanged
        /// use it to look up the wrapper property with the same name as each proxy property.
        /// </summary>
        private readonly Type _buttonSelectionType;
        /// <summary>
        /// Wrapper properties whose values disagreed across the selection at their last resolve;
        /// read by IsPropertyConflicted and emptied when the selection collection is reset.
        /// </summary>
        private readonly HashSet<PropertyInfo> _conflictedProperties;
        /// <summary>
        /// Resolvers registered for a single property name; a non-null entry here is used instead
        /// of the top of _conflictsResolversStack.
        /// </summary>
        private readonly Dictionary<string, IsConflictedDelegate> _conflictResolvers;
        /// <summary>
        /// Properties of ElementPlacement, used to decide whether a property set on this object is
        /// written to the placement or to its button.
        /// </summary>
        private readonly IEnumerable<PropertyInfo> _elementPlacementProperties;
        /// <summary>
        /// Model updaters registered per property name; a non-null entry takes priority over
        /// _modelUpdateHandler for that name.
        /// </summary>
        private readonly Dictionary<string, ModelUpdateDelegate> _modelUpdaters;
        /// <summary>
        /// Every property of this class, including ones with no counterpart on ButtonSelection such
        /// as Selections; only names that are writable on both sides are synchronized.
        /// </summary>
        private readonly IEnumerable<PropertyInfo> _proxyProperties;
        /// <summary>
        /// One wrapper per selected placement that has a button, in the order they were added; the
        /// first entry is the baseline every entry is compared against when resolving conflicts.
        /// </summary>
        private readonly List<ButtonSelection> _selectedButtons;
        /// <summary>
        /// Fallback resolvers, consulted at the top when no per-property resolver exists.
        /// DefaultConflictResolution sits at the bottom; once the stack is emptied, no property is
        /// reported conflicted and the first button's value is shown.
        /// </summary>
        private readonly Stack<IsConflictedDelegate> _conflictsResolversStack = new Stack<IsConflictedDelegate>();

        private ActiveContentType _activeContentType;
        private string _audioCue;
        private IBritezaSound _audioCueRecording;
        private BritezaColor _backgroundColor;
        private BritezaColor _borderColor;
        private float _borderThickness;
        private CommandSequence _commandSequence;
        /// <summary>
        /// Single slot for the handler that edits command sequences; while it is null, the command
        /// methods change nothing and only refresh and raise CommandSequenceCollectionChanged.
        /// </summary>
        private CommandSequenceUpdateDelegate _commandSequenceUpdateHandler;
        private string _contentTag;
        private ButtonContentType _contentType;
        private Snap.Core.EntityModel.Button.ContentTypeHandlerBase _contentTypeHandler;
        private int? _eyeGazeDwellTime;
        private string _fontFamily;
        private float? _fontSize;
        private BritezaFontStyle? _fontStyle;
        private IBritezaImage _image;
        private EntityModel.ButtonPropertyOwnership _imageOwnership;
        private string _label;
        private BritezaColor _labelColor;
        private EntityModel.ButtonPropertyOwnership _labelOwnership;
        private string _language;
        private ILanguageModel _languageModel;
        private LinkIndicatorStyle? _linkIndicatorStyle;
        private string _message;
        private IBritezaSound _messageRecording;
        /// <summary>
        /// Fallback updater used by OnMyPropertyChanged when no per-property updater is registered.
        /// It is never null, because the constructor, RegisterModelUpdater and
        /// UnRegisterModelUpdater all fall back to DefaultModelUpdate.
        /// </summary>
        private ModelUpdateDelegate _modelUpdateHandler;
        /// <summary>
        /// Counts active writes from the model into this object; while it is above zero, setters
        /// skip pushing values back. Each method that increments it decrements it again after its
        /// own writes.
        /// </summary>
        private int _modelUpdateRefCount;
        private MvxNotifyCollectionChangedEventSubscription _selectionChangedEventSubscription;
        private ReadOnlyObservableCollection<ISelectable> _selections;
        private SmartSymLayout? _smartSymLayout;
        /// <summary>
        /// True while this object is itself writing to the models or rebuilding the selection list.
        /// During that time button and command events are ignored and refreshes are skipped, so
        /// that one refresh can run afterwards.
        /// </summary>
        private bool _suppressUpdate;
        private bool? _useAudioCueRecording;
        private bool? _useMessageRecording;
        /// <summary>
        /// Starts true so an empty proxy reads as visible, whereas a wrapper's own _visible starts
        /// false until its placement binding sets it.
        /// </summary>
        private bool _visible = true;
        private bool _inUndoRedoOp;
        private IButtonPropertyChangeInterceptor _buttonPropertyChangeInterceptor;
        /// <summary>
        /// Value shown by Image while ActiveContentType is not None; like _currentLabel, it is
        /// filled from the wrappers and never pushed to the models.
        /// </summary>
        private IBritezaImage _currentImage;
        private string _currentLabel;

        #endregion

        #region Constructor

        /// <summary>
        /// Collects the reflection metadata once per instance and installs the defaults, so a fresh
        /// object resolves conflicts by plain equality and writes changes by reflection before
        /// anything is registered.
        /// </summary>
        public ButtonSelections()
        {
            _selectedButtons = new List<ButtonSelection>();
            var type = typeof(ButtonSelections);
            _proxyProperties = type.GetRuntimeProperties();
            _buttonSelectionType = typeof(ButtonSelection);
            var elementPlacementType = typeof(ElementPlacement);
            _elementPlacementProperties = elementPlacementType.GetRuntimeProperties();
            _conflictResolvers = new Dictionary<string, IsConflictedDelegate>();
            _modelUpdaters = new Dictionary<string, ModelUpdateDelegate>();
            _conflictsResolversStack.Push(DefaultConflictResolution);
            _modelUpdateHandler = DefaultModelUpdate;
            _conflictedProperties = new HashSet<PropertyInfo>();
        }

        #endregion

        #region Properties

        #region IButton

        /// <summary>
        /// Ownership flags bypass the model updaters: the new value is assigned to every selected
        /// button and each button is saved with Save(false). _suppressUpdate stays true for the
        /// loop so changes echoed back by the wrappers' bindings are ignored, and no refresh
        /// follows.
        /// </summary>
        public EntityModel.ButtonPropertyOwnership LabelOwnership
        {
            get => _labelOwnership;
            set
            {
                if (_labelOwnership == value)
                    return;
                _labelOwnership = value;
                RaisePropertyChanged();
                // A value that arrived from a model refresh is only stored, never written back to
                // the buttons.
                if (ModelUpdateInProgress)
                    return;
                _suppressUpdate = true;
                foreach (var selectedButton in _selectedButtons)
                {
                    selectedButton.Button.LabelOwnership = _labelOwnership;
                    selectedButton.Button.Save(false);
                }

                _suppressUpdate = false;
            }
        }

        /// <summary>
        /// Setters of this shape store the value, notify, and then call OnMyPropertyChanged, which
        /// pushes the value to every selected model unless a refresh from the model is running.
        /// Visible goes to the placements rather than the buttons when ElementPlacement has a
        /// writable property of that name.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public EntityModel.ButtonPropertyOwnership ImageOwnership
        {
            get => _imageOwnership;
            set
            {
                if (_imageOwnership == value)
                    return;
                _imageOwnership = value;
                RaisePropertyChanged();
                if (ModelUpdateInProgress)
                    return;
                _suppressUpdate = true;
                foreach (var selectedButton in _selectedButtons)
                {
                    selectedButton.Button.ImageOwnership = _imageOwnership;
                    selectedButton.Button.Save(false);
                }

                _suppressUpdate = false;
            }
        }

        /// <summary>
        /// While ActiveContentType is None the getter returns the stored image; otherwise it
        /// returns CurrentImage. The setter always stores into _image, so a value set while active
        /// content shows is not what the getter returns.
        /// </summary>
        public IBritezaImage Image
        {
            get => ActiveContentType == ActiveContentType.None ? _image : CurrentImage;
            set
            {
                if (Equals(_image, value))
                    return;
                _image = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        /// <summary>
        /// The setter is private, and only the reflective writes in UpdatePropertiesFromModel and
        /// OnButtonModelPropertyChanged reach it. Both run with ModelUpdateInProgress true, so
        /// OnMyPropertyChanged returns early. Command edits go through InsertCommand and the other
        /// command methods instead.
        /// </summary>
        public CommandSequence CommandSequence
        {
            get => _commandSequence;
            private set
            {
                if (Equals(_commandSequence, value))
                    return;
                _commandSequence = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public EntityModel.Button.ContentTypeHandlerBase ContentTypeHandler
        {
            get => _contentTypeHandler;
            set
            {
                if (Equals(_contentTypeHandler, value))
                    return;
                _contentTypeHandler = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        /// <summary>
        /// String properties compare ordinally, so values that differ only in case count as a
        /// change and are pushed to the models.
        /// </summary>
        public string ContentTag
        {
            get => _contentTag;
            set
            {
                if (string.Equals(_contentTag, value, StringComparison.Ordinal))
                    return;
                _contentTag = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public LinkIndicatorStyle? LinkIndicatorStyle
        {
            get => _linkIndicatorStyle;
            set
            {
                if (Equals(_linkIndicatorStyle, value))
                    return;
                _linkIndicatorStyle = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public ILanguageModel LanguageModel
        {
            get => _languageModel;
            set
            {
                if (Equals(_languageModel, value))
                    return;
                _languageModel = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public string Language
        {
            get => _language;
            set
            {
                if (string.Equals(_language, value, StringComparison.Ordinal))
                    return;
                _language = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public int? EyeGazeDwellTime
        {
            get => _eyeGazeDwellTime;
            set
            {
                if (Equals(_eyeGazeDwellTime, value))
                    return;
                _eyeGazeDwellTime = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public string Label
        {
            // Same switch as Image: CurrentLabel is shown whenever ActiveContentType is not None.
            get => ActiveContentType == ActiveContentType.None ? _label : CurrentLabel;
            set
            {
                if (string.Equals(_label, value, StringComparison.Ordinal))
                    return;
                _label = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public string AudioCue
        {
            get => _audioCue;
            set
            {
                if (string.Equals(_audioCue, value, StringComparison.Ordinal))
                    return;
                _audioCue = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public IBritezaSound MessageRecording
        {
            get => _messageRecording;
            set
            {
                if (Equals(_messageRecording, value))
                    return;
                _messageRecording = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public IBritezaSound AudioCueRecording
        {
            get => _audioCueRecording;
            set
            {
                if (Equals(_audioCueRecording, value))
                    return;
                _audioCueRecording = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public bool? UseMessageRecording
        {
            get => _useMessageRecording;
            set
            {
                if (Equals(_useMessageRecording, value))
                    return;
                _useMessageRecording = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public bool? UseAudioCueRecording
        {
            get => _useAudioCueRecording;
            set
            {
                if (Equals(_useAudioCueRecording, value))
                    return;
                _useAudioCueRecording = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public ButtonContentType ContentType
        {
            get => _contentType;
            set
            {
                if (_contentType == value)
                    return;
                _contentType = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (Equals(_backgroundColor, value))
                    return;
                _backgroundColor = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public BritezaColor BorderColor
        {
            get => _borderColor;
            set
            {
                if (Equals(_borderColor, value))
                    return;
                _borderColor = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public BritezaColor LabelColor
        {
            get => _labelColor;
            set
            {
                if (Equals(_labelColor, value))
                    return;
                _labelColor = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public float? FontSize
        {
            get => _fontSize;
            set
            {
                if (Equals(_fontSize, value))
                    return;
                _fontSize = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public string FontFamily
        {
            get => _fontFamily;
            set
            {
                if (string.Equals(_fontFamily, value, StringComparison.Ordinal))
                    return;
                _fontFamily = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public BritezaFontStyle? FontStyle
        {
            get => _fontStyle;
            set
            {
                if (Equals(_fontStyle, value))
                    return;
                _fontStyle = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public SmartSymLayout? SmartSymLayout
        {
            get => _smartSymLayout;
            set
            {
                if (Equals(_smartSymLayout, value))
                    return;
                _smartSymLayout = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        /// <summary>
        /// Exact float comparison; any difference, however small, counts as a change.
        /// </summary>
        public float BorderThickness
        {
            get => _borderThickness;
            set
            {
                if (_borderThickness == value)
                    return;
                _borderThickness = value;
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        public ButtonUsageCount CachedUsageCount => null;

        /// <summary>
        /// Image and Label are announced too, because their getters switch on this value. The new
        /// value is then pushed to the models like any other property.
        /// </summary>
        public ActiveContentType ActiveContentType
        {
            get => _activeContentType;
            set
            {
                if (_activeContentType == value)
                    return;
                _activeContentType = value;
                RaisePropertyChanged(nameof(Image));
                RaisePropertyChanged(nameof(Label));
                RaisePropertyChanged();
                OnMyPropertyChanged(value);
            }
        }

        /// <summary>
        /// True while a refresh from the model is writing this object's properties.
        /// </summary>
        private bool ModelUpdateInProgress => _modelUpdateRefCount > 0;

        #endregion

        #region Others

        /// <summary>
        /// Replacing the collection rebuilds the wrapper list from scratch and then refreshes. The
        /// old collection's subscription is disposed first so its events stop reaching
        /// OnSelectionChanged.
        /// </summary>
        public ReadOnlyObservableCollection<ISelectable> Selections
        {
            get => _selections;
            set
            {
                if (Equals(_selections, value))
                    return;
                _selectionChangedEventSubscription?.Dispose();
                // The list is cleared before the null check, so setting null empties the selection
                // but runs no refresh, leaving the displayed values as they were.
                _selectedButtons.Clear();
                _selections = value;
                RaisePropertyChanged();

                if (_selections == null)
                    return;

                // The collection is subscribed weakly, and the subscription is kept in a field so
                // Dispose or the next assignment can detach it.
                _selectionChangedEventSubscription = _selections.WeakSubscribe(OnSelectionChanged);
                foreach (var selectable in _selections)
                {
                    // Only placements that currently have a button are wrapped; other selectables
                    // are ignored. If none qualify, the refresh below returns without changing
                    // anything.
                    if (!(selectable is ElementPlacement elementPlacement) || elementPlacement.GetButton() == null)
                        continue;
                    var selectedButton = new ButtonSelection(elementPlacement);
                    selectedButton.SafeWeakSubscribe(OnButtonModelPropertyChanged);
                    _selectedButtons.Add(selectedButton);
                }

                // One refresh after all wrappers exist computes every shared value and conflict
                // from the complete selection.
                UpdatePropertiesFromModel();
            }
        }

        /// <summary>
        /// Use this property to indicate that a property update on ButtonSelections
        /// is being applied for an undo/redo operation and that
        /// the property should take priority
        /// </summary>
        public bool InUndoRedoOp
        {
            get => _inUndoRedoOp;
            set
            {
                if (_inUndoRedoOp == value)
                    return;
                _inUndoRedoOp = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Consulted only when a single wrapper reports a change; it can veto copying that
        /// property, but full refreshes through UpdatePropertiesFromModel do not ask it.
        /// </summary>
        public IButtonPropertyChangeInterceptor ButtonPropertyChangeInterceptor
        {
            get => _buttonPropertyChangeInterceptor;
            set
            {
                if (Equals(_buttonPropertyChangeInterceptor, value))
                    return;
                _buttonPropertyChangeInterceptor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Get-only with no initializer, so it always holds its type's default; the same holds for
        /// CurrentBackgroundColor and CommandFlags.
        /// </summary>
        public ElementType ElementType { get; }

        /// <summary>
        /// Not pushed to the models, since there is no OnMyPropertyChanged call. Changing it raises
        /// Image as well, because the Image getter may return it.
        /// </summary>
        public IBritezaImage CurrentImage
        {
            get => _currentImage;
            set
            {
                if (Equals(_currentImage, value))
                    return;
                _currentImage = value;
                RaisePropertyChanged(nameof(Image));
                RaisePropertyChanged();
            }
        }

        public bool Disabled => false;

        public string CurrentLabel
        {
            get => _currentLabel;
            set
            {
                if (string.Equals(_currentLabel, value, StringComparison.Ordinal))
                    return;
                _currentLabel = value;
                RaisePropertyChanged(nameof(Label));
                RaisePropertyChanged();
            }
        }

        public BritezaColor CurrentBackgroundColor { get; }

        public ButtonCommandFlags CommandFlags { get; }

        #endregion

        #endregion

        #region Delegates/Events

        /// <summary>
        /// Called with every wrapper and the operation. InsertCommand, RemoveCommand and
        /// ReplaceCommandWith pass the same index as both oldIndex and newIndex, while
        /// ClearCommands and RemoveLinkCommands pass a null command and zeros.
        /// </summary>
        public delegate void CommandSequenceUpdateDelegate(List<ButtonSelection> source,
            EntityModel.CommandEditOperation editOperation, CommandHandler command, int oldIndex, int newIndex);

        /// <summary>
        /// Returning true marks the property as conflicted and makes resolvedValue the shown value.
        /// GetResolvedPropertySetValue passes the first wrapper's value as the first argument and
        /// each wrapper's value in turn as the second.
        /// </summary>
        public delegate bool IsConflictedDelegate(object currentValue, object newValue, PropertyInfo property,
            out object resolvedValue);

        /// <summary>
        /// Receives every wrapper, the property name inside the event args, the value being
        /// applied, and whether the name matches a writable ElementPlacement property.
        /// </summary>
        public delegate void ModelUpdateDelegate(List<ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement);

        /// <summary>
        /// Raised with null sender and null args after edits made through this object's command
        /// methods. When a wrapper's command collection changes on its own, it is raised with the
        /// original sender and args.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CommandSequenceCollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ButtonSelection

        /// <summary>
        /// Wraps one placement and its button as a flat set of properties fed by one-way bindings
        /// from the models. Its setters only store and notify and never write to the models, so the
        /// outer class can read them and listen to PropertyChanged by property name.
        /// </summary>
        public class ButtonSelection : IDisposable, IButton, IElement, INotifyPropertyChanged
        {
            #region Constructor

            /// <summary>
            /// Builds the binding maps once for all instances: Visible comes from the placement and
            /// every other mirrored property from the button. A property added here reaches the
            /// outer class only if that class also has a writable property of the same name.
            /// </summary>
            static ButtonSelection()
            {
                var elementPlacementDescription = new SimpleOneWayBindingDescription<ButtonSelection, ElementPlacement>();
                elementPlacementDescription.Add(vm => vm.Visible, m => m.Visible);
                ElementPlacementBindingDescription = elementPlacementDescription;

                var buttonDescription = new SimpleOneWayBindingDescription<ButtonSelection, EntityModel.Button>();
                buttonDescription.Add(vm => vm.Label, m => m.Label);
                buttonDescription.Add(vm => vm.LabelOwnership, m => m.LabelOwnership);
                buttonDescription.Add(vm => vm.Message, m => m.Message);
                buttonDescription.Add(vm => vm.AudioCue, m => m.AudioCue);
                buttonDescription.Add(vm => vm.ImageOwnership, m => m.ImageOwnership);
                buttonDescription.Add(vm => vm.Image, m => m.Image);
                buttonDescription.Add(vm => vm.ContentType, m => m.ContentType);
                buttonDescription.Add(vm => vm.ContentTypeHandler, m => m.ContentTypeHandler);
                buttonDescription.Add(vm => vm.CommandSequence, m => m.CommandSequence);
                buttonDescription.Add(vm => vm.ContentTag, m => m.ContentTag);
                buttonDescription.Add(vm => vm.BackgroundColor, m => m.BackgroundColor);
                buttonDescription.Add(vm => vm.BorderColor, m => m.BorderColor);
                buttonDescription.Add(vm => vm.LabelColor, m => m.LabelColor);
                buttonDescription.Add(vm => vm.FontSize, m => m.FontSize);
                buttonDescription.Add(vm => vm.FontFamily, m => m.FontFamily);
                buttonDescription.Add(vm => vm.FontStyle, m => m.FontStyle);
                buttonDescription.Add(vm => vm.SmartSymLayout, m => m.SmartSymLayout);
                buttonDescription.Add(vm => vm.LinkIndicatorStyle, m => m.LinkIndicatorStyle);
                buttonDescription.Add(vm => vm.BorderThickness, m => m.BorderThickness);
                buttonDescription.Add(vm => vm.LanguageModel, m => m.LanguageModel);
                buttonDescription.Add(vm => vm.Language, m => m.Language);
                buttonDescription.Add(vm => vm.MessageRecording, m => m.MessageRecording);
                buttonDescription.Add(vm => vm.AudioCueRecording, m => m.AudioCueRecording);
                buttonDescription.Add(vm => vm.UseMessageRecording, m => m.UseMessageRecording);
                buttonDescription.Add(vm => vm.UseAudioCueRecording, m => m.UseAudioCueRecording);
                buttonDescription.Add(vm => vm.ActiveContentType, m => m.ActiveContentType);
                buttonDescription.Add(vm => vm.EyeGazeDwellTime, m => m.EyeGazeDwellTime);
                buttonDescription.Add(vm => vm.CurrentLabel, m => m.CurrentLabel);
                buttonDescription.Add(vm => vm.CurrentImage, m => m.CurrentImage);
                ButtonBindingDescription = buttonDescription;
            }

            /// <summary>
            /// With a null placement no bindings are created, Button stays null and every property
            /// keeps its default.
            /// </summary>
            public ButtonSelection(ElementPlacement elementPlacement)
            {
                if (elementPlacement == null)
                    return;

                _elementPlacementBindingContext =
                    new SimpleOneWayBindingContext<ButtonSelection, ElementPlacement>(this, elementPlacement,
                        ElementPlacementBindingDescription, true);

                // ElementPlacement is read back from the binding context just created, so this is
                // the same placement that was passed in.
                Button = ElementPlacement.GetButton();
            }

            #endregion

            #region Properties

            public ElementPlacement ElementPlacement => _elementPlacementBindingContext?.Source;

            /// <summary>
            /// The button is held only as the source of its binding context; there is no separate
            /// field.
            /// </summary>
            public EntityModel.Button Button
            {
                get => _buttonBindingContext?.Source;
                private set
                {
                    if (Equals(Button, value))
                        return;

                    // The old binding is disposed before a new one is made, so the previous button
                    // no longer writes into this wrapper.
                    if (_buttonBindingContext != null)
                    {
                        _buttonBindingContext.Dispose();
                        _buttonBindingContext = null;
                    }

                    if (value != null)
                    {
                        _buttonBindingContext = new SimpleOneWayBindingContext<ButtonSelection, EntityModel.Button>(this,
                            value, ButtonBindingDescription, true);
                    }
                    else
                    {
                        // Without a button, the text, image, sound, language and dwell-time values
                        // are reset. Colors, fonts, content type, command sequence and the other
                        // bound values keep whatever they last held.
                        Label = null;
                        Message = null;
                        AudioCue = null;
                        Image = null;
                        ContentTag = null;
                        LanguageModel = null;
                        Language = null;
                        MessageRecording = null;
                        AudioCueRecording = null;
                        EyeGazeDwellTime = null;
                    }

                    // The outer class has no property named Button, so this notification copies
                    // nothing there.
                    RaisePropertyChanged();
                }
            }

            #endregion

            #region Member Variables

            /// <summary>
            /// Both binding descriptions are shared by every wrapper and are built in the static
            /// constructor.
            /// </summary>
            private static readonly SimpleOneWayBindingDescription<ButtonSelection, ElementPlacement> ElementPlacementBindingDescription;
            private static readonly SimpleOneWayBindingDescription<ButtonSelection, EntityModel.Button> ButtonBindingDescription;
            /// <summary>
            /// Created when Button is set and disposed when it changes or the wrapper is disposed;
            /// null while there is no button.
            /// </summary>
            private SimpleOneWayBindingContext<ButtonSelection, EntityModel.Button> _buttonBindingContext;
            private SimpleOneWayBindingContext<ButtonSelection, ElementPlacement> _elementPlacementBindingContext;
            private IBritezaImage _image;
            private string _label;
            private EntityModel.ButtonPropertyOwnership _labelOwnership;
            private EntityModel.ButtonPropertyOwnership _imageOwnership;
            /// <summary>
            /// Starts false until the placement binding supplies the real value.
            /// </summary>
            private bool _visible;
            private EntityModel.Button.ContentTypeHandlerBase _contentTypeHandler;
            private EntityModel.CommandSequence _commandSequence;
            private string _contentTag;
            private LinkIndicatorStyle? _linkIndicatorStyle;
            private ILanguageModel _languageModel;
            private string _language;
            private int? _eyeGazeDwellTime;
            private IBritezaImage _currentImage;
            private string _currentLabel;
            private string _message;
            private string _audioCue;
            private ButtonContentType _contentType;
            private BritezaColor _backgroundColor;
            private BritezaColor _borderColor;
            private float _borderThickness;
            private BritezaColor _labelColor;
            private float? _fontSize;
            private string _fontFamily;
            private BritezaFontStyle? _fontStyle;
            private SmartSymLayout? _smartSymLayout;
            private IBritezaSound _messageRecording;
            private IBritezaSound _audioCueRecording;
            private bool? _useMessageRecording;
            private bool? _useAudioCueRecording;
            private ActiveContentType _activeContentType;

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            #region IButton

            public EntityModel.ButtonPropertyOwnership LabelOwnership
            {
                get => _labelOwnership;
                set
                {
                    if (_labelOwnership == value)
                        return;
                    _labelOwnership = value;
                    RaisePropertyChanged();
                }
            }

            public EntityModel.ButtonPropertyOwnership ImageOwnership
            {
                get => _imageOwnership;
                set
                {
                    if (_imageOwnership == value)
                        return;
                    _imageOwnership = value;
                    RaisePropertyChanged();
                }
            }

            public IBritezaImage Image
            {
                // Reads CurrentImage instead of the bound image whenever ActiveContentType is not
                // None; the outer class copies whatever this getter returns.
                get => ActiveContentType == ActiveContentType.None ? _image : CurrentImage;
                set
                {
                    if (Equals(_image, value))
                        return;
                    _image = value;
                    RaisePropertyChanged();
                }
            }

            public bool Visible
            {
                get => _visible;
                set
                {
                    if (_visible == value)
                        return;
                    _visible = value;
                    RaisePropertyChanged();
                }
            }

            public EntityModel.Button.ContentTypeHandlerBase ContentTypeHandler
            {
                get => _contentTypeHandler;
                set
                {
                    if (Equals(_contentTypeHandler, value))
                        return;
                    _contentTypeHandler = value;
                    RaisePropertyChanged();
                }
            }

            public CommandSequence CommandSequence
            {
                get => _commandSequence;
                set
                {
                    if (Equals(_commandSequence, value))
                        return;
                    _commandSequence = value;
                    RaisePropertyChanged();
                }
            }

            public string ContentTag
            {
                get => _contentTag;
                set
                {
                    if (string.Equals(_contentTag, value, StringComparison.Ordinal))
                        return;
                    _contentTag = value;
                    RaisePropertyChanged();
                }
            }

            public LinkIndicatorStyle? LinkIndicatorStyle
            {
                get => _linkIndicatorStyle;
                set
                {
                    if (Equals(_linkIndicatorStyle, value))
                        return;
                    _linkIndicatorStyle = value;
                    RaisePropertyChanged();
                }
            }

            public ILanguageModel LanguageModel
            {
                get => _languageModel;
                set
                {
                    if (Equals(_languageModel, value))
                        return;
                    _languageModel = value;
                    RaisePropertyChanged();
                }
            }

            public string Language
            {
                get => _language;
                set
                {
                    if (string.Equals(_language, value, StringComparison.Ordinal))
                        return;
                    _language = value;
                    RaisePropertyChanged();
                }
            }

            public int? EyeGazeDwellTime
            {
                get => _eyeGazeDwellTime;
                set
                {
                    if (Equals(_eyeGazeDwellTime, value))
                        return;
                    _eyeGazeDwellTime = value;
                    RaisePropertyChanged();
                }
            }

            #endregion

            #region Others

            public ElementType ElementType { get; }

            /// <summary>
            /// Image is raised as well, because its getter may return this value.
            /// </summary>
            public IBritezaImage CurrentImage
            {
                get => _currentImage;
                set
                {
                    if (Equals(_currentImage, value))
                        return;
                    _currentImage = value;
                    RaisePropertyChanged(nameof(Image));
                    RaisePropertyChanged();
                }
            }

            public string CurrentLabel
            {
                get => _currentLabel;
                set
                {
                    if (string.Equals(_currentLabel, value, StringComparison.Ordinal))
                        return;
                    _currentLabel = value;
                    RaisePropertyChanged(nameof(Label));
                    RaisePropertyChanged();
                }
            }

            public BritezaColor CurrentBackgroundColor { get; }

            /// <summary>
            /// Get-only with no initializer, so it is always false.
            /// </summary>
            public bool Disabled { get; }

            public ButtonCommandFlags CommandFlags { get; }

            #endregion

            #region IButton

            public string Label
            {
                // The outer class copies this getter's result into its own Label. So while
                // ActiveContentType is not None, the proxy's stored label is this wrapper's
                // CurrentLabel.
                get => ActiveContentType == ActiveContentType.None ? _label : CurrentLabel;
                set
                {
                    if (string.Equals(_label, value, StringComparison.Ordinal))
                        return;
                    _label = value;
                    RaisePropertyChanged();
                }
            }

            public string Message
            {
                get => _message;
                set
                {
                    if (string.Equals(_message, value, StringComparison.Ordinal))
                        return;
                    _message = value;
                    RaisePropertyChanged();
                }
            }

            public string AudioCue
            {
                get => _audioCue;
                set
                {
                    if (string.Equals(_audioCue, value, StringComparison.Ordinal))
                        return;
                    _audioCue = value;
                    RaisePropertyChanged();
                }
            }

            public ButtonContentType ContentType
            {
                get => _contentType;
                set
                {
                    if (_contentType == value)
                        return;
                    _contentType = value;
                    RaisePropertyChanged();
                }
            }

            public BritezaColor BackgroundColor
            {
                get => _backgroundColor;
                set
                {
                    if (Equals(_backgroundColor, value))
                        return;
                    _backgroundColor = value;
                    RaisePropertyChanged();
                }
            }

            public BritezaColor BorderColor
            {
                get => _borderColor;
                set
                {
                    if (Equals(_borderColor, value))
                        return;
                    _borderColor = value;
                    RaisePropertyChanged();
                }
            }

            public float BorderThickness
            {
                get => _borderThickness;
                set
                {
                    if (_borderThickness == value)
                        return;
                    _borderThickness = value;
                    RaisePropertyChanged();
                }
            }

            public BritezaColor LabelColor
            {
                get => _labelColor;
                set
                {
                    if (Equals(_labelColor, value))
                        return;
                    _labelColor = value;
                    RaisePropertyChanged();
                }
            }

            public float? FontSize
            {
                get => _fontSize;
                set
                {
                    if (Equals(_fontSize, value))
                        return;
                    _fontSize = value;
                    RaisePropertyChanged();
                }
            }

            public string FontFamily
            {
                get => _fontFamily;
                set
                {
                    if (string.Equals(_fontFamily, value, StringComparison.Ordinal))
                        return;
                    _fontFamily = value;
                    RaisePropertyChanged();
                }
            }

            public BritezaFontStyle? FontStyle
            {
                get => _fontStyle;
                set
                {
                    if (Equals(_fontStyle, value))
                        return;
                    _fontStyle = value;
                    RaisePropertyChanged();
                }
            }
            
            public SmartSymLayout? SmartSymLayout
            {
                get => _smartSymLayout;
                set
                {
                    if (Equals(_smartSymLayout, value))
                        return;
                    _smartSymLayout = value;
                    RaisePropertyChanged();
                }
            }

            public IBritezaSound MessageRecording
            {
                get => _messageRecording;
                set
                {
                    if (Equals(_messageRecording, value))
                        return;
                    _messageRecording = value;
                    RaisePropertyChanged();
                }
            }

            public IBritezaSound AudioCueRecording
            {
                get => _audioCueRecording;
                set
                {
                    if (Equals(_audioCueRecording, value))
                        return;
                    _audioCueRecording = value;
                    RaisePropertyChanged();
                }
            }

            public bool? UseMessageRecording
            {
                get => _useMessageRecording;
                set
                {
                    if (Equals(_useMessageRecording, value))
                        return;
                    _useMessageRecording = value;
                    RaisePropertyChanged();
                }
            }

            public bool? UseAudioCueRecording
            {
                get => _useAudioCueRecording;
                set
                {
                    if (Equals(_useAudioCueRecording, value))
                        return;
                    _useAudioCueRecording = value;
                    RaisePropertyChanged();
                }
            }

            public ButtonUsageCount CachedUsageCount => null;

            public ActiveContentType ActiveContentType
            {
                get => _activeContentType;
                set
                {
                    if (_activeContentType == value)
                        return;
                    _activeContentType = value;
                    // Image and Label are raised too, since both getters depend on this value.
                    RaisePropertyChanged(nameof(Image));
                    RaisePropertyChanged(nameof(Label));
                    RaisePropertyChanged();
                }
            }

            #endregion

            #region Methods

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Disposing both binding contexts stops the models from writing into this wrapper;
            /// afterwards ElementPlacement and Button both read as null.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposing)
                    return;
                _elementPlacementBindingContext?.Dispose();
                _elementPlacementBindingContext = null;
                _buttonBindingContext?.Dispose();
                _buttonBindingContext = null;
            }

            /// <summary>
            /// The caller's member name fills propertyName, which is the name the outer class uses
            /// to find the matching property.
            /// </summary>
            protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Command edits share one shape. With _suppressUpdate set, the registered handler edits
        /// every wrapper's sequence, so the per-button collection events and property echoes are
        /// ignored. Then one refresh and one CommandSequenceCollectionChanged with null arguments
        /// replace them: inserting into three selected buttons yields a single event rather than
        /// one per button.
        /// </summary>
        public void InsertCommand(CommandHandler command, int index)
        {
            _suppressUpdate = true;
            _commandSequenceUpdateHandler?.Invoke(_selectedButtons, EntityModel.CommandEditOperation.Insert, command,
                index, index);
            _suppressUpdate = false;
            // Runs after _suppressUpdate is cleared; otherwise UpdatePropertiesFromModel would
            // return without reading the edited sequences.
            HandleInternalCommandSequenceChange();
        }

        public void RemoveCommand(CommandHandler command, int index)
        {
            _suppressUpdate = true;
            _commandSequenceUpdateHandler?.Invoke(_selectedButtons, EntityModel.CommandEditOperation.Remove, command,
                index, index);
            _suppressUpdate = false;
            HandleInternalCommandSequenceChange();
        }

        /// <summary>
        /// oldIndex and newIndex are passed through unchanged; no range checking happens here.
        /// </summary>
        public void MoveCommand(CommandHandler command, int oldIndex, int newIndex)
        {
            _suppressUpdate = true;
            _commandSequenceUpdateHandler?.Invoke(_selectedButtons, EntityModel.CommandEditOperation.Move, command,
                oldIndex, newIndex);
            _suppressUpdate = false;
            HandleInternalCommandSequenceChange();
        }

        public void ReplaceCommandWith(CommandHandler command, int index)
        {
            _suppressUpdate = true;
            _commandSequenceUpdateHandler?.Invoke(_selectedButtons, EntityModel.CommandEditOperation.Replace, command,
                index, index);
            _suppressUpdate = false;
            HandleInternalCommandSequenceChange();
        }

        /// <summary>
        /// No command or index applies, so null and zeros are passed.
        /// </summary>
        public void ClearCommands()
        {
            _suppressUpdate = true;
            _commandSequenceUpdateHandler?.Invoke(_selectedButtons, EntityModel.CommandEditOperation.Clear,
                null, 0, 0);
            _suppressUpdate = false;
            HandleInternalCommandSequenceChange();
        }

        public void RemoveLinkCommands()
        {
            _suppressUpdate = true;
            _commandSequenceUpdateHandler?.Invoke(_selectedButtons,
                EntityModel.CommandEditOperation.RemoveLinks, null, 0, 0);
            _suppressUpdate = false;
            HandleInternalCommandSequenceChange();
        }

        /// <summary>
        /// Only the selection-collection subscription is released; the wrappers in _selectedButtons
        /// are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            _selectionChangedEventSubscription?.Dispose();
            _selectionChangedEventSubscription = null;
        }

        /// <summary>
        /// Forces the refresh counter back to zero so setters push to the models again, whatever
        /// state a previous use left it in.
        /// </summary>
        public void PrepareForReuse()
        {
            _modelUpdateRefCount = 0;
        }

        /// <summary>
        /// Pushes a new fallback resolver, with null standing for the default, and refreshes at
        /// once so shown values and conflict flags follow the new rule.
        /// </summary>
        public void RegisterConflictResolver(IsConflictedDelegate conflictResolutionHandler)
        {
            _conflictsResolversStack.Push(conflictResolutionHandler ?? DefaultConflictResolution);
            UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Pops the current fallback; shouldClearStack also removes the default at the bottom. No
        /// refresh runs here, so shown values change only at the next refresh.
        /// </summary>
        public void UnRegisterConflictResolver(bool shouldClearStack = false)
        {
            if (_conflictsResolversStack.Count > 0)
            {
                _conflictsResolversStack.Pop();
            }

            if (shouldClearStack)
            {
                _conflictsResolversStack.Clear();
            }
        }

        /// <summary>
        /// A registration for a name replaces any earlier one for the same name; empty or null
        /// names are ignored.
        /// </summary>
        public void RegisterConflictResolver(string propertyName, IsConflictedDelegate conflictResolutionHandler)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            _conflictResolvers[propertyName] = conflictResolutionHandler;
            UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Removes the entry only when the registered delegate equals the one given, so a caller
        /// cannot remove a resolver another caller installed under the same name.
        /// </summary>
        public void UnRegisterConflictResolver(string propertyName, IsConflictedDelegate conflictResolutionHandler)
        {
            IsConflictedDelegate @delegate;
            _conflictResolvers.TryGetValue(propertyName, out @delegate);
            if (@delegate != conflictResolutionHandler)
                return;
            _conflictResolvers.Remove(propertyName);
        }

        /// <summary>
        /// Replaces the fallback updater outright rather than stacking it; null restores
        /// DefaultModelUpdate.
        /// </summary>
        public void RegisterModelUpdater(ModelUpdateDelegate modelUpdateHandler)
        {
            _modelUpdateHandler = modelUpdateHandler;
            if (_modelUpdateHandler == null)
                _modelUpdateHandler = DefaultModelUpdate;
        }

        /// <summary>
        /// Restores DefaultModelUpdate only when the given handler is the one currently registered.
        /// Any per-property registrations of the handler are removed as well.
        /// </summary>
        public void UnRegisterModelUpdater(ModelUpdateDelegate modelUpdateHandler)
        {
            // Keys are copied into a list first, because removing from the dictionary while
            // enumerating it would throw.
            foreach (var propertyName in _modelUpdaters.Where(u => u.Value == modelUpdateHandler).Select(u => u.Key).ToList())
                _modelUpdaters.Remove(propertyName);
            if (_modelUpdateHandler != modelUpdateHandler)
                return;
            _modelUpdateHandler = DefaultModelUpdate;
        }

        /// <summary>
        /// Same rules as the per-name resolver registration: the latest registration wins and empty
        /// names are ignored. No refresh follows, since updaters only affect later writes.
        /// </summary>
        public void RegisterModelUpdater(string propertyName, ModelUpdateDelegate modelUpdateHandler)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            _modelUpdaters[propertyName] = modelUpdateHandler;
        }

        /// <summary>
        /// Removes only a matching registration, as with the resolver counterpart.
        /// </summary>
        public void UnRegisterModelUpdater(string propertyName, ModelUpdateDelegate modelUpdateHandler)
        {
            ModelUpdateDelegate @delegate;
            _modelUpdaters.TryGetValue(propertyName, out @delegate);
            if (@delegate != modelUpdateHandler)
                return;
            _modelUpdaters.Remove(propertyName);
        }

        /// <summary>
        /// Only one handler is kept; a new registration replaces the old one and a refresh follows.
        /// </summary>
        public void RegisterCommandSequenceUpdater(CommandSequenceUpdateDelegate commandSequenceUpdateHandler)
        {
            _commandSequenceUpdateHandler = commandSequenceUpdateHandler;
            UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Clears the slot only if the given handler is the one registered.
        /// </summary>
        public void UnRegisterCommandSequenceUpdater(CommandSequenceUpdateDelegate commandSequenceUpdateHandler)
        {
            if (_commandSequenceUpdateHandler != commandSequenceUpdateHandler)
                return;
            _commandSequenceUpdateHandler = null;
        }

        /// <summary>
        /// Matches exactly against the wrapper property names recorded at the last resolve. For
        /// example, after a refresh where the selected buttons have font sizes 12 and 14,
        /// IsPropertyConflicted("FontSize") returns true under the default resolver.
        /// </summary>
        public bool IsPropertyConflicted(string propertyName)
        {
            return _conflictedProperties.Any(pi => pi.Name.Equals(propertyName));
        }

        #endregion

        #region Private Methods

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keeps _selectedButtons in step with the selection collection. Reset drops every wrapper
        /// and blanks the proxy; Add and Replace wrap new placements that have a button; Remove and
        /// Replace unwrap the old ones; Move changes nothing in the list. Everything runs with
        /// _suppressUpdate set, and one refresh follows.
        /// </summary>
        private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs propertyChangedEventArgs)
        {
            _suppressUpdate = true;
            var clearProps = false;
            if (propertyChangedEventArgs.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var selectedButton in _selectedButtons)
                {
                    selectedButton.PropertyChanged -= OnButtonModelPropertyChanged;
                    // Each wrapper is also detached from its command list, so a later change to an
                    // unselected button's commands does not raise CommandSequenceCollectionChanged
                    // here.
                    selectedButton.CommandSequence.Commands.CollectionChanged -= CommandSequenceOnCollectionChanged;
                }

                _selectedButtons.Clear();
                // With no wrappers left, the refresh would return early, so clearProps forces it
                // to reset every proxy property to its type's default.
                clearProps = true;
            }
            else if (propertyChangedEventArgs.Action == NotifyCollectionChangedAction.Add ||
                     propertyChangedEventArgs.Action == NotifyCollectionChangedAction.Replace)
            {
                // Items that are not placements, and placements without a button, are skipped.
                foreach (var newItem in propertyChangedEventArgs.NewItems.OfType<ElementPlacement>())
                {
                    if (newItem.GetButton() == null)
                        continue;
                    var selectedButton = new ButtonSelection(newItem);
                    selectedButton.PropertyChanged += OnButtonModelPropertyChanged;
                    selectedButton.CommandSequence.Commands.CollectionChanged +=
                        CommandSequenceOnCollectionChanged;
                    _selectedButtons.Add(selectedButton);
                }
            }
            // A separate if rather than else if, so a Replace both adds the new items above and
            // removes the old ones here.
            if (propertyChangedEventArgs.Action == NotifyCollectionChangedAction.Remove ||
                     propertyChangedEventArgs.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var oldItem in propertyChangedEventArgs.OldItems.OfType<ElementPlacement>())
                {
                    // The wrapper is found by comparing its placement with ==; placements that
                    // were never wrapped, such as ones without a button, are skipped.
                    var selectedButton =
                        _selectedButtons.Find(buttonBinder => buttonBinder.ElementPlacement == oldItem);
                    if (selectedButton == null)
                        continue;
                    selectedButton.PropertyChanged -= OnButtonModelPropertyChanged;
                    selectedButton.CommandSequence.Commands.CollectionChanged -=
                        CommandSequenceOnCollectionChanged;
                    _selectedButtons.Remove(selectedButton);
                }
            }

            _suppressUpdate = false;
            // Runs after _suppressUpdate is cleared so the refresh is not skipped.
            UpdatePropertiesFromModel(clearProps);
        }

        /// <summary>
        /// Pushes a value set on this object to every selected model. The caller's member name
        /// picks a per-property updater, falling back to _modelUpdateHandler, and
        /// IsElementPlacementProperty tells it whether to target the placement or the button. For
        /// example, setting Label to "Hi" with no per-property updater lets DefaultModelUpdate
        /// assign "Hi" to each button's Label. A refresh then reads the selection's values back
        /// through the wrappers.
        /// </summary>
        private void OnMyPropertyChanged(object newValue, [CallerMemberName] string whichProperty = "")
        {
            // Values written during a refresh, or with nothing selected, stay local and reach no
            // model.
            if (ModelUpdateInProgress || _selectedButtons.Count == 0)
                return;

            // The models' change events echo back through the wrappers while the updater runs;
            // _suppressUpdate makes OnButtonModelPropertyChanged ignore them.
            _suppressUpdate = true;
            ModelUpdateDelegate modelUpdateDelegate = null;
            _modelUpdaters.TryGetValue(whichProperty, out modelUpdateDelegate);
            if (modelUpdateDelegate == null)
                modelUpdateDelegate = _modelUpdateHandler;
            modelUpdateDelegate?.Invoke(_selectedButtons, new PropertyChangedEventArgs(whichProperty), newValue,
                IsElementPlacementProperty(whichProperty));
            _suppressUpdate = false;

            // The refresh replaces the local value with what the models now hold, so an updater
            // that skips or alters the write is reflected, and conflicts are recomputed.
            UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Handles command lists changed outside this object's command methods; those methods set
        /// _suppressUpdate, which makes this return.
        /// </summary>
        private void CommandSequenceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (_suppressUpdate)
                return;

            // The proxy is refreshed before listeners hear of the change, so they read the updated
            // CommandSequence.
            UpdatePropertiesFromModel();
            CommandSequenceCollectionChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Copies one wrapper's changed property into the proxy. The name must be a writable
        /// property of ButtonSelection and must be allowed by the interceptor. Outside undo/redo,
        /// the changing wrapper's value is taken as is, without checking the others. With labels
        /// "A" and "B" shown as null, a change of the first to "C" shows "C" and leaves the
        /// conflict flag as it was until the next full refresh.
        /// </summary>
        private void OnButtonModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (_suppressUpdate)
                return;

            // Names raised by the wrapper that match no property, or match a read-only one such as
            // ElementPlacement, stop at the check below.
            var propInfo = _buttonSelectionType.GetRuntimeProperty(propertyChangedEventArgs.PropertyName);

            if (propInfo == null || !propInfo.CanWrite ||
                ButtonPropertyChangeInterceptor != null && !ButtonPropertyChangeInterceptor.AllowModelPropertyUpdate(propInfo))
                return;

            // Raised before the write below, so the proxy setter does not push the value back into
            // every model.
            _modelUpdateRefCount++;

            // Can be null for names the proxy lacks; nothing is written then, but the counter is
            // still restored.
            var prop = _proxyProperties.FirstOrDefault(prop =>
                prop.Name.Equals(propertyChangedEventArgs.PropertyName, StringComparison.Ordinal));

            object value = null;
            // Undo/redo recomputes from all wrappers, so the restored value is judged against the
            // whole selection and the conflict flag is updated.
            if (InUndoRedoOp)
            {
                value = GetResolvedPropertySetValue(propInfo, out var isConflicted);
                if (isConflicted)
                {
                    _conflictedProperties.Add(propInfo);
                }
                else
                {
                    _conflictedProperties.Remove(propInfo);
                }
            }
            else
            {
                // get the value from the model
                value = propInfo.GetValue(sender);
            }

            prop?.SetValue(this, value);

            _modelUpdateRefCount--;
        }

        /// <summary>
        /// Rebuilds every shared property of the proxy from the wrappers. A proxy property is
        /// copied only when it is writable and ButtonSelection has a writable property of the same
        /// name. With clearProps, each one is set to its type's default instead and all conflict
        /// flags are dropped.
        /// </summary>
        private void UpdatePropertiesFromModel(bool clearProps = false)
        {
            // Skipped while this object is writing to the models, and when nothing is selected
            // unless the caller asks for clearing.
            if (_suppressUpdate || (_selectedButtons.Count == 0 && !clearProps))
                return;

            // Keeps every setter below from pushing its value back to the models.
            _modelUpdateRefCount++;

            if (clearProps)
            {
                _conflictedProperties.Clear();
            }

            foreach (var prop in _proxyProperties)
            {
                // CanWrite also counts non-public setters, which is how the private
                // CommandSequence setter is included.
                if (!prop.CanWrite)
                    continue;
                var selectionProp = _buttonSelectionType.GetRuntimeProperty(prop.Name);
                if (selectionProp == null || !selectionProp.CanWrite)
                    continue;

                object newValue;
                if (clearProps)
                {
                    // Activator.CreateInstance gives the zero value for plain value types and null
                    // for nullable ones, for example 0 for BorderThickness, false for Visible and
                    // null for FontSize.
                    newValue = selectionProp.PropertyType.GetTypeInfo().IsValueType
                        ? Activator.CreateInstance(selectionProp.PropertyType)
                        : null;
                }
                else
                {
                    // Under the default resolver, font sizes 12, 12 and 14 resolve to null and
                    // mark FontSize conflicted; 12, 12 and 12 resolve to 12 and clear the flag.
                    newValue = GetResolvedPropertySetValue(selectionProp, out var isConflicted);
                    if (isConflicted)
                    {
                        _conflictedProperties.Add(selectionProp);
                    }
                    else
                    {
                        _conflictedProperties.Remove(selectionProp);
                    }
                }

                // A null resolved value reaching a non-nullable property such as BorderThickness
                // is turned into that type's default by reflection.
                prop.SetValue(this, newValue);
            }

            _modelUpdateRefCount--;
        }

        /// <summary>
        /// Decides the value to show for one wrapper property across the selection. The first
        /// wrapper's value is the candidate, and the resolver for the name, or else the top of the
        /// stack, is asked about each wrapper in order. The first wrapper it reports as conflicting
        /// supplies the resolved value. With no resolver or no disagreement, the first wrapper's
        /// value is returned and isConflicted stays false.
        /// </summary>
        private object GetResolvedPropertySetValue(PropertyInfo selectionProp, out bool isConflicted)
        {
            isConflicted = false;

            // An empty selection has nothing to compare, so the result is null and not conflicted.
            if (!_selectedButtons.Any())
                return null;

            var newValue = selectionProp.GetValue(_selectedButtons.First());
            var resolvedValue = newValue;

            // A per-name entry may be null; the stack top is then used.
            _conflictResolvers.TryGetValue(selectionProp.Name, out var conflictedResolutionHandler);

            if (conflictedResolutionHandler == null && _conflictsResolversStack.Count > 0)
            {
                conflictedResolutionHandler = _conflictsResolversStack.Peek();
            }

            foreach (var selectedButton in _selectedButtons)
            {
                var currentValue = selectionProp.GetValue(selectedButton);
                // The first wrapper is compared with itself, which the default resolver treats as
                // no conflict.
                if (conflictedResolutionHandler == null ||
                    !conflictedResolutionHandler(newValue, currentValue, selectionProp, out var resolved))
                    continue;

                resolvedValue = resolved;
                isConflicted = true;
                // Stops at the first conflict, so later wrappers are not consulted.
                break;
            }

            return resolvedValue;
        }

        /// <summary>
        /// True only when ElementPlacement has a writable property with exactly this name; the
        /// check is ordinal, so case must match.
        /// </summary>
        private bool IsElementPlacementProperty(string propertyName)
        {
            foreach (var elementPlacementProperty in _elementPlacementProperties)
            {
                if (elementPlacementProperty.CanWrite &&
                    string.Equals(elementPlacementProperty.Name, propertyName, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats any two values that differ by Equals as a conflict and resolves them to null,
        /// which shows as a blank or default value. Equal values, including two nulls, are not a
        /// conflict.
        /// </summary>
        private bool DefaultConflictResolution(object currentValue, object newValue, PropertyInfo property,
            out object resolvedValue)
        {
            resolvedValue = null;
            if (!Equals(currentValue, newValue))
            {
                resolvedValue = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the value by reflection onto the property of the same name on each wrapper's
        /// placement or button. If the target type has no writable property of that name, the call
        /// does nothing. Nothing is saved here.
        /// </summary>
        private void DefaultModelUpdate(List<ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs,
            object newValue, bool isElementPlacement)
        {
            var propInfo = (isElementPlacement ? typeof(ElementPlacement) : typeof(EntityModel.Button))
                .GetRuntimeProperty(propertyChangedEventArgs.PropertyName);

            if (propInfo == null || !propInfo.CanWrite)
                return;

            foreach (var selectedButton in source)
            {
                if (isElementPlacement)
                    propInfo.SetValue(selectedButton.ElementPlacement, newValue);
                else
                    propInfo.SetValue(selectedButton.Button, newValue);
            }
        }

        /// <summary>
        /// Shared tail of the command methods: refresh first, then one notification with null
        /// sender and args covering every sequence the handler may have changed.
        /// </summary>
        private void HandleInternalCommandSequenceChange()
        {
            UpdatePropertiesFromModel();
            CommandSequenceCollectionChanged?.Invoke(null, null);
        }

        #endregion
    }
}
