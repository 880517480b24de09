// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
namespace Interop.SpeechLib
{
    public interface SpObjectToken
    {
        string Id { get; }

        ISpeechDataKey DataKey { get; }

        void SetId(string id, string categoryId, bool createIfNotExist);
    }
}
