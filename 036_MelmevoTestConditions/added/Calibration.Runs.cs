namespace Melmevo.TestConditions
{
    public abstract partial class Calibration
    {
        private int runsComplete;

        /// <summary>The runs of the calibration completed so far (raised as a property change when it moves on).</summary>
        public int RunsComplete
        {
            get => runsComplete;
            protected set
            {
                if (runsComplete != value)
                {
                    runsComplete = value;
                    RaisePropertyChanged(nameof(RunsComplete));
                }
            }
        }
    }
}
