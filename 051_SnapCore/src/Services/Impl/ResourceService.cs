/*
 * Serves named images and sounds from the Images and Sounds folders under the read-only app data
 * directory. Each lookup goes through a weak cache for its type, keyed by name. A created object
 * holds a delegate that reads the file's bytes through the file store, rather than the bytes
 * themselves.
 */
using System;
using System.IO;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Briteza.DataStructures;

namespace Snap.Core.Services.Impl
{
    public sealed class ResourceService : IResourceService
    {
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;

        private readonly WeakObjectCache<string, ResourceImage> _resourceImageCache = new WeakObjectCache<string, ResourceImage>();
        private readonly WeakObjectCache<string, ResourceSound> _resourceSoundCache = new WeakObjectCache<string, ResourceSound>();

        public ResourceService(IAppPaths appPaths, IFileStore fileStore)
        {
            _appPaths = appPaths;
            _fileStore = fileStore;
        }

        public IBritezaImage GetImage(string name)
        {
            // Existence is checked only when the cache must create the entry; a missing file makes
            // the factory return null.
            var image = _resourceImageCache.Get(name, () =>
            {
                var path = Path.Combine(_appPaths.ReadonlyAppDataDir, "Images", name);
                if (_fileStore.Exists(path))
                {
                    return new ResourceImage(name, () => DataAtPath(path));
                }

                return null;
            });
            return image;
        }

        public IBritezaSound GetSound(string name)
        {
            // Unlike GetImage, this makes no existence check, so a sound object is created even
            // for a missing file.
            var sound = _resourceSoundCache.Get(name, () =>
            {
                var path = Path.Combine(_appPaths.ReadonlyAppDataDir, "Sounds", name);

                return new ResourceSound(name, () => DataAtPath(path));
            });
            return sound;
        }

        private byte[] DataAtPath(string path)
        {
            // The success flag is discarded; the result is whatever the out parameter holds after
            // the call.
            _fileStore.TryReadBinaryFile(path, out var data);
            return data;
        }

        private abstract class ResourceData : BritezaData
        {
            /// <summary>
            /// The identifier is the qualifier, a colon and the name. GetImage("logo.png") yields
            /// "RESI:logo.png" and GetSound with that name yields "RESS:logo.png", which keeps
            /// images and sounds that share a file name apart.
            /// </summary>
            protected ResourceData(string name, Func<byte[]> dataProvider, string qualifier) : base(qualifier + ":" + name,
                dataProvider, true)
            {
            }

            protected ResourceData(string identifier, byte[] data) : base(identifier, data)
            {
            }
        }

        private class ResourceImage : ResourceData, IBritezaImage
        {
            public ResourceImage(string name, Func<byte[]> dataProvider)
                : base(name, dataProvider, "RESI")
            {
            }

            private ResourceImage(string identifier, byte[] data) : base(identifier, data)
            {
            }

            /// <summary>
            /// Copies through the identifier-and-bytes constructor, so the copy keeps the prefixed
            /// identifier instead of prefixing it a second time.
            /// </summary>
            public override IBritezaData DeepCopy()
            {
                return new ResourceImage(Identifier, Data);
            }
        }

        private class ResourceSound : ResourceData, IBritezaSound
        {
            public ResourceSound(string name, Func<byte[]> dataProvider, SoundMetadata metadata = null)
                : base(name, dataProvider, "RESS")
            {
                Metadata = metadata;
            }

            private ResourceSound(string identifier, byte[] data, SoundMetadata metadata = null)
                : base(identifier, data)
            {
                Metadata = metadata;
            }

            public SoundMetadata Metadata { get; }

            public override IBritezaData DeepCopy()
            {
                // Metadata is copied when present, though GetSound always creates sounds with null
                // metadata.
                return new ResourceSound(Identifier, Data, Metadata?.DeepCopy());
            }
        }
    }
}
