/*
 * Lists six intent kinds, valued 0 to 5 from Question through Word.
 */
namespace Snap.Core.ContentGeneration.Impl
{
    public enum IntentType
    {
        Question,
        Comment,
        Positive,
        Negative,
        Personal,
        Word
    }
}
