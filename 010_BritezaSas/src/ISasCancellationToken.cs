/*
 * Handle returned from a playback request so the caller can cancel it.
 */
namespace Briteza.Sas
{
    public interface ISasCancellationToken
    {
        void Cancel();
    }
}
