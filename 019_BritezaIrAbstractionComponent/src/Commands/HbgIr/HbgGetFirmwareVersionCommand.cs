/*
 * Reads the HBG firmware version with one request and one read. There is no retry. It activates
 * the chip, writes a command-8 frame, waits 20 ms, and then accepts only replies of 5 to 10 bytes.
 * Byte 1 decides the outcome: 136 returns bytes 3 and 4 as decimal numbers, 200 is a failure
 * reply, and anything else counts as a bad format.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities.HbgIr;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgGetFirmwareVersionCommand : IGetFirmwareVersionCommand
    {
        private const int WaitBeforeReadTime = 20;

        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandFactory _commandFactory;

        public HbgGetFirmwareVersionCommand(ISerialPortWrapper serialPortWrapper, ICommandFactory commandFactory)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
        }

        public async Task<string> Execute()
        {
            await _commandFactory.CreateActivateChipCommand().Execute();
            byte[] command = HbgCommandFrameCreator.CreateCommandFrame(8);
            await _serialPortWrapper.Write(command);
            await Task.Delay(WaitBeforeReadTime);
            return await ReadResult();
        }

        private async Task<string> ReadResult()
        {
            byte[] result = await _serialPortWrapper.Read();
            // The byte indexing below reads up to index 4, so replies must be at least 5 bytes
            // long.
            if (result.Length < 5)
            {
                throw new UnexpectedReadDataException("HbgGetFirmwareVersionCommand did not read >= 5 bytes.");
            }

            if (result.Length > 10)
            {
                throw new UnexpectedReadDataException("HbgGetFirmwareVersionCommand did not read <= 10 bytes.");
            }

            if (result[1] == 136)
            {
                // Example: bytes 3 and 4 equal to 2 and 15 give the result "2 15".
                string firmwareVersion1 = Convert.ToInt32(result[3]).ToString();
                string firmwareVersion2 = Convert.ToInt32(result[4]).ToString();
                return firmwareVersion1 + " " + firmwareVersion2;
            }

            // Reported separately so the message shows that the device replied but refused.
            if (result[1] == 200)
            {
                throw new UnexpectedReadDataException("HbgGetFirmwareVersionCommand received a failed response.");
            }

            throw new UnexpectedReadDataException("HbgGetFirmwareVersionCommand received data, but in an unexpected format.");
        }
    }
}
