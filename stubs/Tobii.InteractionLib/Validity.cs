// Stand-in for the Tobii interaction library (device SDK): whether an eye was seen in a sample.
namespace Tobii.InteractionLib
{
    public enum Validity
    {
        Invalid,
        Valid
    }
}
