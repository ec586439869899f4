// Stand-in for the game's ZRoutedRpc (global namespace): only the members this plug-in calls.
// Routed calls are delivered in this process: a call aimed at an object runs that object's handler,
// any other runs the handler registered here under the method's name.
using System;
using System.Runtime.CompilerServices;

public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    public long m_id;
    public readonly bool m_server;
    private readonly RpcTable m_functions = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ZRoutedRpc(bool server)
    {
        m_server = server;
        m_id = ZDOMan.GetSessionID();
        instance = this;
    }

    public void Register(string name, Action<long> f) => m_functions.Add(name, f);

    public void Register<T>(string name, Action<long, T> f) => m_functions.Add(name, f);

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions.Add(name, f);

    // A call that arrived from a peer: the handler registered under the method's name runs with that peer as sender.
    public void HandleRoutedRPC(long sender, string methodName, params object[] parameters) =>
        m_functions.Invoke(sender, methodName, parameters);

    // To the server, which is this process.
    public void InvokeRoutedRPC(string methodName, params object[] parameters) =>
        InvokeRoutedRPC(m_id, ZDOID.None, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        if (targetZDO.IsNone())
        {
            m_functions.Invoke(m_id, methodName, parameters);
            return;
        }
        var zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(targetZDO) : null;
        var view = zdo != null && ZNetScene.instance != null ? ZNetScene.instance.FindInstance(zdo) : null;
        if (view != null)
            view.HandleRoutedRPC(m_id, methodName, parameters);
    }
}
