// Stand-in for the game's ZNetView (global namespace): only the members this plug-in calls.
// Ties a scene object to its ZDO: a new object gets a ZDO of its own (placed where the object stands),
// an object built from a ZDO takes that one. Its RPCs run the handlers registered on it in this process.
using System;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    // Set while prefabs are built: their views stay without a ZDO, as prefabs do in the game.
    public static bool m_forceDisableInit;

    // The ZDO the next view to wake takes (set by ZNetScene.CreateObject).
    internal static ZDO m_initZDO;

    public ZDO m_zdo;
    private readonly RpcTable m_functions = new();

    public void Awake()
    {
        if (m_forceDisableInit)
            return;
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
        }
        else if (ZDOMan.instance != null)
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
            m_zdo.SetRotation(transform.rotation);
        }
        if (m_zdo == null)
            return;
        m_zdo.Created = true;
        if (ZNetScene.instance != null)
            ZNetScene.instance.AddInstance(m_zdo, this);
    }

    public void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null)
            ZNetScene.instance.RemoveInstance(m_zdo);
    }

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public ZDO GetZDO() => m_zdo;

    public void Register(string name, Action<long> f) => m_functions.Add(name, f);

    public void Register<T>(string name, Action<long, T> f) => m_functions.Add(name, f);

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions.Add(name, f);

    // To the object's owner, who is in this process.
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid())
            return;
        HandleRoutedRPC(ZDOMan.GetSessionID(), method, parameters);
    }

    // Runs a call that reached this object (directly or routed through ZRoutedRpc).
    public bool HandleRoutedRPC(long sender, string method, object[] parameters) =>
        IsValid() && m_functions.Invoke(sender, method, parameters);
}
