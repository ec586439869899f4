using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace ZalraRia.Threshold.Access;

/// <summary>
/// The wire form of one edit request and of its reply.  The target travels as ids, never
/// positions: an id is exact where a position would round.
/// </summary>
public static class PortalEditCodec
{
    private const byte Format = 2;

    /// <summary>The longest author sent, in characters.</summary>
    private const int MaxAuthor = 64;

    private static readonly UTF8Encoding Utf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    internal static string Cut(string? text, int max)
    {
        var safe = text ?? string.Empty;
        // A cut through a surrogate pair drops its first half too, which the strict encoder would
        // refuse alone.
        return safe.Length <= max ? safe : safe.Substring(0, char.IsHighSurrogate(safe[max - 1]) ? max - 1 : max);
    }

    /// <remarks>
    /// The author is carried alongside the name so the host can write it with the tag.
    /// </remarks>
    public static byte[] EncodeRequest(PortalEdit edit)
    {
        using var buffer = new MemoryStream();
        using (var writer = new BinaryWriter(buffer, Encoding.UTF8, leaveOpen: true))
        {
            writer.Write(Format);
            writer.Write((byte)edit.Kind);
            writer.Write(edit.Portal.User);
            writer.Write(edit.Portal.Id);
            var name = Utf8.GetBytes(HubRules.NormalizeName(edit.HubName));
            writer.Write((byte)name.Length);
            writer.Write(name);
            var author = Utf8.GetBytes(Cut(edit.Author, MaxAuthor));
            writer.Write((byte)author.Length);
            writer.Write(author);
            writer.Flush();
            return buffer.ToArray();
        }
    }

    public static PortalEdit DecodeRequest(byte[]? bytes)
    {
        return Read(bytes, reader =>
        {
            if (reader.ReadByte() != Format)
            {
                throw new FormatException("Unknown edit format.");
            }

            var kind = reader.ReadByte();
            if (!Enum.IsDefined(typeof(PortalEditKind), (int)kind))
            {
                throw new FormatException("Unknown edit.");
            }

            var portal = new Portals.PortalId(reader.ReadInt64(), reader.ReadUInt32());
            var length = reader.ReadByte();
            var name = reader.ReadBytes(length);
            if (name.Length != length)
            {
                throw new FormatException("Truncated name.");
            }

            var authorLength = reader.ReadByte();
            var author = reader.ReadBytes(authorLength);
            if (author.Length != authorLength)
            {
                throw new FormatException("Truncated author.");
            }

            return PortalEdit.Of((PortalEditKind)kind, portal, Utf8.GetString(name), Utf8.GetString(author));
        });
    }

    /// <remarks>
    /// Fixed width: one byte for the refusal, then the argument as four little-endian bytes.
    /// </remarks>
    public static byte[] EncodeReply(EditReply reply)
    {
        var bytes = new byte[5];
        bytes[0] = (byte)reply.Refusal;
        BitConverter.GetBytes(reply.Argument).CopyTo(bytes, 1);
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes, 1, 4);
        }

        return bytes;
    }

    public static EditReply DecodeReply(byte[]? bytes)
    {
        return Read(bytes, reader =>
        {
            var refusal = reader.ReadByte();
            if (!Enum.IsDefined(typeof(EditRefusal), (int)refusal))
            {
                throw new FormatException("Unknown refusal.");
            }

            return new EditReply((EditRefusal)refusal, reader.ReadInt32());
        });
    }

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Both readers wrap a stream the MemoryStream constructor just opened; the using block disposes them.")]
    private static T Read<T>(byte[]? bytes, Func<BinaryReader, T> read)
    {
        if (bytes == null)
        {
            throw new FormatException("No bytes.");
        }

        try
        {
            using var buffer = new MemoryStream(bytes, writable: false);
            using var reader = new BinaryReader(buffer);
            var value = read(reader);
            if (buffer.Position != buffer.Length)
            {
                throw new FormatException("Trailing bytes.");
            }

            return value;
        }
        catch (EndOfStreamException ex)
        {
            throw new FormatException("Truncated.", ex);
        }
        catch (ArgumentException ex)
        {
            throw new FormatException("Malformed.", ex);
        }
    }
}
