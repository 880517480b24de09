/*
 * Wraps a System.IO.Ports SerialPort behind ISerialPortWrapper, running each operation
 * synchronously and returning an already-completed task. Ports are handled by number:
 * QueryAvailablePorts takes the trailing digits of the system port names, and OpenPort rebuilds
 * the name as "COM" plus that number. OpenPort sets 8 data bits, one stop bit, no parity and
 * 5-second timeouts before opening. Exceptions from open, close, read and write are rethrown as
 * PortClosedOrUnavailableException carrying the last successfully opened port number. One
 * SerialPort instance is reused across every open and close.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Net.SerialPortWrapper
{
    public sealed class NetSerialPortWrapper : ISerialPortWrapper
    {
        /// <summary>
        /// Applied to both ReadTimeout and WriteTimeout when a port is opened.
        /// </summary>
        private const int ReadWriteTimeoutMs = 5000;

        private readonly SerialPort _serialPort;
        /// <summary>
        /// Assigned only after Open succeeds, so later error messages report the last port that
        /// actually opened.
        /// </summary>
        private int _portNumber;
        private readonly ILogger _logger;

        public NetSerialPortWrapper(ILogger logger)
        {
            _serialPort = new SerialPort();
            _serialPort.ErrorReceived += OnError;
            _logger = logger;
        }

        public Task<List<int>> QueryAvailablePorts()
        {
            var availablePorts = new List<int>();
            foreach (var availablePort in SerialPort.GetPortNames())
            {
                if (string.IsNullOrEmpty(availablePort))
                {
                    continue;
                }

                // Scans backwards over trailing digits: for "COM12", digitStart goes from 5 to 3
                // and the substring "12" parses to 12.
                var digitStart = availablePort.Length;
                while (digitStart > 0 && char.IsDigit(availablePort[digitStart - 1]))
                {
                    digitStart--;
                }

                // Names with no trailing digits are skipped, and TryParse also rejects digit runs
                // too long to fit in an int.
                if (digitStart == availablePort.Length || !int.TryParse(availablePort.Substring(digitStart), out var portNumber))
                {
                    continue;
                }

                availablePorts.Add(portNumber);
            }

            return Task.FromResult(availablePorts);
        }

        /// <summary>
        /// The logger may be null; any exception while reading IsOpen is logged and reported as
        /// false.
        /// </summary>
        public Task<bool> GetIsPortOpen()
        {
            var isPortOpen = false;
            try
            {
                isPortOpen = _serialPort.IsOpen;
            }
            catch (Exception e)
            {
                _logger?.Error(e);
            }

            return Task.FromResult(isPortOpen);
        }

        public Task OpenPort(int portNumber, int baudRate)
        {
            var portName = $"COM{portNumber}";

            // Reopening the port that is already open does nothing, so the method can be called
            // repeatedly for the same port.
            if (_serialPort.IsOpen && portName.Equals(_serialPort.PortName))
            {
                return TaskUtilities.CompletedTask();
            }

            try
            {
                _serialPort.BaudRate = baudRate;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Parity = Parity.None;
                _serialPort.PortName = portName;
                _serialPort.ReadTimeout = ReadWriteTimeoutMs;
                _serialPort.WriteTimeout = ReadWriteTimeoutMs;

                _serialPort.Open();
                // Recorded only after Open returns, so a failed open leaves the previous number in
                // place.
                _portNumber = portNumber;

                return TaskUtilities.CompletedTask();
            }
            catch (Exception exception)
            {
                throw new PortClosedOrUnavailableException(portNumber, $"Unable to open port {portName}.", exception);
            }
        }

        public Task ClosePort()
        {
            // Closing a port that is not open is a no-op rather than an error.
            if (!_serialPort.IsOpen)
            {
                return TaskUtilities.CompletedTask();
            }

            try
            {
                _serialPort.Close();

                return TaskUtilities.CompletedTask();
            }
            catch (Exception exception)
            {
                throw new PortClosedOrUnavailableException(_portNumber, $"Unable to close port {_serialPort.PortName}.", exception);
            }
        }

        public Task<byte[]> Read()
        {
            try
            {
                // Reads only what is already buffered, so the returned array's length matches
                // BytesToRead at that moment.
                var bytesToRead = _serialPort.BytesToRead;
                var rxBytes = new byte[bytesToRead];
                _serialPort.Read(rxBytes, 0, bytesToRead);
                return Task.FromResult(rxBytes);
            }
            catch (Exception exception)
            {
                throw new PortClosedOrUnavailableException(_portNumber, $"Unable to read from port {_serialPort.PortName}.", exception);
            }
        }

        public Task Write(byte[] data)
        {
            // Checked up front, so this exception has no inner exception, unlike the failures
            // caught below.
            if (!_serialPort.IsOpen)
            {
                throw new PortClosedOrUnavailableException(_portNumber, "Unable to open port for writing.");
            }

            try
            {
                _serialPort.Write(data, 0, data.Length);

                return TaskUtilities.CompletedTask();
            }
            catch (Exception exception)
            {
                throw new PortClosedOrUnavailableException(_portNumber, $"Failed to write to open port. Data being written: {data}", exception);
            }
        }

        public void Dispose()
        {
            // The managed SerialPort is released here; GC.SuppressFinalize follows the standard
            // dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _serialPort.Dispose();
            }
        }

        private static void OnError(object sender, SerialErrorReceivedEventArgs e)
        {
        }
    }
}
