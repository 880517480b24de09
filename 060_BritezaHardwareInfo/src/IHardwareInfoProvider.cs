/*
 * Single-method contract for obtaining an IHardwareInfo; implementations decide how the
 * information is gathered.
 */
namespace Briteza.HardwareInfo {
    public interface IHardwareInfoProvider {
        IHardwareInfo GetHardwareInfo();
    }
}
