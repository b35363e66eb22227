using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Melmevo.Core;
using Melmevo.Utilities;
using VTSWifiDataCollector.Properties;

namespace VTSWifiDataCollector
{
    /// <summary>
    /// The main window's logic: the Drabetix details and file format choice, the server the VDMS
    /// units send their results to (address and port of the server settings), and each result
    /// received parsed and written as a CSV or TSV report into the output folder.
    /// </summary>
    internal class MainWindowViewModel : BasePropertyChanged, IDisposable
    {
        private readonly object saving = new object();
        private readonly List<string> exceptionLog = new List<string>();
        private VdmsResultServer server;
        private bool isConnected;
        private string statusMessage;
        private SerialDataModel lastResult;

        public MainWindowViewModel()
        {
            this.ConnectCommand = new MelmevoCommand(p => this.Connect(), p => !this.IsConnected);
            this.DisconnectCommand = new MelmevoCommand(p => this.Disconnect(), p => this.IsConnected);
        }

        public DrabetixData Drabetix { get; } = new DrabetixData();

        public Array FileFormats => Enum.GetValues(typeof(FileFormatPrefix));

        public Array OutputFileTypes => Enum.GetValues(typeof(OutputFileType));

        public MelmevoCommand ConnectCommand { get; }

        public MelmevoCommand DisconnectCommand { get; }

        /// <summary>The server's IP address as the address control of the server settings holds it.</summary>
        public uint ServerAddress
        {
            get => Settings.Default.ServerAddress;
            set
            {
                Settings.Default.ServerAddress = value;
                this.RaisePropertyChanged(nameof(this.ServerAddress));
            }
        }

        public int ServerPort
        {
            get => Settings.Default.ServerPort;
            set
            {
                Settings.Default.ServerPort = value;
                this.RaisePropertyChanged(nameof(this.ServerPort));
            }
        }

        public string OutputFolder
        {
            get => Settings.Default.OutputFolder;
            set
            {
                Settings.Default.OutputFolder = value;
                this.RaisePropertyChanged(nameof(this.OutputFolder));
            }
        }

        /// <summary>The report file name with its placeholders ({VIN}, {YYYY}, {MM}, {DD}, {hh}, {mm}, {ss}, {FC}, {LC}, ...).</summary>
        public string OutputFilenameFormat
        {
            get => Settings.Default.OutputFilenameFormat;
            set
            {
                Settings.Default.OutputFilenameFormat = value;
                this.RaisePropertyChanged(nameof(this.OutputFilenameFormat));
            }
        }

        public OutputFileType OutputFileType
        {
            get => Settings.Default.OutputFileType;
            set
            {
                Settings.Default.OutputFileType = value;
                this.RaisePropertyChanged(nameof(this.OutputFileType));
            }
        }

        public bool IsConnected
        {
            get => this.isConnected;
            private set
            {
                this.isConnected = value;
                this.RaisePropertyChanged(nameof(this.IsConnected));
                this.ConnectCommand.RaiseCanExecuteChanged();
                this.DisconnectCommand.RaiseCanExecuteChanged();
            }
        }

        public string StatusMessage
        {
            get => this.statusMessage;
            private set
            {
                this.statusMessage = value;
                this.RaisePropertyChanged(nameof(this.StatusMessage));
            }
        }

        /// <summary>The last result written, as <see cref="SerialDataModel"/> reads it.</summary>
        public SerialDataModel LastResult
        {
            get => this.lastResult;
            private set
            {
                this.lastResult = value;
                this.RaisePropertyChanged(nameof(this.LastResult));
            }
        }

        /// <summary>The results that could not be written, each with the reason.</summary>
        public IList<string> ExceptionLog
        {
            get
            {
                lock (this.exceptionLog)
                {
                    return this.exceptionLog.ToArray();
                }
            }
        }

        /// <summary>Starts the server once the output folder is set and exists; the status tells what stopped it.</summary>
        public void Connect()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                this.StatusMessage = Resources.OuputFolderNotConfiguredWarning;
                return;
            }

            if (!Directory.Exists(this.OutputFolder))
            {
                this.StatusMessage = Resources.OuputFolderNotExistsConfiguredWarning;
                return;
            }

            var newServer = new VdmsResultServer(new IPAddress(this.ServerAddress), this.ServerPort, this.SaveResult);
            try
            {
                newServer.Start();
            }
            catch (SocketException e)
            {
                newServer.Dispose();
                this.StatusMessage = string.Format(Resources.ServerSettingsError, e.Message);
                return;
            }

            this.server = newServer;
            this.IsConnected = true;
            this.StatusMessage = string.Format(Resources.ServerIsConnected, new IPAddress(this.ServerAddress), this.ServerPort);
        }

        public void Disconnect()
        {
            this.server?.Dispose();
            this.server = null;
            this.IsConnected = false;
            this.StatusMessage = string.Empty;
        }

        public void SaveSettings()
        {
            Settings.Default.Save();
        }

        public void Dispose()
        {
            this.server?.Dispose();
        }

        /// <summary>
        /// Parses one result and writes it as the chosen report. A result that can't be parsed or
        /// written is logged with the reason and nothing is written for it.
        /// </summary>
        internal void SaveResult(string result)
        {
            lock (this.saving)
            {
                try
                {
                    var model = new SerialDataModel(result);
                    if (this.OutputFileType == OutputFileType.Tsv)
                    {
                        new TsvFileWriter(result, this.OutputFolder, this.OutputFilenameFormat, this.Drabetix).Save();
                    }
                    else
                    {
                        new CsvFileWriter().Save(result, this.OutputFolder, this.OutputFilenameFormat, this.Drabetix);
                    }

                    this.LastResult = model;
                }
                catch (Exception e)
                {
                    lock (this.exceptionLog)
                    {
                        this.exceptionLog.Add(DateTime.Now + " " + result + ": " + e.Message);
                    }

                    this.StatusMessage = string.Format(Resources.RunTimeErrorWhileFileWriting, e.Message);
                }
            }
        }
    }
}
