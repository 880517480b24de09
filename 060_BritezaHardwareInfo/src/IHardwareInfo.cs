/*
 * Read-only view of a device's hardware type together with its identifier and that identifier's
 * source.
 */
namespace Briteza.HardwareInfo {
    public interface IHardwareInfo {
        HardwareType HardwareType { get; }
        HardwareIdentifier HardwareIdentifier { get; }
    }
}
