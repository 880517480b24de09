/*
 * Picks which of a button's two sounds is meant: message or cue.
 */
namespace Snap.Core.EntityModel
{
    public enum ButtonAudioType
    {
        Message,
        AudioCue
    }
}
