using System;
using System.Threading;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A held <see cref="SyncLock"/>; disposing it releases the lock (once, however often it is called).
    /// </summary>
    public sealed class LockToken : IDisposable
    {
        private object heldGate;

        internal LockToken(object gate)
        {
            heldGate = gate;
        }

        public void Dispose()
        {
            var gate = Interlocked.Exchange(ref heldGate, null);
            if (gate != null)
            {
                Monitor.Exit(gate);
            }
        }
    }
}
