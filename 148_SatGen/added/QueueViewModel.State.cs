using System;
using System.Collections.Specialized;
using Melmevo.Gnss.SatGen;

internal partial class QueueViewModel
{
    private EventHandler focusQueueWindowRequested;

    /// <summary>
    /// The state of the output that the main view model runs; New while none runs.
    /// </summary>
    public SimulationState SimulationState => satGenMainViewModel.ActiveOutput?.SimulationState ?? SimulationState.New;

    /// <summary>
    /// Raised when an output joins the queue, so that the window brings the queue forward.
    /// </summary>
    public event EventHandler FocusQueueWindowRequested
    {
        add
        {
            if (focusQueueWindowRequested == null)
            {
                simulation.OutputQueue.CollectionChanged += OnOutputQueueAdded;
            }

            focusQueueWindowRequested += value;
        }
        remove
        {
            focusQueueWindowRequested -= value;
            if (focusQueueWindowRequested == null)
            {
                simulation.OutputQueue.CollectionChanged -= OnOutputQueueAdded;
            }
        }
    }

    private void OnOutputQueueAdded(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            focusQueueWindowRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
