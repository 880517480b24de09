// Replacement of MsgPack.Cli written for this build: the serializers a packing or unpacking uses.
namespace MsgPack.Serialization
{
    public sealed class SerializationContext
    {
        public static SerializationContext Default { get; } = new SerializationContext();

        public SerializerRepository Serializers { get; } = new SerializerRepository();
    }
}
