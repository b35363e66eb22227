namespace Melmevo.SatGen.Core
{
    public partial class OutputService
    {
        /// <summary>
        /// Makes the scenario's output and puts it at the end of the queue, telling OutputQueued. With
        /// <paramref name="startingNow"/> the caller starts it at once (StartOutput); otherwise it waits for the
        /// queue to be played.
        /// </summary>
        public void AddToQueue(Scenario scenario, OutputParameters outputParameters, out BaseOutput output, bool startingNow)
        {
            output = CreateOutput(scenario, outputParameters);
            OutputQueue.Add(output);
            OutputQueued?.Invoke(this, new OutputQueuedEventArgs(output));
        }
    }
}
