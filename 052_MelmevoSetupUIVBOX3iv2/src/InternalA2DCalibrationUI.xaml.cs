/*
 * Runs a modal internal A-to-D calibration in three presses of Ok. The first press reads raw
 * values at five volts. The second reads them at twelve volts, works out how many A-to-D channels
 * are in use and checks each channel against the calibration's ranges. The third press applies the
 * calibration to the unit. The reads and the calibrate call run on a worker task, so the state
 * setters that task touches go through the Dispatcher. Every path ends in ShowMessageAndClose,
 * which closes the window and then shows the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core.Win;
using Melmevo.VBox.Setup;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using System.Threading.Tasks;
using VoltageValue = Melmevo.VBox.Setup.InternalAnalogueToDigitalCalibrationBase.VoltageValue;

namespace Melmevo.SetupUI.VBOX3iv2
{
    public partial class InternalA2DCalibrationUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the calibration object being driven. When it changes, the callback refreshes the
        /// properties derived from it.
        /// </summary>
        public static readonly DependencyProperty InternalA2DCalibrationProperty = DependencyProperty.Register(
            "InternalA2DCalibration",
            typeof(InternalAnalogueToDigitalCalibrationBase),
            typeof(InternalA2DCalibrationUI),
            new PropertyMetadata(null, InternalA2DCalibrationPropertyChangedCallback));

        // True if calibration values was outside of expected range
        public bool IsOutsideRange { get; private set; } = false;

        // message to display if calibration value was outside of expected range
        public string OutsideRangeText { get; private set; } = "";

        /// <summary>
        /// The value the user typed for the current step. It is copied into FiveVoltMeasured or
        /// TwelveVoltMeasured when Ok is pressed.
        /// </summary>
        private double measuredVoltage;
        /// <summary>
        /// The current step. It starts at FiveVolts, moves to TwelveVolts after the first good
        /// read, and ends at None once both reads exist.
        /// </summary>
        private VoltageValue voltage = VoltageValue.FiveVolts;
        /// <summary>
        /// MinMaxText and IsCalibrating are computed from InternalA2DCalibration and have no
        /// setters, so they have to be announced here.
        /// </summary>
        private static void InternalA2DCalibrationPropertyChangedCallback(DependencyObject dependencyObject,  DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is InternalA2DCalibrationUI calibrationUi)
            {
                calibrationUi.OnNotify(nameof(MinMaxText));
                calibrationUi.OnNotify(nameof(IsCalibrating));
            }
        }
        //current number of ADCs that have been read
        private A2dCalibrationChannelsCount numberOfChannels = A2dCalibrationChannelsCount.Unknown;
        /// <summary>
        /// Changing the channel count after both reads have been taken rebuilds the results and
        /// pass/fail for the new count. The setter does nothing when the value is unchanged.
        /// </summary>
        public A2dCalibrationChannelsCount NumberOfChannels
        {
            get => numberOfChannels;
            set
            {
                if (value != numberOfChannels)
                {
                    numberOfChannels = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumberOfChannels)));
                    if(AreResultsAvailable)
                        UpdateResults(numberOfChannels);
                }
            }
        }

        private bool areResultsAvailable = false;
        /// <summary>
        /// This is set from the worker task in ExecuteOk, so the write and the notification are
        /// marshalled to the UI thread. Once it is true, the next Ok press calibrates instead of
        /// reading.
        /// </summary>
        public bool AreResultsAvailable
        {
            get => areResultsAvailable;
            private set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    areResultsAvailable = value;
                    OnNotify(nameof(AreResultsAvailable));
                }));
            }
        }
        /// <summary>
        /// One entry per raw reading. It is replaced as a whole by UpdateResults and then
        /// announced.
        /// </summary>
        public List<CalibrationResult> Results { get; private set; } = new List<CalibrationResult>();
        public ICommand Cancel { get; private set; }

        /// <summary>
        /// Ok stays disabled while this is null. Nothing else here uses it.
        /// </summary>
        public ComPort Port { get; set; }

        /// <summary>
        /// Shows the integer value of the Voltage enum. The Voltage setter refreshes it.
        /// </summary>
        public string EnterValueText => $"Enter actual {(int)Voltage} volts value";

        public InternalAnalogueToDigitalCalibrationBase InternalA2DCalibration
        {
            // The getter goes through the Dispatcher because the worker task reads this dependency
            // property, and GetValue needs the owning thread.
            get => Dispatcher.Invoke(() => (InternalAnalogueToDigitalCalibrationBase)GetValue(InternalA2DCalibrationProperty));
            set => SetValue(InternalA2DCalibrationProperty, value);
        }

        private bool hasCalibrationPassed = false;
        public bool HasCalibrationPassed
        {
            get => hasCalibrationPassed;
            private set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    hasCalibrationPassed = value;
                    OnNotify(nameof(HasCalibrationPassed));
                }));
            }
        }

        /// <summary>
        /// True while a calibration object is attached.
        /// </summary>
        public bool IsCalibrating => InternalA2DCalibration != null;

        private bool isBusy = false;
        /// <summary>
        /// The setter runs on the UI thread and asks WPF to requery command states, so Ok and
        /// Cancel are disabled while work is in progress and enabled again afterwards.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    isBusy = value;
                    OnNotify(nameof(IsBusy));
                    CommandManager.InvalidateRequerySuggested();
                }));
            }
        }
        /// <summary>
        /// The setter requeries commands because CanExecuteOk refuses a value of zero.
        /// </summary>
        public double MeasuredVoltage
        {
            get => measuredVoltage;
            set
            {
                measuredVoltage = value;
                OnNotify(nameof(MeasuredVoltage));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Builds a four-line text of the calibration's five- and twelve-volt limits. It is empty
        /// when no calibration is attached.
        /// </summary>
        public string MinMaxText => InternalA2DCalibration == null ? "" : $"Five volts max = {InternalA2DCalibration._5Max}{Environment.NewLine}" +
$"Five volts min = {InternalA2DCalibration._5Min}{Environment.NewLine}" +
$"Twelve volts max = {InternalA2DCalibration._12Max}{Environment.NewLine}" +
$"Twelve volts min = {InternalA2DCalibration._12Min}";
        public ICommand Ok { get; private set; }

        public VoltageValue Voltage
        {
            get => voltage;
            set
            {
                voltage = value;
                OnNotify(nameof(EnterValueText));
            }
        }
        /// <summary>
        /// These defaults seed MeasuredVoltage for each step. The user can overwrite them before
        /// pressing Ok.
        /// </summary>
        private double FiveVoltMeasured { get; set; } = 5f;
        private double TwelveVoltMeasured { get; set; } = 12f;
        /// <summary>
        /// This stays null until the five-volt read succeeds. UpdateResults and Calibrate both
        /// expect it to be filled.
        /// </summary>
        private double[] FiveVoltRaw { get; set; }
        private double[] TwelveVoltRaw { get; set; }
        /// <summary>
        /// Fields are set directly, apart from HasCalibrationPassed, whose setter can marshal
        /// safely here because the constructor already runs on the UI thread.
        /// </summary>
        public InternalA2DCalibrationUI()
        {
            Cancel = new MelmevoCommand(ExecuteCancel, CanExecuteCancel);
            Ok = new MelmevoCommand(ExecuteOk, CanExecuteOk);
            measuredVoltage = FiveVoltMeasured;
            isBusy = false;
            areResultsAvailable = false;
            HasCalibrationPassed = false;
            InitializeComponent();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private bool CanExecuteCancel(object param) => !IsBusy;

        /// <summary>
        /// Ok needs four things: no work in progress, an attached calibration, a port, and a
        /// non-zero entered voltage.
        /// </summary>
        private bool CanExecuteOk(object param) => !IsBusy && InternalA2DCalibration != null && Port != null && MeasuredVoltage != 0;
        //collate raw ADC values and a pass/fail for the individual ADC's
        private List<CalibrationResult> GenerateResults(double[] fiveVoltsRaw, double[] twelveVoltsRaw, int numberOfChannels)
        {
            //clculate pass fail for each channel
            (bool, bool)[] passFail = InternalA2DCalibration.CheckRawValues(fiveVoltsRaw, twelveVoltsRaw, numberOfChannels);
         
            //generate calibration result class to contain the values
            List<CalibrationResult> results = new List<CalibrationResult>(fiveVoltsRaw.Length);
            // Builds one result for every five-volt reading, whatever the channel count. The
            // twelve-volt array and passFail therefore need at least as many entries.
            // results.Count equals i, so the indices run 0, 1, 2 and so on.
            for (int i = 0; i < fiveVoltsRaw.Length; i++)
            {
                results.Add(new CalibrationResult(results.Count, fiveVoltsRaw[i], passFail[i].Item1, twelveVoltsRaw[i], passFail[i].Item2));
            }

            return results;
        }

        ////check the raw ADC values all fell in an allowable range
        private bool CheckResultsOk(List<CalibrationResult> results, out List<int> invalidChannels, int numberOfChannels)
        {
            // The check passes unless some checked channel fails. With an empty list it passes.
            bool allOk = true;
            // Always assigned, so callers get an empty list when every channel passes.
            invalidChannels = new List<int>();

            for (int k = 0; k < results.Count; k++)
            {
                // Only the first numberOfChannels entries are judged. Readings beyond that count
                // never fail the check.
                if (k < numberOfChannels)
                {
                    if (!results[k].FiveVoltsOk || !results[k].TwelveVoltsOk)
                    {
                        allOk = false;
                        // Channel numbers are stored 1-based to match the result names. For
                        // example, a failure at k = 2 is reported as channel 3.
                        invalidChannels.Add(k + 1);
                    }
                }
            }
            return allOk;
        }
        
        /// <summary>
        /// Cancel closes the window with a false DialogResult and the out-of-range failure message.
        /// It does nothing while busy.
        /// </summary>
        private void ExecuteCancel(object param)
        {
            if (CanExecuteCancel(param))
                ShowMessageAndClose("Calibration failed.  Values were outside of valid range.", false);
        }

        /// <summary>
        /// The branch taken depends on AreResultsAvailable and Voltage. Five volts, then twelve
        /// volts, then calibrate.
        /// </summary>
        private void ExecuteOk(object param)
        {
            if (CanExecuteOk(param))
            {
                IsBusy = true;
                // The serial reads and the calibration run off the UI thread. IsBusy keeps the
                // commands disabled until the task finishes.
                Task.Factory.StartNew(() => 
                {
                    if (!AreResultsAvailable)
                    {
                        switch (Voltage)
                        {
                            //read ADCs at 5volts
                            case VoltageValue.FiveVolts:
                                // The entered value is stored before reading, so the later
                                // Calibrate call pairs it with these raw readings.
                                FiveVoltMeasured = MeasuredVoltage;
                                if (InternalA2DCalibration.GetRawReadings(out double[] fiveVoltRaw))
                                {
                                    // The readings are copied into a new array that this window
                                    // owns.
                                    FiveVoltRaw = new double[fiveVoltRaw.Length];
                                    for (int i = 0; i < fiveVoltRaw.Length; i++)
                                        FiveVoltRaw[i] = fiveVoltRaw[i];

                                    // Moves the form to the twelve-volt step and pre-fills the
                                    // default or previously entered twelve-volt value.
                                    Voltage = VoltageValue.TwelveVolts;
                                    MeasuredVoltage = TwelveVoltMeasured;
                                }
                                else
                                    ShowMessageAndClose("Calibration failed.  An error occurred when reading raw five volt values.");
                                break;

                            //read ADCs at 12volts
                            case VoltageValue.TwelveVolts:
                                TwelveVoltMeasured = MeasuredVoltage;
                                if (InternalA2DCalibration.GetRawReadings(out double[] twelveVoltRaw))
                                {
                                    TwelveVoltRaw = new double[twelveVoltRaw.Length];
                                    for (int i = 0; i < twelveVoltRaw.Length; i++)
                                        TwelveVoltRaw[i] = twelveVoltRaw[i];

                                    // None matches neither case in the switch, so no further reads
                                    // can happen. From here on, Ok calibrates.
                                    Voltage = VoltageValue.None;

                                    AreResultsAvailable = true;
                                    // AreResultsAvailable is set first, so the NumberOfChannels
                                    // setter may regenerate results. The next line is still needed
                                    // because the setter skips the work when the detected count
                                    // equals the current one.
                                    NumberOfChannels = GetNumberOfChannel((double[])FiveVoltRaw.Clone(), (double[])TwelveVoltRaw.Clone());
                                    UpdateResults(NumberOfChannels);
                                }
                                else
                                    ShowMessageAndClose("Calibration failed.  An error occurred when reading raw twelve volt values.");
                                break;
                        }
                    }
                    else
                    {
                        // apply A2D calibration to VBOX
                        if (InternalA2DCalibration.Calibrate(FiveVoltMeasured, FiveVoltRaw, TwelveVoltMeasured, TwelveVoltRaw))
                            ShowMessageAndClose("Calibration complete", true);
                        else
                            ShowMessageAndClose("Calibration failed.");
                    }

                    // Resets the busy state on paths that do not close the window.
                    // ShowMessageAndClose also clears it.
                    IsBusy = false;
                });
            }
        }       
       
        // deduces number of A2Ds on VBOX by looking for the number of non zero 5volts and non 12volts channels
        // assumption is the number of A2Ds used will always be at least the highest value thats not zero
        // i.e. if A2D has 4 channels and user only uses channel 4, channels 1-3 will still return a raw reading not equal to zero
        // and values will be different between 5volts and 12volts because of ADC#'s own tolerance channels but not calibrated VBOX
        private A2dCalibrationChannelsCount GetNumberOfChannel(double[] fiveVolts, double[] twelveVolts)
        {
            // Counts the positions whose five- and twelve-volt raw values differ beyond a
            // tolerance of 1e-11. For example, with four readings where only positions 1 and 3
            // change, the count is 2.
            int count = 0;

            for (int i = 0; i < fiveVolts.Length; i++)
            {
                if (Core.Maths.Compare(fiveVolts[i], twelveVolts[i], 1e-11) != 0)
                    count += 1;
            }

            // When no reading changed between the two voltages, four channels are assumed.
            if (count == 0)
                count = 4;

            // The count is cast straight to the enum.
            return (A2dCalibrationChannelsCount)count; 
        }

        private void UpdateResults(A2dCalibrationChannelsCount channelCount)
        {
            // if results list has not yet been init or needs updating due to change in num A2Ds detected
            int numCount = (int)(channelCount == 0 ? A2dCalibrationChannelsCount.Four : channelCount);
            // Regenerates the whole list from the stored raw arrays. Both reads must therefore
            // have succeeded before this runs.
            Results = GenerateResults(FiveVoltRaw, TwelveVoltRaw, numCount);
            OnNotify(nameof(Results));
            // Fills invalidChannels with the 1-based numbers of the channels that failed among the
            // first numCount.
            HasCalibrationPassed = CheckResultsOk(Results, out List<int> invalidChannels, numCount);
            if (!HasCalibrationPassed)
            {
                // Only ever set to true here. A later passing recount leaves the earlier flag and
                // text in place.
                IsOutsideRange = true;
                // For example, failures on channels 2 and 4 give "Channels - 2, 4 have failed
                // calibration." followed by the question.
                OutsideRangeText = $"Channels - {string.Join(", ", invalidChannels)} have failed calibration.{Environment.NewLine}Do you wish to use these values anyway?";
                OnNotify(nameof(IsOutsideRange));
                OnNotify(nameof(OutsideRangeText));
            }
        }

        /// <summary>
        /// With no argument, it raises PropertyChanged for the calling member's name.
        /// </summary>
        private void OnNotify([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs on the UI thread so the worker task can call it. It sets DialogResult and closes
        /// the window before showing the message. result defaults to false.
        /// </summary>
        private void ShowMessageAndClose(string msg, bool result = false)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;
                DialogResult = result;
                Close();
                MessageBox.Show(msg);
            }));
        }
    }
    /// <summary>
    /// One row of calibration output for display.
    /// </summary>
    public struct CalibrationResult
    {
        internal CalibrationResult(int index, double fiveVoltsRaw, bool fiveVoltsOk, double twelveVoltsRaw, bool twelveVoltsOk)
        {
            // The name is 1-based, so index 0 becomes "A to D 1".
            Name = string.Format("A to D {0}", index + 1);
            // The raw values are cast to int, which drops any fractional part.
            FiveVoltsRaw = (int)fiveVoltsRaw;
            FiveVoltsOk = fiveVoltsOk;
            TwelveVoltsRaw = (int)twelveVoltsRaw;
            TwelveVoltsOk = twelveVoltsOk;
        }
        public string Name { get; private set; }

        public int FiveVoltsRaw { get; private set; }

        public bool FiveVoltsOk { get; private set; }

        public int TwelveVoltsRaw { get; private set; }

        public bool TwelveVoltsOk { get; private set; }
    }
}
