namespace Melmevo.DataTypes
{
    /// <summary>
    /// A lock taken through a token: Lock waits for it and the token's Dispose releases it (SyncLock).
    /// </summary>
    public abstract class BasicLock
    {
        public abstract LockToken Lock();
    }
}
