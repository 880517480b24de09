// Replacement for SwiftKey's native prediction SDK: the entry point that makes the SDK.
namespace Briteza.Prediction.SwiftKey.Native
{
    public static class NativeSdkFactory
    {
        public static ISwiftKeySdk CreateNativeSwiftkeySdk()
        {
            return new NativeSwiftKeySdk();
        }
    }
}
