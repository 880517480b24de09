/*
 * Invalid is -1, Invisible 0 and PulsatingDot 1; the other names are aliases of these values.
 */
namespace Snap.Core.Common;

public enum StaticFeedbackType
{
    Invalid = -1,
    Invisible,
    PulsatingDot,
    Normal = PulsatingDot,
    Subtle = Invisible,
    None = Invalid,
}
