using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Program.Tests.Ir
{
    /// <summary>
    /// Test fake: a serial port on COM3 whose chip answers each write with the replies the test
    /// gives it. Records every write; each Read returns the next reply, or nothing.
    /// </summary>
    internal sealed class FakeIrChipPort : ISerialPortWrapper
    {
        private readonly Func<byte[], IEnumerable<byte[]>> _chip;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private bool _open;

        public FakeIrChipPort(Func<byte[], IEnumerable<byte[]>> chip)
        {
            _chip = chip;
        }

        public List<byte[]> Writes { get; } = new List<byte[]>();

        public Task<List<int>> QueryAvailablePorts() => Task.FromResult(new List<int> { 3 });

        public Task<bool> GetIsPortOpen() => Task.FromResult(_open);

        public Task OpenPort(int portNumber, int baudRate)
        {
            _open = true;
            return Task.CompletedTask;
        }

        public Task ClosePort()
        {
            _open = false;
            return Task.CompletedTask;
        }

        public Task<byte[]> Read() => Task.FromResult(_replies.Count > 0 ? _replies.Dequeue() : new byte[0]);

        public Task Write(byte[] data)
        {
            Writes.Add(data);
            foreach (var reply in _chip(data))
            {
                _replies.Enqueue(reply);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Swaps the bytes of every 16-bit word, as the BRITEZA-Micro chip sends them.
        /// </summary>
        public static byte[] SwapWords(params byte[] bytes)
        {
            var swapped = bytes.ToArray();
            for (var i = 0; i + 1 < swapped.Length; i += 2)
            {
                (swapped[i], swapped[i + 1]) = (swapped[i + 1], swapped[i]);
            }
            return swapped;
        }

        public void Dispose()
        {
        }
    }
}
