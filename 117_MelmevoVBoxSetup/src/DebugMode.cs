/*
 * Records live VBox data from a serial port into a text log while the user has logging switched
 * on. A save dialog command picks the file. A second command, taking a bool or a bool string,
 * starts or stops logging on a background task. Starting passes the flag to the port's
 * FakeSerialTx_StandardProtocol, opens the file afresh and subscribes to the port's property
 * changes; each later VBoxData change is written as one space-separated row after a one-time
 * header block, then flushed. WriterLock serialises opening, closing and writing, and property
 * changes are raised through the WPF dispatcher so they reach the UI from any thread.
 */
namespace Melmevo.VBox.Setup
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using Task = System.Threading.Tasks.Task;
    using Microsoft.Win32;

    #endregion Using Directives

    public class DebugMode : Melmevo.Utilities.BasePropertyChanged
    {
        private VBoxData VBoxData;
        /// <summary>
        /// Guards Writer, HeaderRequired and the size counter between the logging task and
        /// whichever thread raises the port's events.
        /// </summary>
        private System.Object WriterLock { get; set; }
        /// <summary>
        /// Set true on every start so the first row written to a newly opened file is preceded by
        /// the header block.
        /// </summary>
        private bool HeaderRequired { get; set; }
        private ComPort Port { get; set; }

        private bool isLoggingDebugInformation = false;
        public bool IsLoggingDebugInformation
        {
            get
            {
                return isLoggingDebugInformation;
            }
            private set
            {
                isLoggingDebugInformation = value;
                // The setter is called from the background task in StartStopDebug, so the
                // notification is marshalled to the UI thread with Invoke, which waits until it
                // has been raised.
                System.Windows.Application.Current.Dispatcher.Invoke(() => RaisePropertyChanged("IsLoggingDebugInformation"));
            }
        }

        private long debugFileSize = 0;
        private string debugFileName = String.Empty;
        private System.Threading.AutoResetEvent WriterResetEvent = new System.Threading.AutoResetEvent(false);

        public string DebugFileName
        {
            get 
            {
                return debugFileName; 
            }
            set 
            { 
                debugFileName = value;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    RaisePropertyChanged("DebugFileName");
                    // Refreshing commands makes CanLogDebugInformation run again, so the log
                    // command becomes enabled once a file in an existing folder is chosen.
                    CommandHelper.RefreshCommands();
                });
            }
        }
        public ICommand SetDebugFile { get; set; }
        public ICommand LogDebugInformation { get; set; }
        public string DebugFileSize
        {
            get 
            {
                return debugFileSize.ToFileSizeString();
            }
        }

        private long DebugFileSizeBytes
        {
            get
            {
                return debugFileSize;
            }
            set
            {
                debugFileSize = value;
                // Rows are written off the UI thread, so this notification also goes through the
                // dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    RaisePropertyChanged("DebugFileSizeBytes");
                });
            }
        }
        #region Constructor(s)
        public DebugMode(ComPort comPort)
        {
            this.SetDebugFile = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSetDebugFile, this.CanSetDebugFile);
            this.LogDebugInformation = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteLogDebugInformation, this.CanLogDebugInformation);
            this.WriterLock = new Object();
            this.HeaderRequired = true;
            this.Port = comPort;
            // The thread is given the parameterless WriteData loop; constructing it does not start
            // it.
            this.WriterThread = new System.Threading.Thread(this.WriteData);
        }
        #endregion Constructor(s)

        #region Debug Support
        private bool CanSetDebugFile(object param)
        {
            // The file cannot be changed while logging, since the open writer belongs to the
            // current file.
            return !this.IsLoggingDebugInformation;
        }

        private void ExecuteSetDebugFile(object param)
        {
            SaveFileDialog dialog = new SaveFileDialog()
            {
                AddExtension = true,
                Filter = FileRoutines.Resources.VboFilter
            };

            // ShowDialog returns true only when the user confirmed a name; on cancel DebugFileName
            // keeps its old value.
            if (dialog.ShowDialog().Value)
            {
                this.DebugFileName = dialog.FileName;
            }
        }

        private bool CanLogDebugInformation(object param)
        {
            return IsFileNameValid(this.DebugFileName);
        }

        private void ExecuteLogDebugInformation(object param)
        {            
            bool parseSuccess = false;
            bool startLogging = false;

            // A string is parsed case-insensitively, so "true" starts and "False" stops, while
            // "yes", null or any other type does nothing.
            if (param is string)
            {
                parseSuccess = Boolean.TryParse((string)param, out startLogging);
            }
            else if (param is bool)
            {
                startLogging = (bool)param;
                parseSuccess = true;
            }

            if (parseSuccess)
            {
                if (IsFileNameValid(this.DebugFileName))
                {
                    // Runs on a task so the port call and file opening stay off the UI thread; the
                    // debugFileName field is read when the task runs, not when the command fired.
                    Task.Factory.StartNew(
                        () =>
                            {
                                StartStopDebug(startLogging, this.debugFileName, this.Port);
                            });
                }
            }
        }

        private bool IsFileNameValid(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }
            else
            {
                // Only the folder must exist; the file may be new, because StartStopDebug creates
                // or overwrites it.
                var file = new FileInfo(fileName);
                return file.Directory.Exists;
            }
        }

        private void StartStopDebug(bool startLogging, string fileName, ComPort port)
        {
            // The flag changes before the lock is taken, so an event already waiting on the lock
            // after a stop sees it false and writes nothing.
            this.IsLoggingDebugInformation = startLogging;
            lock (this.WriterLock)
            {
                port.FakeSerialTx_StandardProtocol(startLogging);
                // Any earlier file is closed on both start and stop; the reference is kept, and
                // after a stop only the logging flag keeps rows away from the closed writer.
                if (this.Writer != null)
                {
                    this.Writer.Close();
                    this.Writer.Dispose();
                }

                if (startLogging)
                {
                    // append is false, so an existing file is truncated; text is encoded with
                    // Windows code page 1252.
                    this.Writer = new StreamWriter(fileName, false, Encoding.GetEncoding(1252));
                    this.DebugFileSizeBytes = 0;
                    this.HeaderRequired = true;
                    // Removing before adding leaves a single subscription when logging is started
                    // twice in a row.
                    port.PropertyChanged -= this.port_PropertyChanged;
                    port.PropertyChanged += this.port_PropertyChanged;
                }
                else
                {
                    port.PropertyChanged -= this.port_PropertyChanged;
                }
            }
        }

        private void port_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.Equals(e.PropertyName, "VBoxData"))
            {
                // A quick exit, without locking, for events that arrive before any file has been
                // opened.
                if (this.Writer != null)
                {
                    lock (this.WriterLock)
                    {
                        if (this.isLoggingDebugInformation)
                        {
                            VBoxData vboxData = (VBoxData)this.Port.VBoxData.Clone();
                            // The header is written from the first snapshot after a start, then
                            // HeaderRequired stays false until the next start.
                            if (this.HeaderRequired)
                            {
                                this.HeaderRequired = false;
                                this.WriteHeader(vboxData);
                            }

                            WriteData(vboxData);
                            // Flushing after each row keeps the file on disk up to date while
                            // logging continues.
                            this.Writer.Flush();
                        }
                    }
                }
            }
        }
        #endregion Debug Support

        #region Writer Thread

        TextWriter Writer { get; set; }
        System.Threading.Thread WriterThread { get; set; }
        /// <summary>
        /// Loops forever: each signal of WriterResetEvent writes one row from the VBoxData field
        /// under the same lock and header rule as port_PropertyChanged.
        /// </summary>
        void WriteData()
        {
            while (true)
            {
                this.WriterResetEvent.WaitOne();
                lock (this.WriterLock)
                {
                    VBoxData vboxData = (VBoxData)this.VBoxData.Clone();
                    if (this.HeaderRequired)
                    {
                        this.HeaderRequired = false;
                        this.WriteHeader(vboxData);
                    }

                    WriteData(vboxData);
                    this.Writer.Flush();
                }
            }
        }

        private void WriteData(VBoxData data)
        {
            int sats = data.Satellites;
            // Status flags are added above the satellite count: WavFile 256, Dgps 128,
            // BrakeTrigger 64, DualAntenna 32. For example 9 satellites with Dgps and DualAntenna
            // gives 9 + 128 + 32 = 169.
            if (data.WavFile) sats += 1 << 8;
            if (data.Dgps) sats += 1 << 7;
            if (data.BrakeTrigger) sats += 1 << 6;
            if (data.DualAntenna) sats += 1 << 5;

            // Each value is followed by one space, in the same order as the column names written
            // by WriteHeader.
            this.Writer.Write(String.Format("{0} ", Satellites.ToVboString(sats)));
            this.Writer.Write(String.Format("{0} ", TimeSeconds.ToUtcVboString((double)data.UtcTime)));
            this.Writer.Write(String.Format("{0} ", LatitudeMinutes.ToVboString((double)data.LatitudeYMinutes)));
            this.Writer.Write(String.Format("{0} ", LongitudeMinutes.ToVboString((double)data.LongitudeXMinutes)));
            this.Writer.Write(String.Format("{0} ", SpeedKilometresPerHour.ToVboString((double)data.SpeedKilometresPerHour)));
            this.Writer.Write(String.Format("{0} ", Heading.ToVboString(data.Heading)));
            // Height is formatted with AlwaysShowSign, unlike the other columns.
            this.Writer.Write(String.Format("{0} ", DistanceMetres.ToVboString((double)data.HeightMetres, ToStringOptions.AlwaysShowSign)));
            this.Writer.Write(String.Format("{0} ", SpeedKilometresPerHour.ToVerticalVelocityVboString((double)data.VerticalVelocityKilometresPerHour)));
            this.Writer.Write(String.Format("{0} ", SolutionType.ToVboString((sbyte)data.SolutionType)));
            this.Writer.Write(String.Format("{0} ", SpeedKilometresPerHour.ToVboString((double)data.SpeedQualityKilometersPerHour)));
            this.Writer.WriteLine();
            // The size grows by a fixed 94 per row instead of the count of characters actually
            // written.
            this.DebugFileSizeBytes += 94;
        }

        private void WriteHeader(VBoxData data)
        {
            // The first line uses the local date and time in the current culture's short formats.
            this.Writer.WriteLine(String.Format("File created on {0} at {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()));
            this.Writer.WriteLine();
            this.Writer.WriteLine("[header]");
            this.Writer.WriteLine("satellites");
            this.Writer.WriteLine("time");
            this.Writer.WriteLine("latitude");
            this.Writer.WriteLine("longitude");
            this.Writer.WriteLine("velocity kmh");
            this.Writer.WriteLine("heading");
            this.Writer.WriteLine("height");
            this.Writer.WriteLine("vertical velocity kmh");
            this.Writer.WriteLine("solution type");
            this.Writer.WriteLine("velocity quality kmh");
            this.Writer.WriteLine();
            this.Writer.WriteLine("[column names]");
            // Column names sit on one space-separated line matching the ten values WriteData emits
            // per row.
            this.Writer.WriteLine("sats time lat long velocity heading height vert-vel solution-type vel-quality");
            this.Writer.WriteLine("[data]");
            // Assigned rather than added, because the header begins a freshly opened file and each
            // row then adds its fixed amount to this base.
            this.DebugFileSizeBytes = 84;
        }

        #endregion Writer Thread       
    }
}
