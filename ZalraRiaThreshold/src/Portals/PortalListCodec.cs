/*
 * Carries the portal list as byte pages between a side that holds the list and one that fetches
 * it. PortalListPager cuts a list into pages that stay within a byte budget and MaxEntriesPerPage.
 * Each page becomes a PortalListPage and is written by PortalListCodec; a short Unchanged reply
 * stands in for a page when the versions match. On the fetching side, PortalListAssembly.Next
 * builds each request, decoded replies go to Accept, and the held list is swapped only after the
 * last page of one version. Decoding turns truncated, oversized, malformed or trailing input into
 * FormatException.
 */
namespace ZalraRia.Threshold.Portals;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZalraRia.Threshold.Access;

/// <summary>A client's request for one page of the portal list.</summary>
public readonly struct PortalListRequest
{
    /// <summary>
    /// No range check here; DecodeRequest rejects a page below 0 or at or above MaxPages.
    /// </summary>
    public PortalListRequest(long held, int page)
    {
        Held = held;
        Page = page;
    }

    /// <summary>The version of the list the client already holds.</summary>
    public long Held { get; }

    /// <summary>
    /// Zero-based, as PortalListPage requires page to be below pages.
    /// </summary>
    public int Page { get; }
}

/// <summary>
/// One page of the portal list, or word that the list the client holds is unchanged.
/// </summary>
public sealed class PortalListPage
{
    /// <summary>
    /// A list always has at least one page, and a single empty page (page 0 of 1, no entries) is
    /// allowed.
    /// </summary>
    public PortalListPage(long version, int page, int pages, IReadOnlyList<PortalEntry> entries)
    {
        if (pages < 1 || page < 0 || page >= pages)
        {
            throw new ArgumentOutOfRangeException(nameof(page), "Page outside the list.");
        }

        Version = version;
        Page = page;
        Pages = pages;
        Entries = entries ?? throw new ArgumentNullException(nameof(entries));
    }

    /// <summary>
    /// The Unchanged form leaves Page and Pages at 0 and Entries empty, so readers check
    /// IsUnchanged before using them.
    /// </summary>
    private PortalListPage(long version)
    {
        Version = version;
        Entries = Array.Empty<PortalEntry>();
        IsUnchanged = true;
    }

    public static PortalListPage Unchanged(long version) => new PortalListPage(version);

    public long Version { get; }

    public int Page { get; }

    public int Pages { get; }

    public IReadOnlyList<PortalEntry> Entries { get; }

    public bool IsUnchanged { get; }
}

/// <summary>Reads and writes list requests and list pages as bytes.</summary>
public static class PortalListCodec
{
    /// <summary>The size one page is meant to stay within.</summary>
    public const int PageBudget = 57344;

    /// <summary>
    /// Enforced by the pager when splitting and by DecodeReply before it sizes the entry list.
    /// </summary>
    public const int MaxEntriesPerPage = 4096;

    /// <summary>The most pages a list may have.</summary>
    public const int MaxPages = 256;

    /// <summary>The most UTF-8 bytes one string may take.</summary>
    public const int MaxStringBytes = 256;

    /// <summary>
    /// RequestFormat and PageFormat share the value 1 but are read by separate decoders; the reply
    /// decoder tells a page from Unchanged by the leading byte, 1 or 2.
    /// </summary>
    private const byte RequestFormat = 1;
    private const byte PageFormat = 1;
    private const byte UnchangedFormat = 2;

    /// <summary>1 + 8 + 4 + 4 + 4: format, version, page, page count and entry count.</summary>
    public const int PageHeaderSize = 21;

    /// <summary>
    /// Writes 13 bytes: the format byte, the held version and the page, little-endian as
    /// BinaryWriter writes them.
    /// </summary>
    public static byte[] EncodeRequest(PortalListRequest request)
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(RequestFormat);
            writer.Write(request.Held);
            writer.Write(request.Page);
            writer.Flush();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// The real page count is not known here, so only the MaxPages bound applies; a page past the
    /// end of a shorter list passes this check.
    /// </summary>
    public static PortalListRequest DecodeRequest(byte[] bytes) => Read(bytes, reader =>
    {
        if (reader.ReadByte() != RequestFormat)
        {
            throw new FormatException("Unknown request format.");
        }

        long held = reader.ReadInt64();
        int page = reader.ReadInt32();
        if (page < 0 || page >= MaxPages)
        {
            throw new FormatException("Page out of range.");
        }

        return new PortalListRequest(held, page);
    });

    /// <summary>
    /// An Unchanged reply is 9 bytes, format 2 and the version; a full page is the 21-byte header
    /// followed by each entry as WriteEntry lays it out.
    /// </summary>
    public static byte[] EncodeReply(PortalListPage page)
    {
        if (page == null)
        {
            throw new ArgumentNullException(nameof(page));
        }

        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            if (page.IsUnchanged)
            {
                writer.Write(UnchangedFormat);
                writer.Write(page.Version);
            }
            else
            {
                writer.Write(PageFormat);
                writer.Write(page.Version);
                writer.Write(page.Page);
                writer.Write(page.Pages);
                writer.Write(page.Entries.Count);
                foreach (PortalEntry portal in page.Entries)
                {
                    WriteEntry(writer, portal);
                }
            }

            writer.Flush();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Pages is capped at MaxPages and count at MaxEntriesPerPage before the list is sized, so a
    /// large count in the input cannot size a huge list.
    /// </summary>
    public static PortalListPage DecodeReply(byte[] bytes) => Read(bytes, reader =>
    {
        byte format = reader.ReadByte();
        if (format == UnchangedFormat)
        {
            return PortalListPage.Unchanged(reader.ReadInt64());
        }

        if (format != PageFormat)
        {
            throw new FormatException("Unknown page format.");
        }

        long version = reader.ReadInt64();
        int page = reader.ReadInt32();
        int pages = reader.ReadInt32();
        if (pages < 1 || pages > MaxPages || page < 0 || page >= pages)
        {
            throw new FormatException("Page out of range.");
        }

        int count = reader.ReadInt32();
        if (count < 0 || count > MaxEntriesPerPage)
        {
            throw new FormatException("Entry count out of range.");
        }

        var entries = new List<PortalEntry>(count);
        for (int i = 0; i < count; i++)
        {
            entries.Add(ReadEntry(reader));
        }

        return new PortalListPage(version, page, pages, entries);
    });

    /// <summary>The number of bytes one portal takes on a page.</summary>
    public static int EntrySize(PortalEntry entry)
    {
        // Measured by writing into a scratch stream, so the size always matches WriteEntry,
        // clipped strings included. Example: prefab "portal_wood" with empty tag and hub gives
        // 8+4+13+2+12+1+8+2+1+4 = 55 bytes.
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            WriteEntry(writer, entry);
            writer.Flush();
            return (int)stream.Length;
        }
    }

    /// <summary>
    /// The field order must match ReadEntry exactly; the mode is narrowed to one byte and the flag
    /// is one byte, 0 or 1.
    /// </summary>
    private static void WriteEntry(BinaryWriter writer, PortalEntry entry)
    {
        writer.Write(entry.Id.User);
        writer.Write(entry.Id.Id);
        WriteString(writer, entry.Prefab);
        WriteString(writer, entry.Tag);
        writer.Write(entry.Position.X);
        writer.Write(entry.Position.Y);
        writer.Write(entry.Position.Z);
        writer.Write((byte)entry.Mode);
        writer.Write(entry.Owner);
        WriteString(writer, entry.HubName);
        writer.Write(entry.AllowsAllItems);
        writer.Write(entry.Yaw);
    }

    /// <summary>
    /// An undefined mode byte reads as Public rather than failing, and a NaN or infinite yaw
    /// becomes 0 in the constructor. A flag above 1, an empty prefab or a non-finite position fails
    /// the reply; a prefab of only spaces passes the length check but the constructor's
    /// ArgumentException becomes FormatException in Read.
    /// </summary>
    private static PortalEntry ReadEntry(BinaryReader reader)
    {
        long user = reader.ReadInt64();
        uint id = reader.ReadUInt32();
        string prefab = ReadString(reader);
        string tag = ReadString(reader);
        var position = new MapPoint(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        AccessMode mode = PortalFields.Mode(reader.ReadByte());
        long owner = reader.ReadInt64();
        string hub = ReadString(reader);
        byte allowsAll = reader.ReadByte();
        float yaw = reader.ReadSingle();
        if (allowsAll > 1)
        {
            throw new FormatException("Malformed flag.");
        }

        if (prefab.Length == 0 || !position.IsFinite)
        {
            throw new FormatException("Malformed portal.");
        }

        return new PortalEntry(new PortalId(user, id), prefab, tag, position, mode, owner, hub, allowsAll == 1, yaw);
    }

    private static void WriteString(BinaryWriter writer, string text)
    {
        // Null is written as an empty string, so a null field reads back as empty.
        string value = text ?? "";
        byte[] bytes = Utf8.GetBytes(value);

        // A string longer than the limit is clipped here rather than rejected whole, never
        // leaving half of a surrogate pair behind.
        while (bytes.Length > MaxStringBytes)
        {
            // Each pass drops one char, plus a high surrogate left dangling, then re-encodes; 100
            // three-byte characters (300 bytes) shrink to 85 characters, 255 bytes.
            value = value.Substring(0, value.Length - 1);
            if (value.Length > 0 && char.IsHighSurrogate(value[value.Length - 1]))
            {
                value = value.Substring(0, value.Length - 1);
            }

            bytes = Utf8.GetBytes(value);
        }

        // The two-byte prefix never exceeds MaxStringBytes after clipping, matching the limit
        // ReadString enforces.
        writer.Write((ushort)bytes.Length);
        writer.Write(bytes);
    }

    private static string ReadString(BinaryReader reader)
    {
        // Checked before reading, so a prefix up to 65535 never pulls in more than 256 bytes.
        int length = reader.ReadUInt16();
        if (length > MaxStringBytes)
        {
            throw new FormatException("String too long.");
        }

        // ReadBytes returns fewer bytes at the end of the stream instead of throwing, hence the
        // length comparison.
        byte[] bytes = reader.ReadBytes(length);
        if (bytes.Length != length)
        {
            throw new FormatException("Truncated string.");
        }

        try
        {
            // Utf8 throws on invalid bytes, raising DecoderFallbackException, an
            // ArgumentException, instead of yielding replacement characters.
            return Utf8.GetString(bytes);
        }
        catch (ArgumentException ex)
        {
            throw new FormatException("Malformed text.", ex);
        }
    }

    /// <summary>
    /// No byte-order mark; invalid input throws both when encoding and when decoding.
    /// </summary>
    private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);

    /// <summary>
    /// Every decode runs through here, so callers see only FormatException for any bad input.
    /// </summary>
    private static T Read<T>(byte[] bytes, Func<BinaryReader, T> read)
    {
        if (bytes == null)
        {
            throw new FormatException("No bytes.");
        }

        try
        {
            using var stream = new MemoryStream(bytes, false);
            using var reader = new BinaryReader(stream);
            T value = read(reader);
            // A valid message followed by extra bytes is rejected rather than accepted with the
            // extra ignored.
            if (stream.Position != stream.Length)
            {
                throw new FormatException("Trailing bytes.");
            }

            return value;
        }
        catch (EndOfStreamException ex)
        {
            throw new FormatException("Truncated.", ex);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new FormatException("Out of range.", ex);
        }
        catch (ArgumentException ex)
        {
            throw new FormatException("Malformed.", ex);
        }
    }
}

/// <summary>
/// Splits a portal list into pages that each stay within a byte budget and the entry cap.
/// </summary>
public static class PortalListPager
{
    /// <summary>
    /// Greedy: entries keep their order, and a new page starts when the next entry would pass the
    /// budget or the page already holds MaxEntriesPerPage. With budget 100 and 55-byte entries,
    /// 21+55=76 fits but a second makes 131, so each page holds one.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<PortalEntry>> Split(IReadOnlyList<PortalEntry> portals, int budget)
    {
        if (portals == null)
        {
            throw new ArgumentNullException(nameof(portals));
        }

        var pages = new List<IReadOnlyList<PortalEntry>>();
        var page = new List<PortalEntry>();
        // The header is counted so the budget bounds the whole encoded page.
        int size = PortalListCodec.PageHeaderSize;

        foreach (PortalEntry portal in portals)
        {
            int entrySize = PortalListCodec.EntrySize(portal);

            // A portal that cannot fit even on a page of its own cannot be listed at all.
            if (PortalListCodec.PageHeaderSize + entrySize > budget)
            {
                throw new ArgumentException("One portal exceeds the page budget.", nameof(budget));
            }

            // A page is closed before it would outgrow the budget or the entry cap, never while empty.
            if (page.Count > 0 && (size + entrySize > budget || page.Count >= PortalListCodec.MaxEntriesPerPage))
            {
                pages.Add(page);
                page = new List<PortalEntry>();
                size = PortalListCodec.PageHeaderSize;
            }

            page.Add(portal);
            size += entrySize;
        }

        // Added even when empty, so an empty list yields one page with no entries, which
        // PortalListPage accepts as page 0 of 1.
        pages.Add(page);
        // Matches the page count that DecodeReply accepts.
        if (pages.Count > PortalListCodec.MaxPages)
        {
            throw new InvalidOperationException("The portal list exceeds " + PortalListCodec.MaxPages + " pages.");
        }

        return pages;
    }
}

/// <summary>Collects a list across its pages and keeps the list already held until a complete new one has arrived.</summary>
public sealed class PortalListAssembly
{
    /// <summary>
    /// Holds the pages of the walk in progress, for collectingVersion, while portals keeps the last
    /// complete list.
    /// </summary>
    private readonly List<PortalEntry> collecting = new List<PortalEntry>();
    private long collectingVersion;
    /// <summary>
    /// Both the page Next asks for and, after page 0, the only page Accept will append.
    /// </summary>
    private int nextPage;
    private IReadOnlyList<PortalEntry> portals = Array.Empty<PortalEntry>();

    public long Held { get; private set; }

    public IReadOnlyList<PortalEntry> Portals => portals;

    /// <summary>Changes whenever the held list is replaced or reset.</summary>
    public int Generation { get; private set; }

    /// <summary>
    /// Sends the held version so the other side can answer Unchanged.
    /// </summary>
    public PortalListRequest Next() => new PortalListRequest(Held, nextPage);

    /// <summary>True only when a complete list is held.</summary>
    public bool Accept(PortalListPage page)
    {
        if (page == null)
        {
            throw new ArgumentNullException(nameof(page));
        }

        if (page.IsUnchanged)
        {
            // Unchanged from a version other than the one held, so the walk is discarded.
            if (page.Version != Held)
            {
                Restart();
            }

            return false;
        }

        // Page 0 always starts a new walk, discarding anything gathered so far.
        if (page.Page == 0)
        {
            collecting.Clear();
            collectingVersion = page.Version;
            nextPage = 0;
        }
        else if (page.Version != collectingVersion || page.Page != nextPage)
        {
            // A page of another version abandons the walk; an out of order page is ignored.
            if (page.Version != collectingVersion)
            {
                Restart();
            }

            return false;
        }

        // For a 3-page list pages 0, 1 and 2 are appended; after page 2 nextPage is 3, equal to
        // Pages, so the list is complete.
        collecting.AddRange(page.Entries);
        nextPage = page.Page + 1;
        if (nextPage < page.Pages)
        {
            return false;
        }

        // ToArray copies, so clearing collecting in Restart leaves the held list intact.
        portals = collecting.ToArray();
        Held = page.Version;
        Generation++;
        Restart();
        return true;
    }

    /// <summary>Forgets the held list and any walk in progress.</summary>
    public void Reset()
    {
        // Held returns to 0, so the next request asks for page 0 against version 0.
        Restart();
        portals = Array.Empty<PortalEntry>();
        Held = 0;
        Generation++;
    }

    private void Restart()
    {
        collecting.Clear();
        collectingVersion = 0;
        nextPage = 0;
    }
}

/// <summary>Which prefabs to list, empty meaning every portal.</summary>
public sealed class PrefabFilter
{
    /// <summary>
    /// Null means no filter; an empty input gives null rather than an empty set.
    /// </summary>
    private readonly HashSet<string> names;

    private PrefabFilter(HashSet<string> names)
    {
        this.names = names;
    }

    public bool IncludesEveryPortal => names == null;

    public IReadOnlyCollection<string> Names => names ?? (IReadOnlyCollection<string>)Array.Empty<string>();

    public static PrefabFilter Parse(string value)
    {
        // The normalized text is split on commas and names compare ordinally, so case must match.
        string normalized = Config.ThresholdSettings.NameList(value ?? "");
        return new PrefabFilter(normalized.Length == 0 ? null : new HashSet<string>(normalized.Split(','), StringComparer.Ordinal));
    }

    /// <summary>
    /// An empty or null prefab is never included, even with no filter.
    /// </summary>
    public bool Includes(string prefab) => !string.IsNullOrEmpty(prefab) && (names == null || names.Contains(prefab));

    /// <summary>The stock portal prefabs.</summary>
    public static readonly IReadOnlyList<string> PortalSelectorDefault = Array.AsReadOnly(new[] { "portal_wood", "portal_stone", "portal" });

    /// <summary>True when the value lists exactly the stock portals, in any order.</summary>
    public static bool IsPortalSelectorDefault(string value)
    {
        // Equal counts plus containing all three stock names means the set is exactly those three;
        // any fourth name fails the count.
        var filter = Parse(value);
        return !filter.IncludesEveryPortal && filter.Names.Count == PortalSelectorDefault.Count && PortalSelectorDefault.All(filter.Includes);
    }
}
