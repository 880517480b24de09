/*
 * Names the dictionary styles that a Charity value can take.
 */
namespace Charity
{
    public enum DictionaryStyleEnum
    {
        Default,
        None,
        Word
    }
}
