using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite.Net.Attributes;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Abstract base class for all persisted entities.
    /// </summary>
    public abstract class PersistedElement : IPersistable, IElement, INotifyPropertyChanged
    {
        #region Private state

        /// <summary>
        /// Whether or not the element reference object should save.
        /// Element reference objects are just name-value lookups for
        /// metadata shared across parts of an element.
        /// </summary>
        private bool _saveReference;

        #endregion

        #region Abstract authority over persistence 

        /// <summary>
        /// Abstract method to be implemented by inheritors which actually
        /// performs the save action.
        /// </summary>
        /// <param name="saveChildren">Indicates whether to save child relationships</param>
        /// <returns>True if the save was successful, otherwise false</returns>
        protected abstract bool DoSave(bool saveChildren);

        #endregion

        #region Structural primary key property

        /// <summary>
        /// Element reference, associated with all instances of child types.
        /// The reference of a class is a shared point for common data across
        /// the various sub-classes of Element.  This is where we can accomplish
        /// single per-element states regardless of whether the element is
        /// broken out into its own type.  This would normally be facilitated
        /// by the common base class, but in this specific situation, that
        /// isn't actually possible.
        /// </summary>
        [Ignore]
        public abstract ElementReference ElementReference { get; protected set; }

        #endregion

        #region Entity model API

        public abstract PersistedElement DeepCopy(IPageSet toPageSet = null);

        /// <summary>
        /// Save the current instance to the page's database connection.
        /// </summary>
        /// <param name="saveChildren">Specifies whether children should be saved.</param>
        /// <returns>Returns true if the save was successful, otherwise false.</returns>
        public bool Save(bool saveChildren = true)
        {
            return ElementReference.Page?.PerformSaveTransaction(() => OnSave(saveChildren)) ?? false;
        }

        /// <summary>
        /// Removes the associated entry in the database.
        /// </summary>
        /// <returns>Returns true if successful, otherwise false</returns>
        public bool Remove()
        {
            return ElementReference?.Page?.PerformSaveTransaction(OnRemove) == true;
        }

        /// <summary>
        /// Inheriting classes should override the corresponding protected method to handle
        /// save behaviors.  That allows us to encapsulate the transaction within this instead
        /// of in every place inheriting classes are persisted.
        /// </summary>
        /// <returns>True on success, false on failure.</returns>
        private bool OnSave(bool saveChildren)
        {
            _saveReference = _saveReference || ElementReference.Id == 0;

            if (_saveReference)
            {
                _saveReference = false;

                return ElementReference.Save(true);
            }

            return DoSave(saveChildren);
        }

        /// <summary>
        /// Inheriting classes must override the corresponding protected method to
        /// handle how removal is handled in a transaction for them.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        private bool OnRemove()
        {
            return DoRemove();
        }

        /// <summary>
        /// Abstract method to be implemented by inheritors which actually
        /// performs the removal action.
        /// </summary>
        /// <returns>True if the save was successful, otherwise false</returns>
        protected abstract bool DoRemove();

        #endregion

        /// <summary>
        /// Gets the element's language model.
        /// </summary>
        [Ignore]
        public ILanguageModel LanguageModel => ElementReference.LanguageModel;

        #region Convenience methods

        [Ignore]
        public Page Page => ElementReference.Page;

        #endregion

        #region Metadata and resource properties


        [Ignore]
        public virtual bool IsAudioCueRecordingUsable => ElementReference.IsAudioCueRecordingUsable;

        [Ignore]
        public virtual SoundMetadata AudioCueSoundMetadata => ElementReference.AudioCueSoundMetadata;

        /// <summary>
        /// Gets or sets the element's language, potentially overriding the
        /// page default.  May be "auto" which means that at localization
        /// time (if translation or clipboard is needed) that the page's
        /// language should be used.  This means that when a page changes
        /// language the "auto" tags will blend as needed.
        ///
        /// This property may be left null to access the inherited language
        /// from the page properties.
        /// </summary>
        [Ignore]
        public virtual string Language
        {
            get => ElementReference.Language;
            set => UpdateReferenceProperty(() => ElementReference.Language = value);
        }

        /// <summary>
        /// Gets or sets the element's audio cue.  This is what the element
        /// should say if its use results in an audio cue getting triggered.
        /// </summary>
        [Ignore]
        public virtual string AudioCue
        {
            get => ElementReference.AudioCue;
            set => UpdateReferenceProperty(() => ElementReference.AudioCue = value);
        }


        [Ignore]
        public virtual IBritezaSound AudioCueRecording
        {
            get => ElementReference.AudioCueRecording;
            set => UpdateReferenceProperty(() => ElementReference.AudioCueRecording = value);
        }

        /// <summary>
        /// A use flag indicating whether to use the element's recording
        /// when it is playing back.  Values may be:
        ///
        /// Null - inherit from page state
        /// True - always use the recording, override page state
        /// False - never use the recording
        /// </summary>
        [Ignore]
        public virtual bool? UseAudioCueRecording
        {
            get => ElementReference.UseAudioCueRecording;
            set => UpdateReferenceProperty(() => ElementReference.UseAudioCueRecording = value);
        }

        /// <summary>
        /// Gets or sets the element's foreground color, potentially overriding
        /// the page default.  The alpha channel should be set to indicate
        /// whether there is an override in effect.  This is a way to encode
        /// a tri-state (override, no override, no state) struct.  That is,
        ///
        /// Example 1: 0xYYYYYYFF = override in effect
        /// Example 2: 0xYYYYYY00 = no override, inherit state
        /// Example 3: 0x00000000 = no override, no state
        ///
        /// Can convert to/from System.Drawing.Color.
        /// </summary>
        [Ignore]
        public virtual BritezaColor ForegroundColor
        {
            get => ElementReference.ForegroundColor;
            set => UpdateReferenceProperty(() => ElementReference.ForegroundColor = value);
        }

        /// <summary>
        /// Gets or sets the element's background color, potentially overriding
        /// the page default.  The alpha channel should be set to indicate
        /// whether there is an override in effect.  This is a way to encode
        /// a tri-state (override, no override, no state) struct.  That is,
        ///
        /// Example 1: 0xYYYYYYFF = override in effect
        /// Example 2: 0xYYYYYY00 = no override, inherit state
        /// Example 3: 0x00000000 = no override, no state
        ///
        /// Can convert to/from System.Drawing.Color.
        /// </summary>
        [Ignore]
        public virtual BritezaColor BackgroundColor
        {
            get => ElementReference.BackgroundColor;
            set => UpdateReferenceProperty(() => ElementReference.BackgroundColor = value);
        }

        /// <summary>
        /// Gets or sets the element's eye gaze dwell time, potentially overriding
        /// the page.  This control dictates how long, at minimum, an eye gaze
        /// must fixate on the control without interruption before the element
        /// is triggered.  The value is in milliseconds.  May be null to
        /// inherit from the page value.
        /// </summary>
        [Ignore]
        public virtual int? EyeGazeDwellTime
        {
            get => ElementReference.EyeGazeDwellTime;
            set => UpdateReferenceProperty(() => ElementReference.EyeGazeDwellTime = value);
        }

        /// <summary>
        /// Gets the element's type.
        /// </summary>
        [Ignore]
        public ElementType ElementType => ElementReference.ElementType;

        #endregion

        #region Internal convenience methods

        public void __InternalSetElementReference(ElementReference reference)
        {
            ElementReference = reference;
        }

        #endregion

        #region Utility methods

        protected void CopyHelper<T>(T oldInstance, T newInstance, Action<CopyMonitor.ICopyContext<T>> copyAction) 
            where T : PersistedElement
        {
            CopyMonitor.PerformCopy(oldInstance, newInstance, context =>
            {
                // don't copy reference data (eg, persistence and sharing state)
                context.DontCopy(nameof(Language));
                context.DontCopy(nameof(AudioCue));
                context.DontCopy(nameof(AudioCueRecording));
                context.DontCopy(nameof(AudioCueSoundMetadata));
                context.DontCopy(nameof(UseAudioCueRecording));
                context.DontCopy(nameof(ForegroundColor));
                context.DontCopy(nameof(BackgroundColor));
                context.DontCopy(nameof(EyeGazeDwellTime));

                // perform type-specific copy
                copyAction?.Invoke(context);
            });
        }

        /// <summary>
        /// Marks that property changes on element reference data should
        /// trigger a save of the reference data upon saving this element.
        /// </summary>
        private void UpdateReferenceProperty(Action setter)
        {
            setter?.Invoke();
            _saveReference = true;
        }

        #endregion

        #region Implementations

        /// <inheritdoc />
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc />
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
