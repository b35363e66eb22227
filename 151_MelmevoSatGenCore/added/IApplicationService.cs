namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The application's services to the core: the user-interface thread, the file to open at startup and
    /// the processor load. The program registers its implementation (ApplicationService) with the locator.
    /// </summary>
    public interface IApplicationService
    {
        /// <summary>Queues the action on the user-interface thread at the priority given.</summary>
        Task BeginInvoke(Action action, OperationPriority operationPriority = OperationPriority.ApplicationIdle);

        /// <summary>Runs the action on the user-interface thread and waits for it.</summary>
        void Invoke(Action action);

        /// <summary>The scenario file named on the command line, or null.</summary>
        string GetFilePathToOpenAtStartup();

        /// <summary>The processor load in percent.</summary>
        double GetCurrentCpuUsage();
    }
}
