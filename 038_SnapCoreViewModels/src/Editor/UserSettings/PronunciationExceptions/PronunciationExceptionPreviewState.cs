/*
 * Tracks whether a pronunciation exception preview is stopped or currently playing.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;

public enum PronunciationExceptionPreviewState
{
	Stopped,
	Playing
}
