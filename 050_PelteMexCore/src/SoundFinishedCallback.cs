/*
 * Passed to ISoundManager as the callback run when a sound or speech finishes.
 */
namespace PelteMex.Core
{
	public delegate void SoundFinishedCallback();
}
