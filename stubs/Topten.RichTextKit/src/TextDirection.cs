// Replacement of Topten.RichTextKit written for this build: the direction a run of text is read in.
namespace Topten.RichTextKit
{
    public enum TextDirection
    {
        Auto,
        LTR,
        RTL
    }
}
