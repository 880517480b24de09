/*
 * Tests IR framing against a fake port whose scripted chip turns each written frame into queued
 * replies. MicroChip plays a BRITEZA-Micro device that reads the command out of a byte-swapped
 * frame. The handler test sends a Pronto code through IrHandler, then checks the frame written and
 * the firmware text read back. The other tests call the HBG and Micro frame builders, the HBG and
 * Gewa firmware commands, the Pronto-to-HBG converter and the HBG checksum validator directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands.GewaIr;
using Briteza.IrAbstractionComponent.Commands.HbgIr;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.IrHandler;
using Briteza.IrAbstractionComponent.SignalLookup;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;
using Briteza.IrAbstractionComponent.Utilities.HbgIr;
using Xunit;

namespace Program.Tests.Ir
{
    /// <summary>
    /// The frames the IR component writes to the chip and the replies it reads back.
    /// </summary>
    public class IrCommandFramingTests
    {
        /// <summary>
        /// A BRITEZA-Micro chip: answers the firmware query (command 3) and acknowledges a sent signal
        /// (command 1) twice. Other chips' frames get no answer.
        /// </summary>
        private static IEnumerable<byte[]> MicroChip(byte[] frame)
        {
            // Micro words go out low byte first. So frame[0] is the low length byte and frame[2]
            // the low command byte, while frame[1] and frame[3] must be zero high bytes.
            if (frame.Length < 4 || frame[1] != 0x00 || frame[3] != 0x00)
                return new byte[0][];
            if (frame[2] == 0x03)
            {
                // The 16 characters give 32 bytes, so the length byte is 34: the text plus the
                // command word 3. SwapWords then turns every word low byte first.
                var text = Encoding.BigEndianUnicode.GetBytes("BritezaMicro_1.2");
                var header = new byte[] { 0x00, (byte)(text.Length + 2), 0x00, 0x03 };
                return new[] { FakeIrChipPort.SwapWords(header.Concat(text).ToArray()) };
            }
            if (frame[2] == 0x01)
            {
                // Length word 2 and word 6 are swapped to 02 00 06 00 and queued twice, so two
                // Reads after one send each return it.
                var ack = FakeIrChipPort.SwapWords(0x00, 0x02, 0x00, 0x06);
                return new[] { ack, ack };
            }
            return new byte[0][];
        }

        private static IrHandler NewHandler(FakeIrChipPort port) =>
            new IrHandler(port, new InlineInvokeHelper(), new NoSignalLibrary(), null);

        [Fact]
        public async Task SendSignalFindsTheChipAndWritesTheProntoCodeInAFrame()
        {
            var port = new FakeIrChipPort(MicroChip);
            var handler = NewHandler(port);

            await handler.SendSignal("0000 006D 0001 0000 0010 0020");

            // Length word 16, command 1, word 1, then the Pronto words; every word byte-swapped.
            var expected = new byte[]
            {
                0x10, 0x00, 0x01, 0x00, 0x01, 0x00,
                0x00, 0x00, 0x6D, 0x00, 0x01, 0x00, 0x00, 0x00, 0x10, 0x00, 0x20, 0x00
            };
            // The length 16 counts the command word, word 1 and the six Pronto words (12 bytes).
            // Contains accepts this frame among any other frames the handler writes.
            Assert.Contains(port.Writes, w => w.SequenceEqual(expected));
            Assert.Equal("BritezaMicro_1.2", await handler.GetFirmwareVersion());
        }

        [Fact]
        public void FramesCarryStartLengthChecksumAndEnd()
        {
            // HBG: start 0x16, command, data length, data, checksum of all before it, end 0x08.
            Assert.Equal(new byte[] { 0x16, 0x08, 0x00, 0x1E, 0x08 }, HbgCommandFrameCreator.CreateCommandFrame(8));
            // The checksums trace as 0x16+0x08+0x00 = 0x1E and 0x16+0x07+0x02+0x01+0x02 = 0x22. An
            // empty data part still carries its length byte 0x00.
            Assert.Equal(new byte[] { 0x16, 0x07, 0x02, 0x01, 0x02, 0x22, 0x08 }, HbgCommandFrameCreator.CreateCommandFrame(7, new byte[] { 0x01, 0x02 }));
            // BRITEZA-Micro: length word, command word (and word 1 before data), each word swapped.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x03, 0x00 }, BritezaMicroCommandFrameCreator.CreateCommandFrame(3));
            // Length 6 counts the command word, word 1 and two data bytes. The data words are
            // swapped too, so AA BB goes out as BB AA.
            Assert.Equal(new byte[] { 0x06, 0x00, 0x01, 0x00, 0x01, 0x00, 0xBB, 0xAA },
                BritezaMicroCommandFrameCreator.CreateCommandFrame(1, new byte[] { 0xAA, 0xBB }));
            // Odd signal text cannot be turned into bytes.
            Assert.Throws<SignalFormatException>(() => SignalUtilities.HexToBinary("0000 006"));
        }

        [Theory]
        [InlineData(new byte[] { 0x16, 0x88, 0x00, 0x02, 0x0F }, "2 15")]
        [InlineData(new byte[] { 0x16, 0xC8, 0x00, 0x00, 0x00 }, null)]
        [InlineData(new byte[] { 0x16, 0x88, 0x00, 0x02 }, null)]
        [InlineData(new byte[] { 0x16, 0x88, 0x00, 0x02, 0x0F, 0, 0, 0, 0, 0, 0 }, null)]
        public async Task HbgFirmwareReplyIsReadOnlyWhenWellFormed(byte[] reply, string expected)
        {
            // Answers only a five-byte frame with command byte 0x08, the shape
            // CreateCommandFrame(8) produces above.
            var port = new FakeIrChipPort(frame => frame.Length == 5 && frame[1] == 0x08 ? new[] { reply } : new byte[0][]);
            var command = new HbgCommandFactory(port).CreateGetFirmwareVersionCommand();

            // A well-formed reply yields its two data bytes in decimal, 0x02 and 0x0F as "2 15".
            // Command byte 0xC8, a missing byte or trailing bytes each raise
            // UnexpectedReadDataException.
            if (expected == null)
                await Assert.ThrowsAsync<UnexpectedReadDataException>(() => command.Execute());
            else
                Assert.Equal(expected, await command.Execute());
        }

        [Fact]
        public async Task GewaFirmwareReplyIsReadWithoutItsLineEnd()
        {
            var port = new FakeIrChipPort(frame => new[] { Encoding.ASCII.GetBytes("0:2.4l\r\n") });

            Assert.Equal("0:2.4l", await new GewaCommandFactory(port, null).CreateGetFirmwareVersionCommand().Execute());
        }

        [Fact]
        public void HbgLevelOf128TakesTwoBytes()
        {
            // Pronto 79 scales to 128 HBG units, 16 to 26.
            var hbg = SignalConversionUtilities.FromProntoSignalStringToHbgBytes("0000 006D 0001 0000 004F 0010");

            // 79 scales to 128, written as the two bytes 0x80 0x80, while 26 fits in the single
            // byte 0x1A.
            Assert.Equal(new byte[] { 0x80, 0x80, 0x1A }, hbg.Skip(4).Take(3).ToArray());
        }

        [Theory]
        [InlineData(new byte[] { 0x16, 0x06, 0x07, 1, 2, 3, 4, 5, 6, 7, 0x3F, 0x08 }, true)]
        [InlineData(new byte[] { 0x16, 0x06, 0x07, 1, 2, 3, 4, 5, 6, 7, 0x40, 0x08 }, false)]
        [InlineData(new byte[] { 0x16, 0x06, 0x07, 1, 2, 3, 4, 5, 6, 7, 0x3F, 0x09 }, false)]
        [InlineData(new byte[] { 0x16, 0x06, 0x06, 1, 2, 3, 4, 5, 6, 0x37, 0x08 }, false)]
        public void HbgLearnedSignalNeedsItsChecksumAndEnd(byte[] learned, bool valid)
        {
            // In the first case, 0x16+0x06+0x07 plus 1 through 7 sums to 0x3F and the frame ends
            // in 0x08. The next two cases change only the checksum or the end byte.
            Assert.Equal(valid, HbgLearnedSignalCheckSumValidator.ValidateLearnedSignalCheckSum(learned.ToList()));
        }

        /// <summary>
        /// Runs each callback at once on the calling thread; the generic form drops the function's
        /// result.
        /// </summary>
        private sealed class InlineInvokeHelper : IInvokeHelper
        {
            public Task Initialize() => Task.CompletedTask;

            public Task InvokeIfRequired(Action action)
            {
                action();
                return Task.CompletedTask;
            }

            public Task InvokeIfRequired<T>(Func<T> func)
            {
                func();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Every query throws NotSupportedException, while Close and Dispose do nothing.
        /// </summary>
        private sealed class NoSignalLibrary : IIrSqliteNetConnection
        {
            public List<T> Query<T>(string query, params object[] args) where T : new() => throw new NotSupportedException();

            public T FindWithQuery<T>(string query, params object[] args) where T : new() => throw new NotSupportedException();

            public T ExecuteScalar<T>(string query, params object[] args) => throw new NotSupportedException();

            public void Close()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
