using System.Diagnostics;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class representing the DACs range calibration.
    /// </summary>
    [DebuggerDisplay("Min = {Minimum}, Max = {Maximum}, Name = {Name}")]
    public class DacCalibration : BasePropertyChanged
    {
        private double minimum;
        private double maximum;
        private string name;

        /// <summary>
        /// Gets or sets the DAC minimum calibration value.
        /// </summary>
        /// <value>The min.</value>
        public double Minimum
        {
            get
            {
                return minimum;
            }

            set
            {
                // Each assignment raises both notifications even when the value is unchanged,
                // because IsOkToCalibrate depends on both bounds.
                minimum = value;
                RaisePropertyChanged(nameof(Minimum));
                RaisePropertyChanged(nameof(IsOkToCalibrate));
            }
        }

        /// <summary>
        /// Gets or sets the DAC maximum calibration value.
        /// </summary>
        /// <value>The max.</value>
        public double Maximum
        {
            get
            {
                return maximum;
            }

            set
            {
                maximum = value;
                RaisePropertyChanged(nameof(Maximum));
                RaisePropertyChanged(nameof(IsOkToCalibrate));
            }
        }

        /// <summary>
        /// Gets the name which describes the instance.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            // The setter is private, so the name can only change through SetName.
            private set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is ok to calibrate.
        /// </summary>
        public bool IsOkToCalibrate => !(minimum == maximum);

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void SetName(string name)
        {
            // Setting the name raises PropertyChanged for "Name" even when the value is the same.
            Name = name;
        }
    }
}
