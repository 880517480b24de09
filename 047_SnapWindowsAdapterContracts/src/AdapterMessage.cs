/*
 * Frames adapter messages on a stream as a 4-byte length followed by that many bytes of UTF-8 JSON
 * for one AdapterMessage. The Create helpers build requests, responses and events, storing any
 * payload as JSON text in Data, which GetData parses back. ToBorrowedBytes writes a frame into a
 * pooled Borrow. FromStream and FromStreamAsync read a frame back through ReadExactly and
 * ReadLength.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Windows.Adapter.Contracts
{
    /// <summary>
    /// Rents an array of at least Length items from the shared pool, and the array may be longer
    /// than asked for. Dispose returns it, so dispose a Borrow once and stop using Buffer
    /// afterwards.
    /// </summary>
    public readonly struct Borrow<T> : IDisposable
    {
        public Borrow(int length)
        {
            Length = length;
            Buffer = System.Buffers.ArrayPool<T>.Shared.Rent(length);
        }

        public int Length { get; }
        public T[] Buffer { get; }
        public Span<T> Span => Buffer.AsSpan().Slice(0, Length);

        public void Dispose()
        {
            // Contents are not cleared, so the next renter may see old bytes.
            System.Buffers.ArrayPool<T>.Shared.Return(Buffer, false);
        }
    }

    public sealed class AdapterMessage
    {
        // AdapterMessage
        public MessageType Type { get; set; }
        public string Method { get; set; }
        /// <summary>
        /// Holds the payload already serialized to JSON text, so it travels as a string inside the
        /// outer message JSON.
        /// </summary>
        public string Data { get; set; }
        public Guid RequestId { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }

        // Helpers
        public static AdapterMessage CreateRequest(string method, object data = null)
        {
            return new AdapterMessage
            {
                Type = MessageType.Request,
                Method = method,
                Data = data != null ? JsonSerializer.Serialize(data) : null,
                RequestId = Guid.NewGuid(),
                Success = true
            };
        }

        /// <summary>
        /// Success is true only when error is null. Method stays null, and requestId ties the
        /// response to its request.
        /// </summary>
        public static AdapterMessage CreateResponse(Guid requestId, object data = null, string error = null)
        {
            return new AdapterMessage
            {
                Type = MessageType.Response,
                RequestId = requestId,
                Data = data != null ? JsonSerializer.Serialize(data) : null,
                Success = error == null,
                Error = error
            };
        }

        public static AdapterMessage CreateEvent(string method, object data = null)
        {
            return new AdapterMessage
            {
                Type = MessageType.Event,
                Method = method,
                Data = data != null ? JsonSerializer.Serialize(data) : null,
                RequestId = Guid.NewGuid(),
                Success = true
            };
        }

        /// <summary>
        /// Retrieves typed data from a Message object
        /// </summary>
        public T GetData<T>()
        {
            // Null or empty Data gives default(T), such as null or zero.
            if (string.IsNullOrEmpty(Data))
            {
                return default;
            }
            return JsonSerializer.Deserialize<T>(Data);
        }


        /// <summary>
        /// The caller must dispose the result and send only Span, since Buffer may be longer.
        /// Example: a 300-byte JSON body gives Length 304, starting with the bytes 2C 01 00 00.
        /// </summary>
        public unsafe Borrow<byte> ToBorrowedBytes()
        {
            var dataBytes = JsonSerializer.SerializeToUtf8Bytes(this);
            var messageLength = dataBytes.Length;

            // Uses the int's own memory bytes as the prefix. On a little-endian machine that is
            // low byte first, the order IntFromSpan reads.
            var lengthAsSpan = new Span<byte>(Unsafe.AsPointer(ref messageLength), 4);

            var messageBytes = new Borrow<byte>(lengthAsSpan.Length + messageLength);
            lengthAsSpan.CopyTo(messageBytes.Span);
            dataBytes.CopyTo(messageBytes.Span.Slice(4));

            return messageBytes;
        }

        public static AdapterMessage FromStream(Stream stream)
        {
            using var header = new Borrow<byte>(4);
            ReadExactly(stream, header.Buffer, 0, header.Length);

            var length = ReadLength(header.Span);
            using var data = new Borrow<byte>(length);
            ReadExactly(stream, data.Buffer, 0, length);

            // Parsed before the using ends, because a returned buffer may be handed to another
            // renter and overwritten.
            return JsonSerializer.Deserialize<AdapterMessage>(data.Span);
        }

        /// <summary>
        /// Uses the same framing as FromStream. Each read gets cancellationToken and resumes
        /// without the captured context.
        /// </summary>
        public static async Task<AdapterMessage> FromStreamAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            using (var header = new Borrow<byte>(4))
            {
                await ReadExactlyAsync(stream, header.Buffer, 0, header.Length, cancellationToken).ConfigureAwait(false);

                var length = ReadLength(header.Span);
                using (var data = new Borrow<byte>(length))
                {
                    await ReadExactlyAsync(stream, data.Buffer, 0, length, cancellationToken).ConfigureAwait(false);
                    return JsonSerializer.Deserialize<AdapterMessage>(data.Span);
                }
            }
        }


        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until count bytes arrive. A
        /// zero read means the stream ended; it throws EndOfStreamException rather than parsing a
        /// partial frame.
        /// </summary>
        private static int ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            var totalRead = 0;
            while (totalRead < count)
            {
                int read = stream.Read(buffer, offset + totalRead, count - totalRead);

                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                totalRead += read;
            }
            return totalRead;
        }

        private static async Task<int> ReadExactlyAsync(Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var totalRead = 0;
            while (totalRead < count)
            {
                int read = await stream.ReadAsync(buffer, offset + totalRead, count - totalRead, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                totalRead += read;
            }
            return totalRead;
        }

        private static int ReadLength(ReadOnlySpan<byte> bytes)
        {
            var length = IntFromSpan(bytes);
            if (length < 0)
            {
                throw new InvalidDataException("Invalid message length.");
            }
            return length;
        }

        /// <summary>
        /// Decodes little-endian, so 2C 01 00 00 gives 300. A last byte of 0x80 or more sets the
        /// sign bit, so the value is negative and ReadLength throws InvalidDataException.
        /// </summary>
        private static int IntFromSpan(ReadOnlySpan<byte> bytes)
        {
            return
                bytes[0] |
                bytes[1] << 8 |
                bytes[2] << 16 |
                bytes[3] << 24;
        }



    }

    /// <summary>
    /// No explicit values, so Request, Response and Event are 0, 1 and 2. Inserting a member
    /// renumbers those after it.
    /// </summary>
    public enum MessageType
    {
        Request,
        Response,
        Event
    }
}
