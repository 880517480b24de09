/*
 * Holds the content of one button: a label, a message that is text or a recorded sound, an image
 * and optional custom symbol coloring. Sound, image and coloring each live either as an in-memory
 * object or as ids into the owner's page set. Getters resolve those ids lazily through that page
 * set, while assigning an object zeroes the ids. Save writes the objects into the page set and
 * stores the new ids, and OnAboutToBeDeleted removes them. Setters raise PropertyChanged both for
 * the changed id and for the object derived from it.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.Commands
{
    public class BehaviorSupportButtonData : IEquatable<BehaviorSupportButtonData>, IColorReplacementInfoProvider, INotifyPropertyChanged
    {
        private string _label;

        private string _message;

        private TextOrSoundMode _messageMode;

        private int _messageRecordingId;

        private SoundMetadata _messageSoundMetadata;

        /// <summary>
        /// Owner whose PageSet backs every lazy lookup and save, and whose command sequence leads
        /// to the button page used for fallback coloring.
        /// </summary>
        private CommandHandler _owner;

        /// <summary>
        /// Together with _pageSetImageId this locates the image: Image resolves from both, and
        /// SaveImage leaves only one of the two nonzero.
        /// </summary>
        private int _librarySymbolId;

        private int _pageSetImageId;
        private SymbolColorData _colorData;

        private int _symbolColorDataId;

        private IBritezaSound _messageSound;

        private IBritezaImage _image;

        public BehaviorSupportButtonData(CommandHandler owner)
        {
            _owner = owner;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Label
        {
            get => _label;
            set
            {
                // string.Equals compares ordinally here, so no event fires when the text is
                // unchanged, including null to null.
                if (string.Equals(_label, value))
                {
                    return;
                }
                _label = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));

            }
        }

        public string Message { get => _message; set
            {
                if (string.Equals(_message, value))
                {
                    return;
                }
                _message = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        public TextOrSoundMode MessageMode
        {
            get => _messageMode;
            set
            {
                if (_messageMode == value)
                {
                    return;
                }
                _messageMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageMode)));
            }
        }

        public int MessageRecordingId
        {
            get => _messageRecordingId;
            set
            {
                if (_messageRecordingId == value)
                {
                    return;
                }
                _messageRecordingId = value;
                // The sound is derived from this id, so MessageSound listeners are notified as
                // well.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageSound)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageRecordingId)));
            }
        }

        /// <summary>
        /// Null when there is no owner, and each lazy getter then yields null.
        /// </summary>
        private IPageSet PageSet => _owner?.PageSet;

        [JsonIgnore]
        public IBritezaSound MessageSound
        {
            // Resolved from the page set by id and metadata, then cached; a null result is not
            // cached, so the lookup is retried on the next read.
            get => _messageSound ?? (_messageSound = PageSet?.GetAudio(MessageRecordingId, MessageSoundMetadata));
            set
            {
                if (Equals(_messageSound, value))
                {
                    return;
                }
                // Zeroing the id first ties the message to the assigned object until Save stores
                // it under a new id. Metadata is copied from the new sound, so assigning null
                // clears the metadata too.
                MessageRecordingId = 0;
                _messageSound = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageSound)));
                MessageSoundMetadata = value?.Metadata;
            }
        }

        public SoundMetadata MessageSoundMetadata
        {
            get => _messageSoundMetadata;
            set
            {
                if (Equals(_messageSoundMetadata, value))
                {
                    return;
                }
                _messageSoundMetadata = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageSound)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageSoundMetadata)));
            }
        }

        [JsonIgnore]
        public IBritezaImage Image
        {
            // Resolved from the page-set image id or the library symbol id and cached; this object
            // is passed as the color provider for the lookup.
            get => _image ?? (_image = PageSet?.GetImage(PageSetImageId, LibrarySymbolId, this));
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }
                // Both ids are cleared because the image now comes from the assigned object rather
                // than from the library or the page set.
                LibrarySymbolId = PageSetImageId = 0;
                _image = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
                // Replaces the custom coloring with whatever the new image carries, or clears it.
                TrySetSymbolColorData(_image);
            }
        }

        public int LibrarySymbolId
        {
            get => _librarySymbolId;
            set
            {
                if (_librarySymbolId == value)
                {
                    return;
                }
                _librarySymbolId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LibrarySymbolId)));
            }
        }

        public int PageSetImageId
        {
            get => _pageSetImageId;
            set
            {
                if (_pageSetImageId == value)
                {
                    return;
                }
                _pageSetImageId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageSetImageId)));
            }
        }

        public int SymbolColorDataId
        {
            get => _symbolColorDataId;
            set
            {
                if (_symbolColorDataId == value)
                {
                    return;
                }
                _symbolColorDataId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SymbolColorData)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SymbolColorDataId)));
            }
        }

        [JsonIgnore]
        private SymbolColorData SymbolColorData
        {
            get => _colorData ?? (_colorData = TryGetSymbolColorData());
            set
            {
                if (Equals(_colorData, value))
                {
                    return;
                }

                // Zeroed so that SaveSymbolColorData writes the new object afresh.
                SymbolColorDataId = 0;
                _colorData = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SymbolColorData)));
            }
        }

        // Resolves custom coloring, falling back to the page of the owning button.
        IColorReplacementInfo IColorReplacementInfoProvider.GetColorReplacementInfo(string identifier,
            byte[] symbolData)
        {
            // The button's own coloring is used only when its identifier matches the one
            // requested. Otherwise the owning button's page answers, and the result is null if the
            // owner, sequence, button or page is missing.
            var customData = SymbolColorData;

            if (customData != null && customData.Identifier.Equals(identifier))
            {
                return customData;
            }

            return _owner?.ParentCommandSequence?.Button?.Page?.GetColorReplacementInfo(identifier, symbolData);
        }

        public bool Equals(BehaviorSupportButtonData other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares resolved content, not ids, so reading MessageSound, Image and
            // SymbolColorData may trigger lazy loads from the page set. MessageMode is compared
            // after ToCoreModes, so modes that map to the same core modes count as equal.
            return string.Equals(Label, other.Label)
                   && string.Equals(Message, other.Message)
                   && MessageMode.ToCoreModes() == other.MessageMode.ToCoreModes()
                   && Equals(MessageSound, other.MessageSound)
                   && Equals(MessageSoundMetadata, other.MessageSoundMetadata)
                   && Equals(Image, other.Image)
                   && Equals(SymbolColorData, other.SymbolColorData);
        }

        /// <summary>
        /// Swaps the owner without raising events. Later lazy loads and saves use the new owner's
        /// page set, while objects already cached stay in place.
        /// </summary>
        public void __InternalSetOwner(CommandHandler owner)
        {
            _owner = owner;
        }

        public BehaviorSupportButtonData DeepCopy(CommandHandler owner)
        {
            // Ids are not copied. The sound and image are deep-copied and assigned through their
            // setters, which leave the copy's ids at zero and take metadata and coloring from the
            // copies. The copy therefore holds separate assets until it is saved.
            var deepCopy = new BehaviorSupportButtonData(owner)
            {
                Label = Label,
                Message = Message,
                MessageMode = MessageMode,
            };

            deepCopy.MessageSound = MessageSound?.DeepCopy<IBritezaSound>();

            deepCopy.Image = Image?.DeepCopy<IBritezaImage>();

            return deepCopy;
        }

        // Gets custom coloring data (if any) stored for this button data.
        private SymbolColorData TryGetSymbolColorData()
        {
            // Looks up coloring stored in the page set under SymbolColorDataId.
            return SymbolColorData.TryFind(PageSet, SymbolColorDataId);
        }

        // Takes custom coloring from the image, if it specifies any.
        private void TrySetSymbolColorData(IBritezaImage image)
        {
            SymbolColorData symbolColorData = null;

            if (image is IColorizedImage colorizedImage)
            {
                var imageInfo = colorizedImage.ColorInfo;

                // Fallback color info is not turned into custom coloring, so such an image leaves
                // the button with none.
                if (imageInfo is IFallbackColorReplacementInfo == false)
                {
                    symbolColorData = new SymbolColorData(imageInfo.Identifier, imageInfo.Colors);
                }
            }

            // Going through the setter zeroes SymbolColorDataId and notifies listeners even when
            // the result is null.
            SymbolColorData = symbolColorData;
        }

        /// <summary>
        /// Returns true if this button data is determined to be empty.
        /// </summary>
        public bool IsEmpty()
        {
            // && binds tighter than ||, so the message counts as empty either when the mode has no
            // sound and the text is empty, or when the mode has sound and no sound is set.
            // Example: an empty label, a text mode, an empty message, no image and no coloring
            // returns true, and setting a sound while in text mode still returns true.
            if (string.IsNullOrEmpty(Label) &&
                (!MessageMode.HasSound() && string.IsNullOrEmpty(Message) || MessageMode.HasSound() && MessageSound == null) &&
                Image == null &&
                SymbolColorData == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each step writes one asset into the page set and records its id.
        /// </summary>
        public void Save()
        {
            SaveImage();
            SaveMessageRecording();
            SaveSymbolColorData();
        }

        /// <summary>
        /// Releases the image, the recording and the coloring from the page set.
        /// </summary>
        public void OnAboutToBeDeleted()
        {
            RemoveImage();
            RemoveMessageRecording();
            RemoveSymbolColorData();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BehaviorSupportButtonData);
        }

        public override int GetHashCode()
        {
            // unchecked lets the 17/31 accumulation wrap on overflow instead of throwing. It
            // hashes the same members Equals compares, including the ToCoreModes form of the mode,
            // so equal objects get equal hashes.
            unchecked
            {
                int hash = 17;

                hash = hash * 31 + (Label?.GetHashCode() ?? 0);
                hash = hash * 31 + (Message?.GetHashCode() ?? 0);
                hash = hash * 31 + MessageMode.ToCoreModes().GetHashCode();
                hash = hash * 31 + (MessageSound?.GetHashCode() ?? 0);
                hash = hash * 31 + (MessageSoundMetadata?.GetHashCode() ?? 0);
                hash = hash * 31 + (Image?.GetHashCode() ?? 0);
                hash = hash * 31 + (SymbolColorData?.GetHashCode() ?? 0);

                return hash;
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void SaveImage()
        {
            var image = Image;
            if (image == null)
            {
                return;
            }

            // Unwrap base image.
            var colorizedImage = image as IColorizedImage;
            // Only the source image is stored; the color info stays on the wrapper and is applied
            // again after saving.
            if (colorizedImage != null)
            {
                image = colorizedImage.Source;
            }

            // When the page set cannot embed the image, it is referenced by library symbol id
            // instead and PageSetImageId is cleared.
            if (PageSet.CanEmbedImage(image, out var symbolLibraryImage) == false)
            {
                LibrarySymbolId = symbolLibraryImage.LibrarySymbolId;
                PageSetImageId = 0;
                // Assigned to the field rather than to Image, because the Image setter would zero
                // the ids just set and rebuild the coloring.
                _image = colorizedImage ?? (IBritezaImage) symbolLibraryImage;
            }
            else
            {
                var savedImage = PageSet.SaveImage(image);
                if (savedImage == null)
                {
                    // Nothing was stored, so the ids and the cached image are left as they were.
                    return;
                }

                PageSetImageId = savedImage.Id;
                LibrarySymbolId = 0;
                // The wrapper is kept when the page set returned the same instance. If it returned
                // a new image, a fresh colorized image is built around that image with the
                // original color info.
                _image = colorizedImage == null
                    ? (IBritezaImage) savedImage
                    : image == savedImage
                        ? colorizedImage
                        : CoreIoc.Provider.Resolve<IColorizedImageFactory>()
                                  .Create(savedImage, colorizedImage.ColorInfo);
            }
        }

        private void RemoveImage()
        {
            PageSet.RemoveImage(Image);
        }

        private void SaveMessageRecording()
        {
            // Reading MessageSound loads the cache first, so _messageSound is filled by the time
            // it is passed to SaveAudio.
            if (MessageSound != null)
            {
                var pageSetAudio = PageSet?.SaveAudio(_messageSound);

                if (pageSetAudio == null)
                {
                    return;
                }

                // Assigning the field skips the setter, which would zero the id and replace the
                // metadata; the id is then set to the stored audio's id.
                _messageSound = pageSetAudio;
                MessageRecordingId = pageSetAudio.Id;
            }
        }

        private void RemoveMessageRecording()
        {
            PageSet.RemoveAudio(MessageSound);
        }

        private void SaveSymbolColorData()
        {
            // Saved only when coloring exists; the id is read from the object after Save.
            if (SymbolColorData != null)
            {
                SymbolColorData.Save(PageSet);
                SymbolColorDataId = SymbolColorData.Id;
            }
        }

        private void RemoveSymbolColorData()
        {
            SymbolColorData?.Remove(PageSet);
            // Cleared even when there was no coloring to remove.
            SymbolColorDataId = 0;
        }
    }
}
