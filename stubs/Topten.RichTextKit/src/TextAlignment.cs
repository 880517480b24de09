// Replacement of Topten.RichTextKit written for this build: how the lines of a text block are aligned.
namespace Topten.RichTextKit
{
    public enum TextAlignment
    {
        Auto,
        Left,
        Center,
        Right
    }
}
