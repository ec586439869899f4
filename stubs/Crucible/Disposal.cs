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
    }
}
