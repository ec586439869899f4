/*
 * Decides one portal edit on the host from an EditFacts snapshot and returns a refusal or the list
 * of writes to apply. Portal and actor are validated first. After that, each edit kind runs its
 * own checks: mode cycling through PortalAccessRules, hub changes through HubRules, and retagging
 * through MayRetag. Refusals never carry writes. When a hub is set, the writes also clear any hubs
 * the plan displaces. Hub refusals are converted to edit refusals by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Access;

/// <summary>
/// The host-side decision for one edit.  Pure: the same facts always give the same outcome.
/// </summary>
public static class PortalEdits
{
    public static EditOutcome Decide(PortalEdit edit, EditFacts facts)
    {
        if (facts == null) { throw new ArgumentNullException(nameof(facts)); }

        var none = Array.Empty<PortalWrite>();
        var target = facts.Target;
        // Guards against facts gathered for a different portal than the one the edit names.
        if (target == null || !target.Id.Equals(edit.Portal))
        {
            return Refuse(EditRefusal.UnknownPortal);
        }

        if (facts.ActorId == 0L)
        {
            return Refuse(EditRefusal.UnknownPlayer);
        }

        // Builds the viewer once for the mode-cycle and tag rules. Hub rules build their own
        // HubEditor.
        var viewer = new AccessViewer(facts.ActorId, facts.ActorIsAdmin);

        switch (edit.Kind)
        {
            case PortalEditKind.CycleMode:
                if (!facts.AccessModesEnabled)
                {
                    return Refuse(EditRefusal.ModesOff);
                }

                if (!PortalAccessRules.MayCycle(target.Mode, target.Owner, viewer))
                {
                    return Refuse(EditRefusal.NotOwner);
                }

                var next = PortalAccessRules.NextMode(target.Mode, viewer);
                // Cycling can itself be allowed while the next mode is not. That case is refused
                // too, rather than skipping ahead.
                if (!PortalAccessRules.MaySet(next, viewer))
                {
                    return Refuse(EditRefusal.NotOwner);
                }

                // An unowned portal (Owner 0) becomes the actor's: cycled by actor 42, the write
                // records owner 42. An existing owner is kept.
                var owner = target.Owner != 0L ? target.Owner : facts.ActorId;
                return new EditOutcome(EditRefusal.None, 0,
                    new[] { new PortalWrite(target.Id, next, owner, null) });

            case PortalEditKind.SetHub:
                var hubEdit = HubRules.MayEdit(facts.HubEditing, facts.Creator,
                    new HubEditor(facts.ActorId, facts.ActorIsAdmin));
                if (hubEdit != HubRefusal.None)
                {
                    return Refuse(Map(hubEdit));
                }

                // Every current hub becomes a slot keyed by position, which gives the plan the
                // full set to check limits and names against.
                var existing = facts.World
                    .Where(p => p.IsHub)
                    .Select(p => new HubSlot(PortalKey.Of(p.Position), p.HubName))
                    .ToList();
                var name = HubRules.NormalizeName(edit.HubName);
                // The target is planned under the normalized name. Its tag state lets the plan
                // refuse TaggedPortal.
                var plan = HubRules.PlanSet(existing,
                    new HubSlot(PortalKey.Of(target.Position), name), facts.MaxHubs, target.IsTagged);
                if (plan.Refusal != HubRefusal.None)
                {
                    return new EditOutcome(Map(plan.Refusal),
                        plan.Refusal == HubRefusal.LimitReached ? ThresholdSettings.Hubs.MaxHubs.Normalize(facts.MaxHubs) : 0,
                        none);
                }

                // Setting a hub demotes every hub standing on a key the plan clears.
                var writes = new List<PortalWrite>
                {
                    new PortalWrite(target.Id, null, null, name),
                };
                foreach (var key in plan.Clear)
                {
                    // More than one hub may stand on the same key, so each match gets its own
                    // clearing write. An empty name clears a hub, while null would leave it alone.
                    foreach (var hub in facts.World.Where(p => p.IsHub && PortalKey.Of(p.Position) == key))
                    {
                        writes.Add(new PortalWrite(hub.Id, null, null, string.Empty));
                    }
                }

                return new EditOutcome(EditRefusal.None, 0, writes);

            case PortalEditKind.ClearHub:
                var clearEdit = HubRules.MayEdit(facts.HubEditing, facts.Creator,
                    new HubEditor(facts.ActorId, facts.ActorIsAdmin));
                if (clearEdit != HubRefusal.None)
                {
                    return Refuse(Map(clearEdit));
                }

                return new EditOutcome(EditRefusal.None, 0,
                    target.IsHub ? new[] { new PortalWrite(target.Id, null, null, string.Empty) } : none);

            case PortalEditKind.SetTag:
                if (!MayRetag(target.Mode, target.Owner, viewer, facts.AccessModesEnabled))
                {
                    return Refuse(EditRefusal.TagLocked);
                }

                return new EditOutcome(EditRefusal.None, 0,
                    new[] { new PortalWrite(target.Id, null, null, null, edit.HubName, edit.Author) });

            default:
                // Any kind not handled above is reported as an unknown portal.
                return Refuse(EditRefusal.UnknownPortal);
        }
    }

    /// <summary>
    /// A portal whose effective mode is public may be retagged by anybody; otherwise only by its
    /// owner or an admin.
    /// </summary>
    public static bool MayRetag(AccessMode mode, long owner, AccessViewer viewer, bool modesEnabled)
    {
        if (PortalAccessRules.EffectiveMode(mode, modesEnabled) == AccessMode.Public)
        {
            return true;
        }

        // An owner of zero never matches, so an unowned portal that is not public can be retagged
        // only by an admin.
        return viewer.IsAdmin || (owner != 0L && owner == viewer.PlayerId);
    }

    public static string TextKey(EditRefusal refusal)
    {
        return Localization.ThresholdTextKeys.Refusal(refusal);
    }

    private static EditOutcome Refuse(EditRefusal refusal)
    {
        return new EditOutcome(refusal, 0, Array.Empty<PortalWrite>());
    }

    private static EditRefusal Map(HubRefusal refusal)
    {
        // Matching by name is needed because the numbers differ: HubRefusal.LimitReached is 3 but
        // EditRefusal.LimitReached is 7. A name with no match becomes NotAdmin.
        return Enum.TryParse<EditRefusal>(refusal.ToString(), ignoreCase: false, out var result)
            ? result
            : EditRefusal.NotAdmin;
    }
}
