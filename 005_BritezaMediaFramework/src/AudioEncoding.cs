/*
 * Sample encodings an audio format can declare, with Unknown as the default.
 */
namespace Briteza.MediaFramework
{
    public enum AudioEncoding
    {
        Unknown = 0,
        PcmFloat32,
        PcmFloat64,
        PcmInt16,
        PcmInt32,
        UnsignedInteger
    }
}
