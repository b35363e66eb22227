/*
 * Collects dashboard data from any thread and delivers it in batches on the UI dispatcher. The
 * constructor starts a background loop. About every 50 ms, the loop drains all queued items into
 * one list and runs the current send command with that list at Send priority. Dispose sets a flag
 * that ends the loop at its next check.
 */
using System.Collections.Concurrent;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.Core.Win;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard;

public class DashboardProcessQueue : IDisposable
{
    private bool disposed;
    private BlockingCollection<IDashboardData> dashboardData;
    private ICommand sendDataCommand;

    public DashboardProcessQueue(ICommand sendDataCommand)
    {
        this.sendDataCommand = sendDataCommand;
        dashboardData = new BlockingCollection<IDashboardData>();
        Task.Run(ProcessQueue);
    }

    /// <summary>
    /// Batches sent after the swap go to the new command.
    /// </summary>
    internal void UpdateSendCommand(ICommand sendDataCommand)
    {
        this.sendDataCommand = sendDataCommand;
    }

    public void Enqueue(IDashboardData args)
    {
        dashboardData.Add(args);
    }

    private async void ProcessQueue()
    {
        while (!disposed)
        {
            var dashboarddataList = new List<IDashboardData>();
            // Count is checked before each Take, so Take removes only items that are already
            // queued.
            while (dashboardData.Count > 0)
            {
                dashboarddataList.Add(dashboardData.Take());
            }

            if (dashboarddataList.Count > 0)
            {
                // Invoke waits for the UI thread, so each batch is delivered before the next drain
                // begins.
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    sendDataCommand?.Execute(dashboarddataList);
                }, DispatcherPriority.Send);
            }

            await Task.Delay(50);
        }
    }

    public void Dispose()
    {
        disposed = true;
    }
}
