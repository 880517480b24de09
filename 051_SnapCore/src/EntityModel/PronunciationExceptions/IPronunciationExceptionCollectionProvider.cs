namespace Snap.Core.EntityModel.PronunciationExceptions
{
    /// <summary>
    /// Gives the pronunciation exceptions kept for a group (a voice, or the speech of a language).
    /// </summary>
    public interface IPronunciationExceptionCollectionProvider
    {
        PronunciationExceptionCollection GetPronunciationExceptionCollection(PronunciationGroup forGroup);
    }
}
