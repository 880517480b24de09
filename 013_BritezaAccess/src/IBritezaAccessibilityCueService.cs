/*
 * One call that stops accessibility cues that are playing.
 */
namespace Briteza.Access
{
    public interface IBritezaAccessibilityCueService
    {
        void StopAccessibilityCues();
    }
}
