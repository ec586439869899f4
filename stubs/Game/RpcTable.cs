// Stand-in for the game's RPC method tables (behind ZNetView.Register and ZRoutedRpc.Register): keeps the
// handlers by the hash of their name and calls them in this process, the one process being server and player.
using System;
using System.Collections.Generic;
using System.Globalization;

internal sealed class RpcTable
{
    private readonly Dictionary<int, Action<long, object[]>> m_functions = new();

    public void Add(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = (sender, args) => f(sender);

    public void Add<T>(string name, Action<long, T> f) =>
        m_functions[name.GetStableHashCode()] = (sender, args) => f(sender, Arg<T>(args, 0));

    public void Add<T, U>(string name, Action<long, T, U> f) =>
        m_functions[name.GetStableHashCode()] = (sender, args) => f(sender, Arg<T>(args, 0), Arg<U>(args, 1));

    // Runs the handler registered under the name; false when there is none.
    public bool Invoke(long sender, string name, object[] args)
    {
        if (!m_functions.TryGetValue(name.GetStableHashCode(), out var f))
            return false;
        f(sender, args ?? Array.Empty<object>());
        return true;
    }

    // An argument as the receiver reads it: a package arrives as a fresh copy read from its start,
    // a number in the receiver's width.
    private static T Arg<T>(object[] args, int index)
    {
        object value = args[index];
        if (value is ZPackage package)
            value = new ZPackage(package.GetArray());
        if (value is T typed)
            return typed;
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
