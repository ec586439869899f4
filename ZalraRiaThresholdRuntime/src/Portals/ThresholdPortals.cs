/*
 * Supplies the portal list to the picker. The server reads portal ZDOs directly, and clients fetch
 * the server's list page by page through a registered request operation. On the server the list is
 * rebuilt at most about once a second unless forced, versioned by its contents and split into
 * pages; Answer serves those pages, or an Unchanged reply when the client already holds the
 * version. On clients, Tick drives one request at a time, feeds replies into the assembly and lets
 * the schedule pace further asks, while Current and Revision pick the source by server role.
 * Initialize must run before requests can be answered, and a new session generation wipes all
 * cached state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Travel;

namespace ZalraRia.Threshold.Runtime.Portals
{
    public static class ThresholdPortals
    {
        /// <summary>
        /// Hashes of the custom ZDO keys, computed once.
        /// </summary>
        private static readonly int ModeHash = PortalFields.ModeKey.GetStableHashCode();
        private static readonly int OwnerHash = PortalFields.OwnerKey.GetStableHashCode();
        private static readonly int HubHash = PortalFields.HubKey.GetStableHashCode();

        public const string OperationId = "cyribex.threshold.portals";
        private static readonly PortalListAssembly assembly = new PortalListAssembly();
        /// <summary>
        /// Maps a prefab hash to its name and allow-all-items flag; null entries remember prefabs
        /// that have no TeleportWorld.
        /// </summary>
        private static readonly Dictionary<int, (string Prefab, bool AllowAll)?> prefabs =
            new Dictionary<int, (string, bool)?>();
        private static IDisposable operation;
        private static Task<OperationResult<PortalListPage>> pending;
        /// <summary>
        /// Starts at -1; on Tick, any other generation triggers a reset.
        /// </summary>
        private static long session = -1;
        private static readonly PortalAskSchedule schedule = new PortalAskSchedule();
        private static IReadOnlyList<PortalEntry> local = Array.Empty<PortalEntry>();
        private static IReadOnlyList<IReadOnlyList<PortalEntry>> localPages =
            Array.Empty<IReadOnlyList<PortalEntry>>();
        private static long localVersion;
        /// <summary>
        /// Negative infinity lets the first rebuild skip the one-second throttle.
        /// </summary>
        private static float localBuiltAt = float.NegativeInfinity;
        private static ZDOMan localFrom;
        private const float RebuildSeconds = 1f;

        public static void Initialize(ProductRegistration registration)
        {
            operation = ZalraRia.Cyribex.Crucible.Plugin.Services.Operations.Register(
                registration,
                new OperationDescriptor(OperationId, new Version(1, 0)),
                new Codec(),
                Answer);
        }

        /// <summary>
        /// Clients get whatever the assembly has gathered so far, which may lag the server until
        /// more pages arrive.
        /// </summary>
        public static IReadOnlyList<PortalEntry> Current
        {
            get
            {
                var znet = ZNet.instance;
                if (znet != null && znet.IsServer())
                {
                    RebuildLocal(false);
                    return local;
                }
                return assembly.Portals;
            }
        }

        public static long Revision
        {
            get
            {
                var znet = ZNet.instance;
                return znet != null && znet.IsServer() ? localVersion : assembly.Generation;
            }
        }

        /// <summary>
        /// On the server this rebuilds even inside the throttle window; clients only register a
        /// request with the schedule.
        /// </summary>
        public static void RefreshNow()
        {
            var znet = ZNet.instance;
            if (znet != null && znet.IsServer())
                RebuildLocal(true);
            else
                schedule.Request();
        }

        /// <summary>Keep the local list warm. Session-gated.</summary>
        public static void Tick(bool active)
        {
            // A changed session generation wipes the cache even when inactive or on the server.
            if (ZalraRia.Cyribex.Crucible.Plugin.Session.Generation != session)
            {
                session = ZalraRia.Cyribex.Crucible.Plugin.Session.Generation;
                ResetSession();
            }
            var znet = ZNet.instance;
            // Fetching runs only on clients with a local player; the server reads its own ZDOs.
            if (!active || znet == null || znet.IsServer() || Player.m_localPlayer == null)
                return;
            if (pending != null)
            {
                // Only one request is ever in flight; an unfinished one stops Tick before the
                // schedule is consulted.
                if (!pending.IsCompleted)
                    return;
                var done = pending;
                pending = null;
                // Faulted, rejected or empty replies are dropped, and the schedule decides when to
                // ask again.
                if (done.Status == TaskStatus.RanToCompletion
                    && done.Result.State == OperationState.Completed
                    && done.Result.Reply != null)
                {
                    // Another ask is requested only when Accept returns false, the reply is not
                    // marked unchanged, and the next request targets a page after the first.
                    var wantsMore = !(assembly.Accept(done.Result.Reply) || done.Result.Reply.IsUnchanged)
                        && assembly.Next().Page > 0;
                    if (wantsMore)
                        schedule.Request();
                }
            }
            var now = UnityEngine.Time.realtimeSinceStartupAsDouble;
            if (!schedule.Due(now, ThresholdTravel.InSession || Map.ThresholdMapPins.Showing))
                return;
            schedule.Sent(now);
            pending = ZalraRia.Cyribex.Crucible.Plugin.RequestClient.InvokeAsync<PortalListRequest, PortalListPage>(
                OperationId, assembly.Next(), CancellationToken.None);
        }

        private static OperationExecution<PortalListPage> Answer(
            AuthorityContext context, PortalListRequest request)
        {
            var znet = ZNet.instance;
            // Rejected unless this is an active server with ZDOs and the caller's session
            // generation matches the current one.
            if (znet == null || !znet.IsServer() || ZDOMan.instance == null
                || !ThresholdModules.ServerActive()
                || context.Session.Generation != ZalraRia.Cyribex.Crucible.Plugin.Session.Generation)
                return OperationExecution<PortalListPage>.Rejected("ThresholdInactive");
            RebuildLocal(false);
            // A client already holding this version gets Unchanged with no entries.
            if (request.Held == localVersion)
                return OperationExecution<PortalListPage>.Success(
                    PortalListPage.Unchanged(localVersion));
            // A page index past the end falls back to page 0 with the real page count; for
            // example, a request for page 5 of 3 returns page 0 of 3.
            return OperationExecution<PortalListPage>.Success(
                new PortalListPage(localVersion,
                    request.Page < localPages.Count ? request.Page : 0,
                    localPages.Count,
                    localPages[request.Page < localPages.Count ? request.Page : 0]));
        }

        private static void RebuildLocal(bool force)
        {
            var zdos = ZDOMan.instance;
            if (zdos == null)
                return;
            // Skips the rebuild unless it is forced, the ZDOMan instance has changed, or at least
            // a second has passed since the last one.
            if (!force && zdos == localFrom && UnityEngine.Time.unscaledTime - localBuiltAt < RebuildSeconds)
                return;
            ThresholdPortalDiscovery.EnsureDiscovered();
            var entries = ReadLocal(zdos);
            localFrom = zdos;
            localBuiltAt = UnityEngine.Time.unscaledTime;
            var version = PortalListVersion.Of(entries);
            // An unchanged version keeps the existing list and pages, though the rebuild time
            // above still resets the throttle.
            if (version == localVersion && localPages.Count > 0)
                return;
            local = entries;
            localVersion = version;
            localPages = PortalListPager.Split(entries, PortalListCodec.PageBudget);
        }

        private static List<PortalEntry> ReadLocal(ZDOMan zdos)
        {
            var entries = new List<PortalEntry>();
            foreach (var zdo in zdos.GetPortalList())
            {
                // Null, invalid and non-portal ZDOs are skipped, as are prefabs without a
                // TeleportWorld and non-finite positions.
                if (zdo == null || !zdo.IsValid() || !ThresholdPortalDiscovery.IsPortalPrefab(zdo.GetPrefab()))
                    continue;
                var kind = Prefab(zdo.GetPrefab());
                if (kind == null)
                    continue;
                var at = zdo.GetPosition();
                var position = new MapPoint(at.x, at.y, at.z);
                if (!position.IsFinite)
                    continue;
                // Missing custom fields fall back to no mode, owner 0 and an empty hub; the
                // rotation kept is the yaw.
                entries.Add(new PortalEntry(
                    new PortalId(zdo.m_uid.UserID, zdo.m_uid.ID),
                    kind.Value.Prefab,
                    zdo.GetString(ZDOVars.s_tag, ""),
                    position,
                    PortalFields.Mode(zdo.GetInt(ModeHash, PortalFields.NoMode)),
                    zdo.GetLong(OwnerHash, 0L), zdo.GetString(HubHash, ""), kind.Value.AllowAll,
                    zdo.GetRotation().eulerAngles.y));
            }
            return entries;
        }

        private static (string Prefab, bool AllowAll)? Prefab(int hash)
        {
            if (prefabs.TryGetValue(hash, out var cached))
                return cached;
            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(hash) : null;
            if (prefab == null)
                return null;
            (string, bool)? value = null;
            // The TeleportWorld may be on the prefab itself or on any child.
            var portal = prefab.GetComponentInChildren<TeleportWorld>();
            if (portal != null)
                value = (prefab.name, portal.m_allowAllItems);
            prefabs[hash] = value;
            return value;
        }

        /// <summary>
        /// The pending task is dropped, not cancelled; its reply is never read.
        /// </summary>
        private static void ResetSession()
        {
            pending = null;
            schedule.Reset();
            assembly.Reset();
            local = Array.Empty<PortalEntry>();
            localPages = Array.Empty<IReadOnlyList<PortalEntry>>();
            localVersion = 0;
            localBuiltAt = float.NegativeInfinity;
            localFrom = null;
            prefabs.Clear();
        }

        public static void Shutdown()
        {
            operation?.Dispose();
            operation = null;
            ResetSession();
            // Resetting to -1 makes the next Tick after a restart reset again with the
            // then-current generation.
            session = -1;
        }

        /// <summary>
        /// Bridges the operation registry to PortalListCodec in both directions.
        /// </summary>
        private sealed class Codec : IOperationCodec<PortalListRequest, PortalListPage>
        {
            public byte[] EncodeRequest(PortalListRequest value) => PortalListCodec.EncodeRequest(value);
            public PortalListRequest DecodeRequest(byte[] bytes) => PortalListCodec.DecodeRequest(bytes);
            public byte[] EncodeReply(PortalListPage value) => PortalListCodec.EncodeReply(value);
            public PortalListPage DecodeReply(byte[] bytes) => PortalListCodec.DecodeReply(bytes);
        }
    }
}
