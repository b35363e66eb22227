namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The module's disposal as the modules that release the unit on closing (105, 091) override it:
    /// Dispose runs DisposeOfThis once; a module's override does its own clean-up while
    /// <see cref="disposed"/> is still false and then calls the base, which marks the module disposed.
    /// </summary>
    public abstract partial class BaseModule
    {
        /// <summary>Set once the module has been disposed.</summary>
        protected bool disposed;

        protected virtual void DisposeOfThis()
        {
            this.disposed = true;
        }
    }
}
