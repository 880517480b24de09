// Replacement of MsgPack.Cli written for this build: serializers for the registered types, arrays,
// dictionaries and the plain values Snap.Core stores (bool, int, long, string, Guid).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MsgPack.Serialization
{
    public static class MessagePackSerializer
    {
        public static MessagePackSerializer<T> Get<T>(SerializationContext context)
        {
            var registered = context.Serializers.Find<T>();
            if (registered != null) return registered;

            var type = typeof(T);
            Type serializerType;
            if (type.IsArray)
            {
                serializerType = typeof(ArraySerializer<>).MakeGenericType(type.GetElementType());
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                serializerType = typeof(DictionarySerializer<,>).MakeGenericType(type.GetGenericArguments());
            }
            else
            {
                // Any other type gets a ValueSerializer even when it is none of the five plain
                // types, so the failure comes only on Pack or Unpack. MsgPack.Cli instead builds
                // serializers for ordinary classes by reflection.
                return new ValueSerializer<T>(context);
            }

            return (MessagePackSerializer<T>)Activator.CreateInstance(serializerType, context);
        }

        private sealed class ArraySerializer<TItem> : MessagePackSerializer<TItem[]>
        {
            private readonly MessagePackSerializer<TItem> _item;

            public ArraySerializer(SerializationContext context) : base(context)
            {
                _item = Get<TItem>(context);
            }

            protected override void PackToCore(Packer packer, TItem[] objectTree)
            {
                // A null array throws here, where MsgPack.Cli packs nil and reads it back as null.
                packer.PackArrayHeader(objectTree.Length);
                foreach (var item in objectTree) _item.PackTo(packer, item);
            }

            protected override TItem[] UnpackFromCore(Unpacker unpacker)
            {
                if (!unpacker.IsArrayHeader) throw new SerializationException();
                var items = new TItem[unpacker.ItemsCount];
                for (var i = 0; i < items.Length; i++) items[i] = _item.UnpackFrom(unpacker);
                return items;
            }
        }

        private sealed class DictionarySerializer<TKey, TValue> : MessagePackSerializer<Dictionary<TKey, TValue>>
        {
            private readonly MessagePackSerializer<TKey> _key;
            private readonly MessagePackSerializer<TValue> _value;

            public DictionarySerializer(SerializationContext context) : base(context)
            {
                _key = Get<TKey>(context);
                _value = Get<TValue>(context);
            }

            protected override void PackToCore(Packer packer, Dictionary<TKey, TValue> objectTree)
            {
                packer.PackMapHeader(objectTree.Count);
                foreach (var pair in objectTree)
                {
                    _key.PackTo(packer, pair.Key);
                    _value.PackTo(packer, pair.Value);
                }
            }

            protected override Dictionary<TKey, TValue> UnpackFromCore(Unpacker unpacker)
            {
                if (!unpacker.IsMapHeader) throw new SerializationException();
                var count = unpacker.ItemsCount;
                var result = new Dictionary<TKey, TValue>();
                for (var i = 0; i < count; i++)
                {
                    var key = _key.UnpackFrom(unpacker);
                    result[key] = _value.UnpackFrom(unpacker);
                }

                return result;
            }
        }

        private sealed class ValueSerializer<T> : MessagePackSerializer<T>
        {
            public ValueSerializer(SerializationContext context) : base(context)
            {
            }

            protected override void PackToCore(Packer packer, T objectTree)
            {
                switch (objectTree)
                {
                    case bool b: packer.Pack(b); break;
                    case int i: packer.Pack(i); break;
                    case long l: packer.Pack(l); break;
                    case string s: packer.Pack(s); break;
                    case Guid g: packer.PackBinary(g.ToByteArray()); break;
                    // A null string, or any other null, matches no case and throws here, where
                    // MsgPack.Cli packs nil.
                    default: throw new SerializationException($"No MessagePack serializer for {typeof(T)}.");
                }
            }

            protected override T UnpackFromCore(Unpacker unpacker)
            {
                object value;
                bool ok;
                if (typeof(T) == typeof(bool)) { ok = unpacker.ReadBoolean(out var b); value = b; }
                else if (typeof(T) == typeof(int)) { ok = unpacker.ReadInt32(out var i); value = i; }
                else if (typeof(T) == typeof(long)) { ok = unpacker.ReadInt64(out var l); value = l; }
                else if (typeof(T) == typeof(string)) { ok = unpacker.ReadString(out var s); value = s; }
                else if (typeof(T) == typeof(Guid)) { ok = unpacker.ReadBinary(out var bytes) && bytes?.Length == 16; value = ok ? new Guid(bytes) : Guid.Empty; }
                else throw new SerializationException($"No MessagePack serializer for {typeof(T)}.");
                if (!ok) throw new SerializationException();
                return (T)value;
            }
        }
    }

    public abstract class MessagePackSerializer<T>
    {
        protected MessagePackSerializer(SerializationContext context)
        {
            OwnerContext = context;
        }

        public SerializationContext OwnerContext { get; }

        public void Pack(Stream stream, T objectTree) => PackTo(Packer.Create(stream), objectTree);

        public T Unpack(Stream stream) => UnpackFrom(Unpacker.Create(stream));

        internal void PackTo(Packer packer, T objectTree) => PackToCore(packer, objectTree);

        internal T UnpackFrom(Unpacker unpacker)
        {
            if (!unpacker.Read()) throw new SerializationException("Unexpected end of MessagePack data.");
            return UnpackFromCore(unpacker);
        }

        protected abstract void PackToCore(Packer packer, T objectTree);

        protected abstract T UnpackFromCore(Unpacker unpacker);
    }
}
