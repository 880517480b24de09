// Replacement of MsgPack.Cli written for this build: serializers registered for a context, by type.
using System;
using System.Collections.Generic;

namespace MsgPack.Serialization
{
    public sealed class SerializerRepository
    {
        private readonly Dictionary<Type, object> _overrides = new Dictionary<Type, object>();

        public void RegisterOverride<T>(MessagePackSerializer<T> serializer)
        {
            _overrides[typeof(T)] = serializer;
        }

        internal MessagePackSerializer<T> Find<T>()
        {
            return _overrides.TryGetValue(typeof(T), out var serializer) ? (MessagePackSerializer<T>)serializer : null;
        }
    }
}
