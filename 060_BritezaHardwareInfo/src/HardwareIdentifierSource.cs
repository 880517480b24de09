/*
 * Kinds of source a hardware identifier can come from, each with an explicit numeric value.
 */
namespace Briteza.HardwareInfo {
    public enum HardwareIdentifierSource {
        SerialNumber = 0,
        SoftwareIdentifier = 1,
        WmiMobo = 2,
        ExternalTouch = 3,
    }
}
