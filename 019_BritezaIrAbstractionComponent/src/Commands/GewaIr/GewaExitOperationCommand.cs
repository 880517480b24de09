/*
 * Confirms a Gewa exit by polling the firmware version up to five times. Success means any result
 * containing ':'. Errors from each poll are swallowed, and running out of polls only logs a
 * warning. When the command comes from GewaCommandFactory, each poll itself retries up to five
 * times, so up to 25 requests can be written.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Logging;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaExitOperationCommand : IExitOperationCommand
    {
        private readonly ICommandFactory _commandFactory;
        private readonly ILogger _logger;

        public GewaExitOperationCommand(ICommandFactory commandFactory, ILogger logger)
        {
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
            _logger = logger;
        }

        public async Task Execute()
        {
            // Created once and reused for all polls.
            var firmwareVersionCommand = _commandFactory.CreateGetFirmwareVersionCommand();
            int i = 0;
            while (i < 5)
            {
                string firmwareVersionResult = null;
                try
                {
                    firmwareVersionResult = await firmwareVersionCommand.Execute();
                }
                catch
                {
                    // absorb exception
                }

                // A valid Gewa version reply has ':' at index 1, so a ':' anywhere counts as
                // confirmation here.
                if (firmwareVersionResult != null && firmwareVersionResult.Contains(":"))
                {
                    // success; break out of the loop
                    return;
                }

                firmwareVersionResult = null;
                i++;
            }

            _logger?.Warning("GewaExitOperationCommand: No exit command confirmation response received.");
        }
    }
}
