using Melmevo.DataTypes;
using Melmevo.Gnss;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen.Core;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Application service.
/// </summary>
internal class ApplicationService : BaseService, IApplicationService
{
    #region Fields

    /// <summary>
    /// The performance counter.
    /// </summary>
    private readonly PerformanceCounter performanceCounter;

    /// <summary>
    /// If CPU test has been performed.
    /// </summary>
    private bool cpuTestDone = false;

    /// <summary>
    /// The start up event arguments.
    /// </summary>
    private StartupEventArgs startupEventArgs;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationService"/> class.
    /// </summary>
    public ApplicationService()
    {
        // Reads total processor utility across all processors for the "_Total" instance.
        this.performanceCounter = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total");
        // A counter's first NextValue returns 0. This warm-up runs off the constructing thread,
        // and until it finishes GetCurrentCpuUsage reports 0.0.
        Task.Run(this.WarmUpCpuTest);
    }

    #endregion

    #region Properties

    /// <inheritdoc/>
    public StartupEventArgs StartupEventArgs
    {
        get
        {
            return this.startupEventArgs;
        }

        set
        {
            this.startupEventArgs = value;
        }
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public async Task BeginInvoke(Action action, OperationPriority operationPriority = OperationPriority.ApplicationIdle)
    {
        // The operation priority is cast directly to DispatcherPriority, so its numeric values
        // must match DispatcherPriority's.
        await Application.Current.Dispatcher.BeginInvoke(action, (DispatcherPriority)operationPriority);
    }

    /// <inheritdoc/>
    public bool CheckAccess()
    {
        return Application.Current.Dispatcher.CheckAccess();
    }

    /// <inheritdoc/>
    public double GetCurrentCpuUsage()
    {
        return this.cpuTestDone ? this.performanceCounter.NextValue() : 0.0;
    }

    /// <inheritdoc/>
    public string GetFilePathToOpenAtStartup()
    {
        // The first command-line argument is taken as the file path. The result is an empty string
        // when no startup arguments were set or none were passed.
        return this.StartupEventArgs?.Args.FirstOrDefault() ?? string.Empty;
    }

    /// <inheritdoc/>
    public void Invoke(Action action)
    {
        Application.Current.Dispatcher.Invoke(action);
    }

    /// <inheritdoc/>
    protected override void DisposeService()
    {
        this.performanceCounter?.Dispose();
        base.DisposeService();
    }

    /// <summary>
    /// Executes the CPU test.
    /// </summary>
    private void WarmUpCpuTest()
    {
        this.performanceCounter.NextValue();
        this.cpuTestDone = true;
    }

    #endregion
}
