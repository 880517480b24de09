namespace Snap.Core.EntityModel.PronunciationExceptions.Replacement
{
    /// <summary>
    /// What produced the text a pronunciation replacement works on: standard speech, or single
    /// characters spoken as typed (which are treated differently), an action, a caption or the
    /// user's input.
    /// </summary>
    public enum PronunciationReplacementOrigination
    {
        Standard,
        Character,
        Action,
        Caption,
        UserInput
    }
}
