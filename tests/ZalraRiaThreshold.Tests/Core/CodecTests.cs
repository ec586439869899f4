/*
 * Tests the binary codecs for paged portal lists and edit messages, the list version hash, the
 * pager that splits a list into size-capped pages, and PortalListAssembly, which requests pages in
 * order and rebuilds the list. The list tests pass requests and replies through their byte form
 * the way they would travel between peers.
 */
namespace ThresholdTests.Core;

using static Make;
using E = ZalraRia.Threshold.Access.PortalEditCodec;
using L = ZalraRia.Threshold.Portals.PortalListCodec;

public class CodecTests
{
    /// <summary>
    /// Every field varies with i: the prefab alternates, the mode cycles through i % 3, multiples
    /// of 7 are hubs, and odd entries allow all items.
    /// </summary>
    private static PortalEntry Full(int i) => new(new PortalId(-i, (uint)i), i % 2 == 0 ? "portal_wood" : "portal_stone", "Tag " + i,
        new MapPoint(i * 1.5f, -i, i * 0.25f), (AccessMode)(i % 3), i * 1000L, i % 7 == 0 ? "Hub " + i : "", i % 2 == 1, i * 3f);

    private static PortalListPage Page(long version, int page, int pages, params PortalEntry[] entries) => new(version, page, pages, entries);

    private static byte[] Bytes(PortalListPage page) => L.EncodeReply(page);

    private static void Bad(Action read) => Assert.Throws<FormatException>(read);

    [Fact]
    public void A_paged_list_round_trips_into_the_assembly()
    {
        var list = Enumerable.Range(1, 300).Select(Full).ToList();
        long version = PortalListVersion.Of(list);
        var pages = PortalListPager.Split(list, 2000);
        var assembly = new PortalListAssembly();
        // On each round the assembly asks for the next page with no version held yet. Accept is
        // true only on the last page.
        for (int i = 0; i < pages.Count; i++)
        {
            PortalListRequest ask = L.DecodeRequest(L.EncodeRequest(assembly.Next()));
            Assert.Equal((0L, i), (ask.Held, ask.Page));
            byte[] bytes = Bytes(Page(version, ask.Page, pages.Count, pages[ask.Page].ToArray()));
            Assert.True(bytes.Length <= 2000);
            Assert.Equal(i == pages.Count - 1, assembly.Accept(L.DecodeReply(bytes)));
        }
        // After assembly the held version equals the sender's version, and hashing the rebuilt
        // list gives the same value, so order and fields survive.
        Assert.Equal((true, version, 1), (pages.Count > 5, assembly.Held, assembly.Generation));
        Assert.Equal(version, PortalListVersion.Of(assembly.Portals));
    }

    [Fact]
    public void Version_covers_every_field()
    {
        var p = Full(7);
        // Only the last float changes, from 21 to 22, and the version still changes.
        var turned = new PortalEntry(p.Id, p.Prefab, p.Tag, p.Position, p.Mode, p.Owner, p.HubName, p.AllowsAllItems, 22f);
        Assert.NotEqual(PortalListVersion.Of(new[] { p }), PortalListVersion.Of(new[] { turned }));
    }

    [Fact]
    public void Unchanged_reply()
    {
        var assembly = new PortalListAssembly();
        assembly.Accept(Page(9, 0, 1, Portal("A")));
        // An unchanged reply for the held version 9 returns false and keeps the list.
        PortalListPage unchanged = L.DecodeReply(Bytes(PortalListPage.Unchanged(9)));
        Assert.False(assembly.Accept(unchanged));
        Assert.Equal((true, 1), (unchanged.IsUnchanged, assembly.Portals.Count));
        assembly.Accept(Page(10, 0, 2, Portal("B")));
        // Version 10 is part-way through, so an unchanged reply restarts the request at page 0.
        assembly.Accept(PortalListPage.Unchanged(10));
        Assert.Equal(0, assembly.Next().Page);
    }

    [Fact]
    public void Stray_pages_are_ignored_or_restart()
    {
        var assembly = new PortalListAssembly();
        assembly.Accept(Page(4, 0, 3, Portal("A")));
        // An out-of-order page with the same version is ignored, and page 1 is still the next
        // request.
        Assert.False(assembly.Accept(Page(4, 2, 3, Portal("C"))));
        Assert.Equal(1, assembly.Next().Page);
        // A page with a new version discards the partial list and restarts from page 0.
        assembly.Accept(Page(5, 1, 3, Portal("B")));
        Assert.Equal((0, 0), (assembly.Next().Page, assembly.Portals.Count));
    }

    [Fact]
    public void Reset_asks_for_the_whole_list_again()
    {
        var assembly = new PortalListAssembly();
        assembly.Accept(Page(4, 0, 1, Portal("A")));
        assembly.Reset();
        // Reset drops the held version and the portals and raises Generation from 1 to 2.
        Assert.Equal((0L, 0, 2), (assembly.Next().Held, assembly.Portals.Count, assembly.Generation));
    }

    [Fact]
    public void Pages_close_at_the_entry_cap()
    {
        var many = Enumerable.Range(0, 5000).Select(i => Portal(id: (uint)i + 1)).ToList();
        // Even with an unlimited byte budget, a page closes at 4096 entries, so 5000 entries give
        // 4096 and 904. An empty list still yields one empty page.
        Assert.Equal(new[] { 4096, 904 }, PortalListPager.Split(many, int.MaxValue).Select(p => p.Count));
        Assert.Empty(Assert.Single(PortalListPager.Split(Array.Empty<PortalEntry>(), 100)));
    }

    [Fact]
    public void An_oversized_portal_or_too_many_pages_is_refused()
    {
        Assert.Throws<ArgumentException>(() => PortalListPager.Split(new[] { Full(1) }, 40));
        var many = Enumerable.Range(0, 300).Select(i => Portal(id: (uint)i + 1)).ToList();
        // A page sized for exactly one entry would need 300 pages, which is more than MaxPages
        // allows.
        Assert.Throws<InvalidOperationException>(() => PortalListPager.Split(many, L.PageHeaderSize + L.EntrySize(many[0])));
    }

    [Fact]
    public void Long_text_is_clipped_to_256_bytes_whole_characters()
    {
        // Each emoji is 4 UTF-8 bytes and 2 UTF-16 chars. "a" plus 63 emoji is 253 bytes, and a
        // 64th would make 257, so 127 chars remain and no surrogate pair is split.
        string tag = "a" + string.Concat(Enumerable.Repeat("\U0001F600", 100));
        Assert.Equal(tag[..127], L.DecodeReply(Bytes(Page(1, 0, 1, Portal(tag)))).Entries[0].Tag);
    }

    [Fact]
    public void An_unknown_mode_reads_as_public()
        => Assert.Equal((AccessMode.Public, AccessMode.Admin, AccessMode.Public), (PortalFields.Mode(9), PortalFields.Mode(2), PortalFields.Mode(PortalFields.NoMode)));

    [Fact]
    public void Malformed_list_messages_are_refused()
    {
        byte[] good = Bytes(Page(1, 0, 1, Portal("T")));
        Bad(() => L.DecodeReply(null));
        Bad(() => L.DecodeReply(good.Append((byte)0).ToArray()));
        Bad(() => L.DecodeReply(good[..^1]));
        Bad(() => L.DecodeReply(new byte[] { 3 }));
        byte[] flag = (byte[])good.Clone();
        // The byte five from the end is set to 2, a value the decoder refuses.
        flag[^5] = 2;
        Bad(() => L.DecodeReply(flag));
        byte[] pages = (byte[])good.Clone();
        // The page count is written at offset 13 as one over MaxPages.
        BitConverter.GetBytes(L.MaxPages + 1).CopyTo(pages, 13);
        Bad(() => L.DecodeReply(pages));
        // A request for page index MaxPages encodes but is refused on decoding.
        Bad(() => L.DecodeRequest(L.EncodeRequest(new PortalListRequest(1, L.MaxPages))));
    }

    [Fact]
    public void Edit_request_round_trips()
    {
        var id = new PortalId(-3, 4000000000);
        PortalEdit back = E.DecodeRequest(E.EncodeRequest(PortalEdit.SetTag(id, " Dock\n", "ø" + new string('x', 70))));
        // The tag comes back trimmed in the HubName field. The author is cut to "ø" plus 63 x's,
        // 64 characters.
        Assert.Equal((PortalEditKind.SetTag, id, "Dock", "ø" + new string('x', 63)), (back.Kind, back.Portal, back.HubName, back.Author));
    }

    [Fact]
    public void Malformed_edit_requests_are_refused()
    {
        byte[] good = E.EncodeRequest(PortalEdit.SetHub(new PortalId(1, 2), "Hub"));
        // Setting byte 1 to 4 or byte 0 to 1 makes the request unreadable.
        Bad(() => E.DecodeRequest(good.Select((b, i) => i == 1 ? (byte)4 : b).ToArray()));
        Bad(() => E.DecodeRequest(good.Select((b, i) => i == 0 ? (byte)1 : b).ToArray()));
    }

    [Fact]
    public void Edit_reply_round_trips()
    {
        byte[] bytes = E.EncodeReply(new EditReply(EditRefusal.LimitReached, 3));
        // The refusal is one byte (LimitReached is 7), followed by the argument as a little-endian
        // 4-byte int. A refusal byte of 12 is refused.
        Assert.Equal(new byte[] { 7, 3, 0, 0, 0 }, bytes);
        EditReply back = E.DecodeReply(bytes);
        Assert.Equal((EditRefusal.LimitReached, 3), (back.Refusal, back.Argument));
        Bad(() => E.DecodeReply(new byte[] { 12, 0, 0, 0, 0 }));
    }
}
