using System.Threading;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// Lets a piece of code (such as Dispose) run once only, whichever thread calls it first.
    /// </summary>
    public class SingleCallGuard
    {
        private int called;

        public bool AlreadyCalled => Volatile.Read(ref called) != 0;

        /// <summary>
        /// Marks the guard as called and returns whether it had been called before.
        /// </summary>
        public bool CheckAlreadyCalled()
        {
            return Interlocked.Exchange(ref called, 1) != 0;
        }
    }
}
