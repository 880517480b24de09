/*
 * Converts SyncableItemToken arrays to MessagePack bytes and back, and wraps bytes in GZip
 * framing. A custom element serializer writes each token as a fixed six-item array. Each call
 * registers that serializer as an override in a fresh SerializationContext, so the array
 * serializer uses it for every element. Test chains serialize, Deflate, Inflate and deserialize,
 * then compares the result with the input.
 */
using MsgPack.Serialization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Snap.Core.Sync.Impl
{
    public class SyncableItemTokenSerialization
    {
        #region SyncableItemToken Nested Typoes

        /// <summary>
        /// Wire layout, in this order: type, unique id, timestamp, sync hash, deleted flag,
        /// description. Pack and unpack must keep the same order and count.
        /// </summary>
        public class SyncableItemTokenSerializer : MessagePackSerializer<SyncableItemToken>
        {
            #region Constructors

            public SyncableItemTokenSerializer() : this(SerializationContext.Default) { }

            #endregion

            #region Constructors

            public SyncableItemTokenSerializer(SerializationContext context) : base(context) { }

            #endregion

            #region MessagePackSerializer

            protected override void PackToCore(MsgPack.Packer packer, SyncableItemToken objectTree)
            {
                packer.PackArrayHeader(6);
                packer.Pack(objectTree.SyncIdentifier.Type);
                packer.Pack(objectTree.SyncIdentifier.UniqueId);

                packer.Pack(objectTree.SyncValue.Timestamp);
                packer.Pack(objectTree.SyncValue.SyncHash);

                packer.Pack(objectTree.Deleted);

                // A null description is written as an empty string, so it comes back as "" rather
                // than null.
                packer.Pack(objectTree.Description ?? string.Empty);
            }

            protected override SyncableItemToken UnpackFromCore(MsgPack.Unpacker unpacker)
            {
                if (!unpacker.IsArrayHeader) // the data was corrupt?
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }

                // Only exactly six items are accepted; any other count is rejected as a
                // serialization failure.
                if (unpacker.ItemsCount != 6)
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }

                // Each Read call returns false when the next item has a different type, for
                // example an integer where a string is expected; every such mismatch raises a
                // serialization exception.
                if (!unpacker.ReadString(out string type))
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }
                if (!unpacker.ReadString(out string uniqueId))
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }

                if (!unpacker.ReadInt64(out long timestamp))
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }
                if (!unpacker.ReadInt64(out long syncHash))
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }

                if (!unpacker.ReadBoolean(out bool deleted))
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }

                if (!unpacker.ReadString(out string description))
                {
                    throw new SyncMiscException(SyncMiscExceptionReason.Serialization);
                }

                return new SyncableItemToken(new SyncIdentifier(type, uniqueId), new SyncValue(timestamp, syncHash), deleted, description);
            }

            #endregion
        }

        #endregion

        #region Static Methods

        #region SyncableItemToken Methods

        public static byte[] SerializeTokens(SyncableItemToken[] tokens)
        {
            using (var stream = new MemoryStream())
            {
                // A new context per call keeps the override out of the shared default context.
                var serializationContext = new SerializationContext();
                serializationContext.Serializers.RegisterOverride(new SyncableItemTokenSerializer(serializationContext));
                var serializer = MessagePackSerializer.Get<SyncableItemToken[]>(serializationContext);
                serializer.Pack(stream, tokens);

                return stream.ToArray();
            }
        }

        public static SyncableItemToken[] DeserializeTokens(byte[] data)
        {
            var serializationContext = new SerializationContext();
            serializationContext.Serializers.RegisterOverride(new SyncableItemTokenSerializer(serializationContext));
            using (var stream = new MemoryStream(data))
            {
                var serializer = MessagePackSerializer.Get<SyncableItemToken[]>(serializationContext);
                var value = serializer.Unpack(stream);
                return value;
            }
        }

        #endregion

        #region Deflate/Inflate Methods

        /// <summary>
        /// Writes GZip format whatever the method's name says. With forceCompression false the
        /// level is NoCompression, so the output is the input stored inside GZip header and
        /// trailer, slightly larger than the input; true selects Fastest.
        /// </summary>
        public static byte[] Deflate(byte[] uncompressedBytes, bool forceCompression = false)
        {
            using (var resultStream = new MemoryStream())
            {
                CompressionLevel compressionLevel = (forceCompression) ? CompressionLevel.Fastest : CompressionLevel.NoCompression;
                // The GZip stream must be disposed before ToArray so its last block and trailer
                // reach resultStream. Disposing it also closes resultStream, and ToArray still
                // works on a closed MemoryStream.
                using (var deflateStream = new GZipStream(resultStream, compressionLevel))
                {
                    using (var originalStream = new MemoryStream(uncompressedBytes))
                    {
                        originalStream.CopyTo(deflateStream);
                    }
                }

                return resultStream.ToArray();
            }
        }

        /// <summary>
        /// Accepts output of Deflate at either compression level, since both are plain GZip.
        /// </summary>
        public static byte[] Inflate(byte[] compressedBytes)
        {
            using (var resultStream = new MemoryStream())
            {
                using (var originalStream = new MemoryStream(compressedBytes))
                {
                    using (var inflateStream = new GZipStream(originalStream, CompressionMode.Decompress))
                    {
                        inflateStream.CopyTo(resultStream);
                    }
                }

                return resultStream.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Uses no compression, so this checks only the MessagePack and GZip round trip.
        /// SequenceEqual compares elements with SyncableItemToken's own equality.
        /// </summary>
        public static bool Test(SyncableItemToken[] tokens)
        {
            var serializedTokens = SerializeTokens(tokens);
            var deflatedSerializedTokens = Deflate(serializedTokens, false);

            var inflatedSerializedTokens = Inflate(deflatedSerializedTokens);
            var deserializedTokens = DeserializeTokens(inflatedSerializedTokens);

            var result = tokens.SequenceEqual(deserializedTokens);

            return result;
        }

        #endregion
    }
}
