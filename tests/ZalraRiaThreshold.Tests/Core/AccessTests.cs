/*
 * Checks the portal access rules: who may travel to a portal, who may set or cycle its access
 * mode, and how PortalEdits.Decide turns an edit plus a snapshot of the world into either a
 * refusal or a list of writes. The Decide helper builds the EditFacts for each case, and the
 * assertions read back the refusal, its argument and the individual writes.
 */
namespace ThresholdTests.Core;

using static Make;
using static ZalraRia.Threshold.Access.AccessMode;

public class AccessTests
{
    /// <summary>
    /// Player is viewer 5 without admin rights and Boss is viewer 7 with them. Most tests below use
    /// owner 5 for "mine" and owner 6 for "someone else's".
    /// </summary>
    private static readonly AccessViewer Player = new(5, false), Boss = new(7, true);

    /// <summary>
    /// The defaults give an acting player 5, modes on, hub editing open to anyone, one hub allowed
    /// and no recorded creator. The target is appended to the world so a lookup by id can find it
    /// among the other portals.
    /// </summary>
    private static EditOutcome Decide(PortalEdit edit, PortalEntry target, long actor = 5, bool modes = true,
        HubEditing editing = HubEditing.Anyone, int maxHubs = 1, long creator = 0, params PortalEntry[] world)
        => PortalEdits.Decide(edit, new EditFacts(target, world.Append(target).ToArray(), actor, false, creator, modes, editing, maxHubs));

    /// <summary>
    /// Owner 0 makes the viewer id 0, and any other owner makes it 5. So owner 5 is the viewer's
    /// own portal and owner 6 is someone else's. The last row shows that with modes off even an
    /// Admin-mode portal can be targeted by a non-admin.
    /// </summary>
    [Theory]
    [InlineData(Admin, 0L, true, true, true)]
    [InlineData(Public, 6L, false, true, true)]
    [InlineData(Private, 5L, false, true, true)]
    [InlineData(Private, 0L, false, true, false)]
    [InlineData(Admin, 5L, false, true, false)]
    [InlineData(Admin, 6L, false, false, true)]
    public void Who_may_travel_to_a_portal(AccessMode mode, long owner, bool admin, bool modes, bool may)
        => Assert.Equal(may, PortalAccessRules.MayTarget(mode, owner, new AccessViewer(owner == 0 ? 0 : 5, admin), modes));

    /// <summary>
    /// Players alternate Public and Private. Admins go Private, then Admin, then Public. Admin mode
    /// always returns to Public, whoever cycles it.
    /// </summary>
    [Theory]
    [InlineData(Public, false, Private)]
    [InlineData(Private, false, Public)]
    [InlineData(Private, true, Admin)]
    [InlineData(Admin, true, Public)]
    [InlineData(Admin, false, Public)]
    public void Modes_cycle_with_admin_for_admins_only(AccessMode from, bool admin, AccessMode to)
        => Assert.Equal(to, PortalAccessRules.NextMode(from, admin ? Boss : Player));

    /// <summary>
    /// Only an admin may set Admin mode. The undefined value 9 is refused even for an admin.
    /// </summary>
    [Fact]
    public void Who_may_set_a_mode()
        => Assert.Equal((false, true, false), (PortalAccessRules.MaySet(Admin, Player), PortalAccessRules.MaySet(Admin, Boss), PortalAccessRules.MaySet((AccessMode)9, Boss)));

    /// <summary>
    /// The viewer is always 5. An unowned or own private portal may be cycled. An admin may cycle
    /// someone else's public portal but not their private one.
    /// </summary>
    [Theory]
    [InlineData(Private, 0L, false, true)]
    [InlineData(Private, 5L, false, true)]
    [InlineData(Public, 6L, true, true)]
    [InlineData(Private, 6L, true, false)]
    [InlineData(Public, 6L, false, false)]
    public void Who_may_change_a_mode(AccessMode mode, long owner, bool admin, bool may)
        => Assert.Equal(may, PortalAccessRules.MayCycle(mode, owner, new AccessViewer(5, admin)));

    [Fact]
    public void Unknown_portal_or_player_is_refused()
    {
        var p = Portal("P");
        // A null target and a target whose id differs from the edit's id both count as an unknown
        // portal. Actor 0 counts as an unknown player.
        Assert.Equal(EditRefusal.UnknownPortal, Decide(PortalEdit.Cycle(p.Id), null).Refusal);
        Assert.Equal(EditRefusal.UnknownPortal, Decide(PortalEdit.Cycle(Portal().Id), p).Refusal);
        Assert.Equal(EditRefusal.UnknownPlayer, Decide(PortalEdit.Cycle(p.Id), p, actor: 0).Refusal);
    }

    [Fact]
    public void Cycle_refusals()
    {
        var theirs = Portal("P", mode: Private, owner: 6);
        // With modes off the cycle is refused even for the owner, actor 6.
        Assert.Equal(EditRefusal.ModesOff, Decide(PortalEdit.Cycle(theirs.Id), theirs, actor: 6, modes: false).Refusal);
        EditOutcome refused = Decide(PortalEdit.Cycle(theirs.Id), theirs);
        // A refusal carries no writes.
        Assert.Equal((EditRefusal.NotOwner, 0), (refused.Refusal, refused.Writes.Count));
    }

    [Fact]
    public void Cycle_stamps_owner_if_unowned()
    {
        var free = Portal("P");
        PortalWrite w = Assert.Single(Decide(PortalEdit.Cycle(free.Id), free).Writes);
        // Cycling an unowned public portal stamps the actor as owner. The hub stays null, meaning
        // it is not written.
        Assert.Equal((free.Id, (AccessMode?)Private, (long?)5L, (string)null), (w.Portal, w.Mode, w.Owner, w.Hub));
        var mine = Portal("P", mode: Private, owner: 5);
        // An owned private portal cycles back to Public and keeps its owner.
        w = Assert.Single(Decide(PortalEdit.Cycle(mine.Id), mine).Writes);
        Assert.Equal((Public, 5L), (w.Mode.Value, w.Owner.Value));
    }

    [Fact]
    public void Hub_edits_outside_the_editing_rule_are_refused()
    {
        var p = Portal();
        Assert.Equal(EditRefusal.NotAdmin, Decide(PortalEdit.SetHub(p.Id, "H"), p, editing: HubEditing.AdminOnly).Refusal);
        // With creator 6 and actor 5, the CreatorOrAdmin rule refuses the edit.
        Assert.Equal(EditRefusal.NotCreatorOrAdmin, Decide(PortalEdit.ClearHub(p.Id), p, editing: HubEditing.CreatorOrAdmin, creator: 6).Refusal);
    }

    [Fact]
    public void A_hub_past_the_limit_is_refused_with_the_limit()
    {
        var p = Portal();
        // Two hubs already exist and the limit is 2, so the refusal carries the limit as its
        // argument for the message text.
        EditOutcome o = Decide(PortalEdit.SetHub(p.Id, "New"), p, maxHubs: 2, world: new[] { Portal(hub: "A", x: 1), Portal(hub: "B", x: 2) });
        Assert.Equal((EditRefusal.LimitReached, 2, "refusal_limit_reached"), (o.Refusal, o.Argument, PortalEdits.TextKey(o.Refusal)));
        // A tagged portal with the same id as p cannot become a hub.
        Assert.Equal(EditRefusal.TaggedPortal, Decide(PortalEdit.SetHub(p.Id, "New"), Portal("T", id: p.Id.Id)).Refusal);
    }

    [Fact]
    public void With_one_hub_allowed_a_new_hub_clears_the_old()
    {
        var p = Portal();
        var old = Portal(hub: "Old", x: 1);
        // The name "  New\n" is trimmed to "New". Because only one hub is allowed, the old hub is
        // cleared with an empty name, written after the target.
        var writes = Decide(PortalEdit.SetHub(p.Id, "  New\n"), p, world: old).Writes;
        Assert.Equal(new[] { (p.Id, "New"), (old.Id, "") }, writes.Select(w => (w.Portal, w.Hub)));
    }

    [Fact]
    public void Clearing_writes_an_empty_hub_name_only_on_a_hub()
    {
        var hub = Portal(hub: "H");
        Assert.Equal("", Assert.Single(Decide(PortalEdit.ClearHub(hub.Id), hub).Writes).Hub);
        var plain = Portal();
        EditOutcome o = Decide(PortalEdit.ClearHub(plain.Id), plain);
        // Clearing a portal that is not a hub is allowed but writes nothing.
        Assert.Equal((true, 0), (o.Allowed, o.Writes.Count));
    }

    [Fact]
    public void Who_may_retag()
    {
        var theirs = Portal("P", mode: Private, owner: 6);
        // With modes on, someone else's private portal cannot be retagged.
        Assert.Equal(EditRefusal.TagLocked, Decide(PortalEdit.SetTag(theirs.Id, "X", "me"), theirs).Refusal);
        var open = Portal("P", owner: 6);
        PortalWrite w = Assert.Single(Decide(PortalEdit.SetTag(open.Id, "X", "me"), open).Writes);
        // A retag writes only the tag and its author and leaves the mode and hub untouched.
        Assert.Equal(("X", "me", (AccessMode?)null, (string)null), (w.Tag, w.TagAuthor, w.Mode, w.Hub));
        // With modes off, MayRetag allows even someone else's private portal.
        Assert.True(PortalEdits.MayRetag(Private, 6, Player, modesEnabled: false));
    }

    [Fact]
    public void New_portal_placement()
    {
        // No placement fields are written when modes are off or when the owner is 0.
        Assert.Null(PortalPlacement.Fields(Private, 5, modesEnabled: false));
        Assert.Null(PortalPlacement.Fields(Private, 0, true));
        PortalWrite priv = PortalPlacement.Fields(Private, 5, true), odd = PortalPlacement.Fields((AccessMode)9, 5, true);
        // The undefined mode 9 falls back to Public with no owner.
        Assert.Equal((Private, 5L, Public, (long?)null), (priv.Mode.Value, priv.Owner.Value, odd.Mode.Value, odd.Owner));
        // Applies is true for a stored NoMode value and false for 0.
        Assert.Equal((true, false), (PortalPlacement.Applies(true, PortalFields.NoMode), PortalPlacement.Applies(true, 0)));
    }
}
