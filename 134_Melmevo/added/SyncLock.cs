using System;
using System.Threading;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A named monitor lock taken with a time limit; Lock returns a token whose Dispose releases it.
    /// </summary>
    public class SyncLock
    {
        private readonly object gate = new object();
        private readonly string name;
        private readonly int timeout;

        public SyncLock(string name, int timeout)
        {
            this.name = name;
            this.timeout = timeout;
        }

        /// <summary>
        /// Waits up to the timeout (milliseconds, -1 for ever) for the lock.
        /// </summary>
        /// <exception cref="TimeoutException">The lock was not free within the timeout.</exception>
        public IDisposable Lock()
        {
            if (!Monitor.TryEnter(gate, timeout))
            {
                throw new TimeoutException($"Could not take the lock '{name}' within {timeout} ms");
            }

            return new Token(gate);
        }

        private sealed class Token : IDisposable
        {
            private object heldGate;

            public Token(object gate)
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
}
