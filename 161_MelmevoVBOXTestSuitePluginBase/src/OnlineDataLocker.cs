using System.Threading;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The object responsible for locking and unlocking the onlineSamples for thread safe accesses to
    /// the list
    /// </summary>
    public class OnlineDataLocker
    {
        #region static variables

        /// <summary>
        /// The rwlock, creates a lock for reader or writer so no other thread can access onlineSamples
        /// </summary>
        private static ReaderWriterLock onlineSamplesLock = new ReaderWriterLock();
        #endregion

        #region functions

        /// <summary>
        /// Locks the onlinesamples for reading or writing
        /// </summary>
        /// <param name="millisecondsTimeOut">Timeout</param>
        /// <param name="toWrite">Whether the lock is for writing or not</param>
        /// <returns>The lock token, to be used when releasing the object</returns>
        public static LockToken GainLock(int millisecondsTimeOut, bool toWrite = false)
        {
            // A writer timeout is swallowed here, so a writer caller never sees an exception and
            // must check Locked on the returned token instead.
            if (toWrite)
            {
                try
                {
                    // Timeout.Infinite (-1) waits with no limit, and 0 gives up at once if the
                    // lock is taken. ApplicationException signals the timeout.
                    onlineSamplesLock.AcquireWriterLock(millisecondsTimeOut);
                }
                catch (System.ApplicationException)
                {
                    //Ignore
                }
                // Locked is read back from the lock rather than assumed. After a timeout it is
                // false, which turns the matching ReleaseLock into a no-op.
                return new LockToken() { Locked = onlineSamplesLock.IsWriterLockHeld, IsWriteLock = true };
            }

            // The lock is static, so every caller in the process shares this one lock whichever
            // instance or plugin asks.
            onlineSamplesLock.AcquireReaderLock(millisecondsTimeOut);
            return new LockToken() { Locked = onlineSamplesLock.IsReaderLockHeld || onlineSamplesLock.IsWriterLockHeld, IsWriteLock = onlineSamplesLock.IsWriterLockHeld };
        }

        /// <summary>
        /// Releases the lock
        /// </summary>
        /// <param name="token">the token</param>
        public static void ReleaseLock(LockToken token)
        {
            // Release only what the token says was gained. Passing the same token twice releases
            // twice, so each GainLock must be matched by exactly one ReleaseLock.
            if (token.Locked)
            {
                // The token must come from GainLock, because IsWriteLock picks which release is
                // called.
                if (token.IsWriteLock)
                {
                    onlineSamplesLock.ReleaseWriterLock();
                }
                else
                {
                    onlineSamplesLock.ReleaseReaderLock();
                }
            }
        }


        #endregion
    }

    /// <summary>
    /// The Lock token, to be used as the lock and to prevent the release so the lock is not gained
    /// or released more times than asked
    /// </summary>
    public struct LockToken
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Object is locked
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the lock is a write lock or not
        /// </summary>
        public bool IsWriteLock { get; set; }
    }
}
