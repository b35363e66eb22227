namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// A shim of the <see cref="System.Windows.Threading.DispatcherPriority"/> that does not inherited from <see cref="DispatcherObject"/>.
    /// </summary>
    public enum OperationPriority
    {
        /// <summary>
        /// Specifies that operations are not to be processed.
        /// </summary>
        Inactive = 0,
        /// <summary>
        /// Specifies that operations should only be processed when the system is idle.
        /// </summary>
        SystemIdle = 1,
        /// <summary>
        /// Specifies that operations are processed when the application is idle.
        /// </summary>
        ApplicationIdle = 2,
        /// <summary>
        /// Specifies that operations are processed when other non-idle operations in the context queue are finished.
        /// </summary>
        ContextIdle = 3,
        /// <summary>
        /// Specifies that operations are processed after all other non-idle operations are finished.
        /// </summary>
        Background = 4,
        /// <summary>
        /// Specifies that operations are processed at the same priority as input.
        /// </summary>
        Input = 5,
        /// <summary>
        /// Specifies that operations are processed after layout and after render. Events such as <see cref="UIElement.Loaded"/> are raised.
        /// </summary>
        Loaded = 6,
        /// <summary>
        /// Specifies that operations are processed at the same priority as rendering.
        /// </summary>
        Render = 7,
        /// <summary>
        /// Specifies that operations are processed at the same priority as data binding.
        /// </summary>
        DataBind = 8,
        /// <summary>
        /// Specifies that operations are processed at normal priority. This is the normal priority at which most user code should run.
        /// </summary>
        Normal = 9,
        /// <summary>
        /// Specifies that operations are processed at the highest priority, before other operations.
        /// </summary>
        Send = 10,

        // The priority the SatGen program (148) reads the live satellite lists from the simulation at.
        SatListRetrievalFromSimulationData = Background,
    }
}
