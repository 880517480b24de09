/*
 * Asynchronous serial port abstraction used by the commands. It lists ports, reports open state,
 * opens and closes a port, and reads or writes raw bytes. It is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.SerialPortWrapper
{
    public interface ISerialPortWrapper:IDisposable
    {
        Task<List<int>> QueryAvailablePorts();
        Task<bool> GetIsPortOpen();
        Task OpenPort(int portNumber, int baudRate);
        Task ClosePort();
        Task<byte[]> Read();
        Task Write(byte[] data);
    }
}
