/*
 * Reads and writes length-prefixed frames on a stream: a 4-byte little-endian unsigned length,
 * followed by that many payload bytes. Both directions reject a length of zero or one above the
 * caller's maxLength. A clean end of stream before any header byte reads as null, which keeps a
 * closed peer apart from a frame cut short.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using App.Metadata;

namespace App.Serialization;

public static class FrameReader
{
    public const int ReadBufferSize = 65536;
    public const int MaxPayloadSize = 1048576;

    public static async Task<byte[]?> ReadFrameAsync(Stream stream, int maxLength, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(stream, StringResources.CachedString791());
        byte[] header = new byte[4];
        int read = await stream.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, cancellationToken).ConfigureAwait(false);
        // Zero bytes read means the stream ended between frames; a partial header throws on the
        // next line.
        if (read == 0) return null;
        if (read < header.Length) throw new EndOfStreamException(StringResources.CachedString792());
        uint length = BinaryPrimitives.ReadUInt32LittleEndian(header);
        // A bad length throws before the body is allocated, so a header can never make the reader
        // allocate more than maxLength bytes.
        if (length < 1 || length > (uint)maxLength) throw new InvalidDataException(StringResources.CachedString793());
        byte[] body = new byte[(int)length];
        await stream.ReadExactlyAsync(body, cancellationToken).ConfigureAwait(false);
        return body;
    }

    public static async Task WriteFrameAsync(Stream stream, ReadOnlyMemory<byte> payload, int maxLength, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(stream, StringResources.CachedString791());
        if (payload.Length < 1 || payload.Length > maxLength) throw new InvalidDataException(StringResources.CachedString793());
        // Header and payload share one buffer, so the frame goes out in a single write. For
        // example, a 300-byte payload gives header bytes 2C 01 00 00 and a 304-byte frame.
        byte[] frame = new byte[checked(4 + payload.Length)];
        try
        {
            BinaryPrimitives.WriteUInt32LittleEndian(frame, checked((uint)payload.Length));
            payload.CopyTo(frame.AsMemory(4));
            await stream.WriteAsync(frame, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // This runs even when the write fails, and it wipes the copied payload from the frame
            // buffer.
            CryptographicOperations.ZeroMemory(frame);
        }
    }
}
