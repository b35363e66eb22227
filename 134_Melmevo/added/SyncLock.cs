using System;
using System.Threading;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A named monitor lock taken with a time limit; Lock returns a token whose Dispose releases it.
    /// </summary>
    public class SyncLock : BasicLock
    {
        private readonly object gate = new object();
        private readonly string name;
        private readonly int timeout;

        public SyncLock(string name = null, int timeout = Timeout.Infinite)
        {
            this.name = name;
            this.timeout = timeout;
        }

        /// <summary>
        /// Waits up to the timeout (milliseconds, -1 for ever) for the lock.
        /// </summary>
        /// <exception cref="TimeoutException">The lock was not free within the timeout.</exception>
        public override LockToken Lock()
        {
            if (!Monitor.TryEnter(gate, timeout))
            {
                throw new TimeoutException($"Could not take the lock '{name}' within {timeout} ms");
            }

            return new LockToken(gate);
        }
    }
}
