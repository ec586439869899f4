/*
 * Broadcasts a jump grant, keyed by jump ID, to every peer. Each peer stores the grant in a shared
 * table together with the local time it arrived, and other code looks it up with TryGet. A second
 * routed call shows a text in the centre of one peer's screen. Handlers are registered once per
 * ZRoutedRpc instance. Clear empties the table and forgets that instance, so entries stay until
 * then.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Routed jump grants, each carrying a <see cref="JumpGrant"/>; and the answer to a refused pick.</summary>
public static class SeaGateGrant
{
    private const string GrantRpc = "threshold.SeaGateGrant";
    private const string SayRpc = "threshold.SeaGateSay";

    private static readonly Dictionary<int, JumpGrant> grants = new();
    private static ZRoutedRpc registeredOn;

    public static void EnsureRegistered()
    {
        ZRoutedRpc rpc = ZRoutedRpc.instance;
        if (rpc == null || rpc == registeredOn)
            return;
        rpc.Register<ZPackage>(GrantRpc, OnGrant);
        rpc.Register<string>(SayRpc, OnSay);
        registeredOn = rpc;
    }

    public static void Clear()
    {
        grants.Clear();
        registeredOn = null;
    }

    public static bool TryGet(int jumpId, out JumpGrant grant) => grants.TryGetValue(jumpId, out grant);

    /// <summary>Every peer learns the jump; the crew among them goes.</summary>
    internal static void Send(int jumpId, JumpGrant grant)
    {
        var package = new ZPackage();
        package.Write(jumpId);
        package.Write(grant.SourceId);
        package.Write(grant.DestId);
        package.Write(grant.DestAnchor);
        package.Write(grant.DestPartner);
        package.Write(grant.DestSides);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, GrantRpc, package);
    }

    /// <summary>Says a text to the player behind a peer.</summary>
    internal static void Tell(long peer, string text) => ZRoutedRpc.instance?.InvokeRoutedRPC(peer, SayRpc, text);

    private static void OnGrant(long sender, ZPackage package)
    {
        int jump = package.ReadInt();
        // The reads must match Send's write order: two longs, two vectors and an int. C# evaluates
        // arguments left to right, so they come in that order. A later grant with the same jump ID
        // replaces the earlier one.
        grants[jump] = new JumpGrant(package.ReadLong(), package.ReadLong(), package.ReadVector3(), package.ReadVector3(),
            package.ReadInt(), Time.time);
    }

    private static void OnSay(long sender, string text)
        => Player.m_localPlayer?.Message(MessageHud.MessageType.Center, text);
}
