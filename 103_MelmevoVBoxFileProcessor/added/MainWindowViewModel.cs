namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.Utilities;
    using Melmevo.VBoxFileProcessor.Persistence;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
    using Details = Melmevo.FileRoutines.MelmevoDataFile.File.Details;
    using Strings = Melmevo.VBoxFileProcessor.Properties.Resources;

    /// <summary>
    /// The run that the main window drives: the input file(s) read, the chosen plug-in given the
    /// details of each (its own check reports what is missing) and applied to its samples, and the
    /// result written through the chosen export, one <see cref="SaveAsynchParameter"/> per file.
    /// Without a plug-in the input goes to the export as it was read.
    /// </summary>
    [CLSCompliant(false)]
    public class MainWindowViewModel : BasePropertyChanged
    {
        private readonly List<FileProcessorExportBase> allExports;
        private readonly List<ParsedData> inputs = new List<ParsedData>();
        private VBoxFileProcessorPluginBase plugin;
        private FileProcessorExportBase selectedExport;
        private string message;
        private double progress;
        private bool busy;

        public MainWindowViewModel(IEnumerable<FileProcessorExportBase> exports)
        {
            this.allExports = exports.ToList();
            this.selectedExport = this.Exports.FirstOrDefault();
        }

        /// <summary>
        /// Gets or sets the view model of the plug-in picked in the window (its Plugin's
        /// ViewModel, bound to the view shown), or null for none; picking one checks the files
        /// already open against it.
        /// </summary>
        public VBoxFileProcessorPluginBase Plugin
        {
            get
            {
                return this.plugin;
            }

            set
            {
                if (this.plugin != value)
                {
                    this.plugin = value;
                    if (value != null && this.GetOtherPlugin != null)
                    {
                        value.GetOtherPlugin = this.GetOtherPlugin;
                    }

                    this.OnPropertyChanged(nameof(this.Plugin));
                    this.InputsOrPluginChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether several input files may be opened: where the chosen
        /// plug-in expects them, or where no plug-in is chosen.
        /// </summary>
        /// <summary>
        /// How the picked plug-in reaches the plug-ins it runs inside itself (the catalogue's
        /// <see cref="PluginCatalogue.GetOtherPlugin"/>).
        /// </summary>
        public Func<Type, Details, VBoxFileProcessorPluginBase> GetOtherPlugin { get; set; }

        public bool ExpectsMultipleFiles => this.plugin == null || this.plugin.ExpectsMultipleFiles;

        /// <summary>Gets the names of the input files open.</summary>
        public IEnumerable<string> InputFileNames => this.inputs.Select(c => c.Details.TheFile.FullName).ToList();

        /// <summary>
        /// Gets the exports the save step offers: the file types the chosen plug-in names
        /// (FileTypesSupported), else the public ones, and all of them for several input files.
        /// </summary>
        public IEnumerable<FileProcessorExportBase> Exports
        {
            get
            {
                List<string> fileTypes = this.plugin?.FileTypesSupported;
                return this.allExports.Where(c => fileTypes != null
                    ? fileTypes.Any(t => string.Equals(t, c.FileExtension, StringComparison.OrdinalIgnoreCase))
                    : c.IsPublic || this.inputs.Count > 1).ToList();
            }
        }

        /// <summary>Gets or sets the export the output is written through.</summary>
        public FileProcessorExportBase SelectedExport
        {
            get
            {
                return this.selectedExport;
            }

            set
            {
                if (this.selectedExport != value)
                {
                    this.selectedExport = value;
                    this.OnPropertyChanged(nameof(this.SelectedExport));
                }
            }
        }

        /// <summary>Gets the outcome of the last step: what is missing, an error, or that processing is complete.</summary>
        public string Message
        {
            get
            {
                return this.message;
            }

            private set
            {
                this.message = value;
                this.OnPropertyChangedUI(nameof(this.Message));
            }
        }

        /// <summary>Gets the percentage of the output written.</summary>
        public double Progress
        {
            get
            {
                return this.progress;
            }

            private set
            {
                this.progress = value;
                this.OnPropertyChangedUI(nameof(this.Progress));
            }
        }

        /// <summary>Gets a value indicating whether files are being read or written.</summary>
        public bool Busy
        {
            get
            {
                return this.busy;
            }

            private set
            {
                this.busy = value;
                this.OnPropertyChangedUI(nameof(this.Busy));
            }
        }

        /// <summary>
        /// Reads the input file(s), in place of those open before. One file only, unless
        /// <see cref="ExpectsMultipleFiles"/>. Gives false, with the message set, when a file
        /// is missing or cannot be read.
        /// </summary>
        public async Task<bool> OpenFilesAsync(IEnumerable<string> fileNames)
        {
            var names = fileNames.ToList();
            if (!this.ExpectsMultipleFiles && names.Count > 1)
            {
                names = names.Take(1).ToList();
            }

            this.inputs.Clear();
            this.Busy = true;
            this.Message = Strings.FileLoadMessage;
            try
            {
                foreach (string name in names)
                {
                    ParsedData data = System.IO.File.Exists(name) ? await Load(name).ConfigureAwait(false) : null;
                    if (data == null)
                    {
                        this.inputs.Clear();
                        this.Message = System.IO.File.Exists(name) ? string.Format(CultureInfo.CurrentCulture, Strings.ErrorWhileProcessing, name) : Strings.FileNotFound;
                        return false;
                    }

                    this.inputs.Add(data);
                }
            }
            finally
            {
                this.Busy = false;
                this.OnPropertyChangedUI(nameof(this.InputFileNames));
                this.InputsOrPluginChanged();
            }

            return true;
        }

        /// <summary>
        /// Runs the chosen plug-in on each input file and writes the output through the chosen
        /// export: to <paramref name="outputFileName"/> for one file, or for several, to the
        /// file of each input's name and the export's extension in that name's folder. Gives
        /// false, writing nothing, when the plug-in's or the export's check reports a problem
        /// or an output would overwrite an input.
        /// </summary>
        public async Task<bool> ProcessAsync(string outputFileName)
        {
            FileProcessorExportBase export = this.SelectedExport;
            if (this.inputs.Count == 0 || export == null)
            {
                return false;
            }

            var runs = new List<(ParsedData Data, Details Details, string Output)>();
            for (int i = 0; i < this.inputs.Count; i++)
            {
                string output = this.inputs.Count == 1
                    ? outputFileName
                    : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(outputFileName)), Path.GetFileNameWithoutExtension(this.inputs[i].Details.TheFile.Name) + "." + export.FileExtension);
                if (this.inputs.Any(c => string.Equals(c.Details.TheFile.FullName, Path.GetFullPath(output), StringComparison.OrdinalIgnoreCase)))
                {
                    this.Message = Strings.OutputFileSameAsInput;
                    return false;
                }

                // Each run starts from the file as it was opened: the export writes the run's
                // channels into the file data it is handed, so it is handed a copy of the details.
                ParsedData opened = this.inputs[i];
                var data = new ParsedData { Data = opened.Data, CalculatedData = opened.CalculatedData, Details = (Details)opened.Details.Clone(), VbbFile = opened.VbbFile };
                runs.Add((data, data.Details, output));
            }

            // Every plug-in and the export see the details the one before gave out; any problem
            // stops the run before a file is written. A plug-in adds its channels to the details
            // it is given, so it checks a copy of the file's own.
            var checkedRuns = new List<(ParsedData Data, Details Details, string Output)>();
            foreach (var run in runs)
            {
                Details outgoing = run.Details;
                if (this.plugin != null)
                {
                    outgoing = this.plugin.CheckIncomingData((Details)run.Details.Clone(), false, this.inputs.Count > 1 ? this.inputs.Count : 0);
                    if (this.plugin.HasError)
                    {
                        this.Message = !string.IsNullOrEmpty(this.plugin.BaseLevelValidationMessage) ? this.plugin.BaseLevelValidationMessage : this.plugin.Validate(string.Empty);
                        return false;
                    }
                }

                string missing = export.CheckIncomingData(outgoing);
                if (!string.IsNullOrEmpty(missing))
                {
                    this.Message = missing;
                    return false;
                }

                checkedRuns.Add((run.Data, outgoing, run.Output));
            }

            this.Busy = true;
            this.Message = Strings.ProgressStatusProcessing;
            this.Progress = 0;
            try
            {
                this.plugin?.OnBeforeDoWork();

                // The export's lane settings are this run's: the plug-in's, or the defaults without one.
                export.VbcExportWithNoSmoothing = this.plugin?.VbcNoSmoothing ?? false;
                export.ReferencePointPosition = this.plugin?.VbcReferencePosition ?? default;
                export.SecondaryFileData = this.plugin?.SecondaryFileDataForOutput;

                // Each file is written on a thread of its own: the multi-file export takes its
                // turn by the thread's name, which it sets from the file's name.
                await Task.WhenAll(checkedRuns.Select(run => RunOnOwnThread(() =>
                {
                    IEnumerable<Sample> samples = run.Data.Samples;
                    if (this.plugin != null)
                    {
                        // A copy too: plug-ins that run others inside themselves check them
                        // against these details, which adds the same channels again.
                        samples = this.plugin.DoWork((Details)run.Details.Clone(), samples, new AdditionalFileInformations());
                    }

                    this.Save(export, new SaveAsynchParameter(run.Data, run.Output, run.Details, samples));
                }))).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.Message = string.Format(CultureInfo.CurrentCulture, Strings.ErrorWhileProcessing, ex.Message);
                return false;
            }
            finally
            {
                this.Busy = false;
            }

            this.Message = Strings.ProcessComplete;
            return true;
        }

        private static Task<ParsedData> Load(string fileName)
        {
            // Every channel of the file, none calculated (as the VBO reader loads them); the
            // completion is handed to the loader before it starts, so it is never missed.
            var done = new TaskCompletionSource<ParsedData>();
            MelmevoDataFile.Load(MelmevoDataFile.GetAllChannels(), RequiredCalculatedChannel.None, fileName, e => done.TrySetResult(e.ParsedData));
            return done.Task;
        }

        private static Task RunOnOwnThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return done.Task;
        }

        private void Save(FileProcessorExportBase export, SaveAsynchParameter parameter)
        {
            export.FileSave(parameter.OriginalData, parameter.ModifiedDetails, parameter.ModifiedSamples, parameter.OutputFileName, p =>
            {
                this.Progress = p;
                return true;
            });
        }

        /// <summary>
        /// Shares the channels of several files with the plug-ins (MultipleFileInfo), checks the
        /// files against the chosen plug-in and offers the exports that fit.
        /// </summary>
        private void InputsOrPluginChanged()
        {
            if (this.inputs.Count > 1)
            {
                var files = this.inputs.Select(c => new MultipleFileInfo.FileInfo(c.Details.TheFile.Name, c.Details.StartUtcTime, c.Details.EndUtcTime, c.Details.LogRateHz, c.Details.LineCount, c.Details.AVIFileBase, c.Details.AVIFileExtension)).ToList();
                VBoxChannel union = this.inputs.Aggregate(VBoxChannel.None, (a, c) => a | c.Details.AvailableChannels);
                VBoxChannel intersection = this.inputs.Skip(1).Aggregate(this.inputs[0].Details.AvailableChannels, (a, c) => a & c.Details.AvailableChannels);
                List<CanChannel> canUnion = this.inputs.SelectMany(c => c.Details.AvailableCanChannels).GroupBy(c => c.Name.ToUpperInvariant()).Select(c => c.First()).ToList();
                List<CanChannel> canIntersection = canUnion.Where(c => this.inputs.All(f => f.Details.AvailableCanChannels.Any(x => string.Equals(x.Name, c.Name, StringComparison.OrdinalIgnoreCase)))).ToList();
                var shared = new MultipleFileInfo(files, union, canUnion, intersection, canIntersection);
                foreach (var input in this.inputs)
                {
                    input.Details.CustomObject = shared;
                }
            }

            if (this.plugin != null && this.inputs.Count > 0)
            {
                foreach (var input in this.inputs)
                {
                    this.plugin.CheckIncomingData((Details)input.Details.Clone(), false, this.inputs.Count > 1 ? this.inputs.Count : 0);
                }

                this.Message = this.plugin.BaseLevelValidationMessage;
            }

            this.OnPropertyChangedUI(nameof(this.ExpectsMultipleFiles));
            this.OnPropertyChangedUI(nameof(this.Exports));
            if (this.SelectedExport == null || !this.Exports.Contains(this.SelectedExport))
            {
                this.SelectedExport = this.Exports.FirstOrDefault();
            }
        }
    }
}
