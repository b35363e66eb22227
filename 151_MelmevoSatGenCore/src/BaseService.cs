/*
 * Implements the dispose pattern once for all services: Dispose runs the subclass hook
 * DisposeService at most once and then suppresses finalization.
 */
using Melmevo.Utilities;
using System;

namespace Melmevo.SatGen.Core;

public abstract class BaseService : BasePropertyChanged, IDisposable
{
    #region Members
    private bool disposed;
    #endregion

    protected BaseService() { }

    #region Protected methods
    /// <summary>
    /// A call with disposing false only marks the object disposed, without running DisposeService.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
            return;
        if (disposing)
            DisposeService();
        this.disposed = true;
    }
    #endregion
    #region Public methods
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
    protected virtual void DisposeService() { }
}
