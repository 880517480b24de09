/*
 * Public contract for reading the firmware version and updating the firmware.
 */
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Firmware
{
    public interface IFirmwareHandler
    {
        Task<string> GetFirmwareVersion();

        Task UpdateFirmware();
    }
}
