// Stand-in for SwiftKey's native prediction SDK: the native engine is not here, so the SDK it creates loads nothing.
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
