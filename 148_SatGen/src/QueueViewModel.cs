using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Melmevo.DataTypes.Win;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

using Properties = Melmevo.SatGen.Properties;

/// <summary>
/// The queue view model.
/// </summary>
internal partial class QueueViewModel : ScenarioEditorViewModel
{
    /// <summary>
    /// The product guid.
    /// </summary>
    public const string ProductGuid = "1339FE20-F3D9-4D6C-B5D3-92602D12C2C3";

    /// <summary>
    /// The view model
    /// </summary>
    private readonly OutputViewModel satGenMainViewModel;

    /// <summary>
    /// The simulation queue.
    /// </summary>
    private readonly ObservableRangeCollection<OutputViewModel2> simulationQueue;

    /// <summary>
    /// Flag to suppress notifications while the queue is being reordered.
    /// </summary>
    private bool blockUnifidedNotifies;

    /// <summary>
    /// Command to open the output folder
    /// </summary>
    private readonly ICommand openOutputFolderCommand;

    /// <summary>
    /// Occurs when an output is added/ removed from the queue.
    /// </summary>
    private EventHandler outputQueueChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="QueueViewModel" /> class.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="mainViewModel">The view model.</param>
    public QueueViewModel(SimulationModel model, OutputViewModel mainViewModel) : base(model)
    {
        satGenMainViewModel = mainViewModel;
        simulationQueue = new ObservableRangeCollection<OutputViewModel2>();
        openOutputFolderCommand = new RelayCommand(OpenOutputFolder, StringPathExists);
        simulationQueue.CollectionChanged += SimulationQueueOnCollectionChanged;
        simulation.OutputQueue.CollectionChanged += OutputQueueOnCollectionChanged;
        mainViewModel.OutputPropertyChanged += OnMainViewModelPropertyChanged;
        mainViewModel.OutputError += OnMainViewModelOutputError;
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public string Title => $@"{Properties.Resources.Queue}{(Queue.Count > 0 ? $@" ({Queue.Count})" : string.Empty)}";

    /// <summary>
    /// Gets the queue.
    /// </summary>
    public ObservableCollection<OutputViewModel2> Queue => simulationQueue;

    /// <summary>
    /// Gets the play pause all tool tip.
    /// </summary>
    public string PlayPauseAllToolTip
    {
        get
        {
            // Running and Generating both offer pause.
            return SimulationState switch
            {
                SimulationState.Running or SimulationState.Generating => Properties.Resources.Queue_PauseAllSimulationsToolTip,
                SimulationState.Paused => Properties.Resources.Queue_ResumeAllSimulationsToolTip,
                _ => Properties.Resources.Queue_PlayAllSimulationsToolTip
            };
        }
    }

    /// <summary>
    /// Gets the play pause simulation command.
    /// </summary>
    public ICommand PlayPauseSimulationCommand => satGenMainViewModel.PlayPauseSimulationCommand;

    /// <summary>
    /// Gets the stop simulation command.
    /// </summary>
    public ICommand StopSimulationCommand => satGenMainViewModel.StopSimulationCommand;

    /// <summary>
    /// Gets the remove simulation command.
    /// </summary>
    public ICommand RemoveSimulationCommand => satGenMainViewModel.RemoveSimulationCommand;

    /// <summary>
    /// Gets the remove finished simulation command.
    /// </summary>
    public ICommand RemoveFinishedSimulationCommand => satGenMainViewModel.RemoveFinishedSimulationsCommand;

    /// <summary>
    /// Gets the open output folder command.
    /// </summary>
    public ICommand OpenOutputFolderCommand => openOutputFolderCommand;

    /// <summary>
    /// Occurs when an output is added/ removed from the queue.
    /// </summary>
    public event EventHandler QueueChanged
    {
        add
        {
            EventHandler comparand;
            EventHandler value2;
            // Delegates are immutable, so the combined list is swapped in with CompareExchange and
            // retried if another thread changed the field in between.
            var orig = outputQueueChanged;
            do
            {
                comparand = orig;
                value2 = (EventHandler)Delegate.Combine(comparand, value);
                orig = System.Threading.Interlocked.CompareExchange(ref outputQueueChanged, value2, comparand);
            }
            while (orig != comparand);
        }
        remove
        {
            EventHandler comparand;
            EventHandler value2;
            // This uses the same retry loop as add, with Delegate.Remove.
            var orig = outputQueueChanged;
            do
            {
                comparand = orig;
                value2 = (EventHandler)Delegate.Remove(comparand, value);
                orig = System.Threading.Interlocked.CompareExchange(ref outputQueueChanged, value2, comparand);
            }
            while (orig != comparand);
        }
    }

    /// <summary>
    /// Determines whether the specified directory exists.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>True when the directory exists</returns>
    private bool StringPathExists(object path)
    {
        // A non-string or null argument gives a null directory, so the command stays disabled.
        return Directory.Exists(Path.GetDirectoryName(path as string));
    }

    /// <summary>
    /// Opens the output folder.
    /// </summary>
    /// <param name="path">The path.</param>
    private void OpenOutputFolder(object path)
    {
        string outputFilePath = (string)path;
        // An existing file is opened with its folder and the file selected. Otherwise only the
        // containing folder is opened. Quotes keep paths with spaces intact.
        if (File.Exists(outputFilePath))
        {
            _ = Process.Start("explorer.exe", "/select,\"" + outputFilePath + '"');
        }
        else
        {
            _ = Process.Start("explorer.exe", '"' + Path.GetDirectoryName(outputFilePath) + '"');
        }
    }

    /// <summary>
    /// Called when the output queue collection changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
    private void OutputQueueOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (blockUnifidedNotifies)
        {
            return;
        }

        // Subscribers are notified before the mirrored Queue is updated, so they still see its
        // previous contents.
        outputQueueChanged?.Invoke(sender, e);

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // A start index past the end of the mirrored queue is clamped to its count, so
                // those items are appended instead of Insert throwing.
                int index = e.NewStartingIndex < simulationQueue.Count ? e.NewStartingIndex : simulationQueue.Count;
                if (e.NewItems != null)
                {
                    foreach (BaseOutput output in e.NewItems)
                    {
                        simulationQueue.Insert(index++, new OutputViewModel2(output));
                    }
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        // Every removed output must already have a wrapper here, otherwise First
                        // throws.
                        var q = Queue.First(sq => sq.Output == (BaseOutput)item);
                        _ = simulationQueue.Remove(q);
                        // The wrapper is owned by this view model, so it is disposed once it
                        // leaves the queue.
                        q.Dispose();
                    }
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                // A Reset without new items leaves the queue empty and disposes every wrapper.
                var newOutputs = e.NewItems?.Cast<BaseOutput>();
                var oldQueue = simulationQueue.ToArray();
                simulationQueue.Clear();
                var existingItems = oldQueue.Where(sq => newOutputs?.Contains(sq.Output) == true).ToArray();
                // Only wrappers whose output is gone are disposed. The rest are reused below.
                foreach (var item in oldQueue.Where(sq => newOutputs?.Contains(sq.Output) != true))
                {
                    item.Dispose();
                }

                if (newOutputs != null)
                {
                    // The order follows the new outputs, reusing an existing wrapper where one
                    // matches and creating one otherwise.
                    simulationQueue.AddRange(newOutputs.Select(ss => existingItems.FirstOrDefault(sq => sq.Output == ss) ?? new OutputViewModel2(ss)));
                }

                break;
        }

        // Title shows the queue count, so it is refreshed after every mirrored change.
        RaisePropertyChangedOnUI(nameof(Title));
    }

    /// <summary>
    /// Called when a property has changed in the main view model.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnMainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BaseOutput.SimulationState))
        {
            OnPropertyChangedUI(nameof(BaseOutput.SimulationState));
            // The tooltip text depends on SimulationState, so it is refreshed with it.
            OnPropertyChangedUI(nameof(PlayPauseAllToolTip));
        }
    }

    /// <summary>
    /// Called when the simulation queue changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
    private void SimulationQueueOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (blockUnifidedNotifies)
        {
            return;
        }

        // The reorder is posted to the dispatcher rather than run here, because changing the
        // collection inside its own CollectionChanged handler is not allowed. Every change not
        // made by the reorder posts one pass.
        Application.Current.Dispatcher.BeginInvoke(UnifyNotifyQueue, DispatcherPriority.Input);
    }

    /// <summary>
    /// Called when a simulation error has occured in the main view model.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="OutputErrorEventArgs"/> instance containing the event data.</param>
    private void OnMainViewModelOutputError(object sender, OutputErrorEventArgs e)
    {
        // A key with no resource is shown as the message itself. With no key and no text, a
        // generic message is chosen from the exception type.
        string message = Properties.Resources.ResourceManager.GetString(e.ErrorMessageKey ?? string.Empty) ?? e.ErrorMessageKey;
        if (string.IsNullOrEmpty(message))
        {
            message = e.GetException() is IOException ? Properties.Resources.MessageBox_ErrorWritingOutputFile : Properties.Resources.MessageBox_SimulationError;
        }

        ViewModelLocator.Messenger.ShowError(message);
    }

    /// <summary>
    /// Disposes the object.
    /// </summary>
    protected override void DisposeVM()
    {
        // The handlers are detached first, so clearing the queue below neither posts a reorder nor
        // reacts to the output queue.
        simulationQueue.CollectionChanged -= SimulationQueueOnCollectionChanged;
        simulation.OutputQueue.CollectionChanged -= OutputQueueOnCollectionChanged;
        satGenMainViewModel.OutputPropertyChanged -= OnMainViewModelPropertyChanged;
        satGenMainViewModel.OutputError -= OnMainViewModelOutputError;
        foreach (OutputViewModel2 item in Queue)
        {
            item.Dispose();
        }

        Queue.Clear();
        base.DisposeVM();
    }

    /// <summary>
    /// Moves the waiting items that stand before the last running item behind it.
    /// </summary>
    private void UnifyNotifyQueue()
    {
        // Setting this flag before the first Remove keeps the moves below from scheduling another
        // reorder pass, and output queue changes that arrive during the pass are not mirrored.
        blockUnifidedNotifies = true;

        // This relies on the enum order: any state above Waiting counts as started. Only waiting
        // items standing before the last started one are moved.
        var currentProcessingItem = simulationQueue.LastOrDefault(simQueue => simQueue.SimulationState > SimulationState.Waiting);
        if (currentProcessingItem != null)
        {
            int index = simulationQueue.IndexOf(currentProcessingItem);
            var toMove = simulationQueue.Take(index).Where(x => x.SimulationState <= SimulationState.Waiting).ToArray();
            foreach (var item in toMove)
            {
                _ = simulationQueue.Remove(item);
            }

            // The waiting items came from before the running item, so it has shifted left by their
            // count. The reinsertion starts just behind it. Example: running item at 3 with two
            // waiting items before it, so it ends up at 1 and inserting starts at 3 - 2 + 1 = 2.
            index = index - toMove.Length + 1;
            foreach (var item in toMove)
            {
                simulationQueue.Insert(index++, item);
            }
        }

        blockUnifidedNotifies = false;
    }
}
