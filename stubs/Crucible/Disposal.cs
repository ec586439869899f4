// Stand-in for the Crucible framework's withdrawal handles (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>Withdraws what was registered, once.</summary>
    internal sealed class Disposal(Action dispose) : IDisposable
    {
        private Action dispose = dispose;

        public void Dispose()
        {
            dispose?.Invoke();
            dispose = null;
        }

        /// <summary>Keeps the value under its id, until the handle withdraws that same value.</summary>
        public static IDisposable Keep<T>(System.Collections.Generic.Dictionary<string, T> kept, string id, T value) where T : class
        {
            if (kept.ContainsKey(id))
                throw new InvalidOperationException(id + " is already registered.");
            kept.Add(id, value);
            return new Disposal(() =>
            {
                if (kept.TryGetValue(id, out T current) && ReferenceEquals(current, value))
                    kept.Remove(id);
            });
        }
    }
}
