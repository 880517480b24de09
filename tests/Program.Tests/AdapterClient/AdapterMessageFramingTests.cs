/*
 * Writes AdapterMessage frames to a memory stream with ToBorrowedBytes and reads them back with
 * both FromStream and FromStreamAsync, through a stream that hands over only a few bytes per read.
 * A reader must keep reading until a frame is whole and must stop at the frame's end, so the next
 * frame stays intact. A bad length, or a stream that ends early, must throw.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Snap.Windows.Adapter.Contracts;
using Xunit;

namespace Program.Tests.AdapterClient
{
    /// <summary>
    /// The length-prefixed framing of AdapterMessage, read the way the server (FromStream) and the
    /// client (FromStreamAsync) read the pipe.
    /// </summary>
    public class AdapterMessageFramingTests
    {
        /// <summary>
        /// In the blocking case FromStream runs, and may throw, inside this call before any task
        /// exists; the ThrowsAsync lambda in the throwing test still passes that exception on.
        /// </summary>
        private static Task<AdapterMessage> Read(Stream stream, bool async) =>
            async ? AdapterMessage.FromStreamAsync(stream) : Task.FromResult(AdapterMessage.FromStream(stream));

        /// <summary>
        /// One byte per read splits every prefix; three bytes split prefix and body across reads;
        /// 4096 lets a single read return more than one frame if the reader asks for that much.
        /// </summary>
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 1)]
        [InlineData(false, 3)]
        [InlineData(true, 3)]
        [InlineData(true, 4096)]
        public async Task MessagesSentBackToBack_ComeOutWholeAndInOrder_HoweverThePipeSplitsThem(bool async, int bytesPerRead)
        {
            var request = AdapterMessage.CreateRequest("Tts_Speak", new[] { "hello", "world" });
            var reply = AdapterMessage.CreateResponse(request.RequestId, error: "busy");
            var wire = new MemoryStream();
            foreach (var message in new[] { request, reply })
            {
                // Only the first Length bytes of Buffer are the message, so only those are
                // written.
                using var bytes = message.ToBorrowedBytes();
                wire.Write(bytes.Buffer, 0, bytes.Length);
            }
            wire.Position = 0;
            var pipe = new TrickleStream(wire, bytesPerRead);

            var first = await Read(pipe, async);
            var second = await Read(pipe, async);

            Assert.Equal((MessageType.Request, "Tts_Speak"), (first.Type, first.Method));
            Assert.Equal(new[] { "hello", "world" }, first.GetData<string[]>());
            Assert.Equal((MessageType.Response, request.RequestId, false, "busy"), (second.Type, second.RequestId, second.Success, second.Error));
            // Both reads together consumed the wire exactly, with nothing left over.
            Assert.Equal(wire.Length, wire.Position);
        }

        /// <summary>
        /// Four 255 bytes read as a signed 32-bit length of -1; 10, 0, 0, 0 announces ten bytes but
        /// only one follows; 10, 0 ends inside the prefix itself.
        /// </summary>
        [Theory]
        [InlineData(false, new byte[] { 255, 255, 255, 255 }, typeof(InvalidDataException))]
        [InlineData(true, new byte[] { 255, 255, 255, 255 }, typeof(InvalidDataException))]
        [InlineData(false, new byte[] { 10, 0, 0, 0, (byte)'{' }, typeof(EndOfStreamException))]
        [InlineData(true, new byte[] { 10, 0, 0, 0, (byte)'{' }, typeof(EndOfStreamException))]
        [InlineData(true, new byte[] { 10, 0 }, typeof(EndOfStreamException))]
        public async Task NegativeLengthOrAStreamEndingMidMessage_Throws(bool async, byte[] wire, Type expected)
        {
            await Assert.ThrowsAsync(expected, () => Read(new MemoryStream(wire), async));
        }

        /// <summary>
        /// A pipe that hands over at most a few bytes per read.
        /// </summary>
        private sealed class TrickleStream : Stream
        {
            private readonly Stream _inner;
            private readonly int _max;

            public TrickleStream(Stream inner, int max)
            {
                _inner = inner;
                _max = max;
            }

            /// <summary>
            /// Caps each request at _max, so one call never returns more than that many bytes.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, Math.Min(count, _max));

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
                _inner.ReadAsync(buffer, offset, Math.Min(count, _max), cancellationToken);

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            /// <summary>
            /// Length and Position are unavailable, so a reader can find the end only by reading.
            /// </summary>
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
