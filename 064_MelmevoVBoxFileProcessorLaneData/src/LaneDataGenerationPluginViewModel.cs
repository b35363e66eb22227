using BaseGlobal = Melmevo.Global;
using Microsoft.Win32;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Libraries.Adas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin
{
    /// <summary>
    /// Defines the <see cref="LaneDataGenerationPluginViewModel" />
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAO",
        ProductName = "Lane Data Generation",
        RequiresRegistration = false)]
    [DataContract]
    public class LaneDataGenerationPluginViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// Defines the atStart
        /// </summary>
        [DataMember]
        private bool atStart = true;

        /// <summary>
        /// Defines the atMiddle
        /// </summary>
        [DataMember]
        private bool atMiddle = false;

        /// <summary>
        /// Defines the atEnd
        /// </summary>
        [DataMember]
        private bool atEnd = false;

        /// <summary>
        /// Defines the noSmoothing
        /// </summary>
        [DataMember]
        private bool noSmoothing = false;

        /// <summary>
        /// Defines the loadFileCommand
        /// </summary>
        public Melmevo.Core.MelmevoCommand loadFileCommand;

        /// <summary>
        /// Defines the secondaryFileData
        /// </summary>
        private List<FileRoutines.Sample> secondaryFileData;

        /// <summary>
        /// Defines the loadedVboFile
        /// </summary>
        private string loadedVboFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="LaneDataGenerationPluginViewModel"/> class.
        /// </summary>
        public LaneDataGenerationPluginViewModel() : base()
        {

        }

        /// <summary>
        /// Gets a value indicating whether PluginRequiresMainSoftwareRegistration
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration => false;

        /// <summary>
        /// Gets the Category
        /// </summary>
        public override Category Category => Category.Input;

        /// <summary>
        /// Gets the Title
        /// </summary>
        public override string Title => Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.Properties.LaneDataGenerationResources.Title;

        /// <summary>
        /// Gets the Description
        /// </summary>
        public override string Description => Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.Properties.LaneDataGenerationResources.Description;

        /// <summary>
        /// Gets the RequiredStandardChannel
        /// </summary>
        public override Melmevo.DataSource.VBoxChannel RequiredStandardChannel => (Melmevo.DataSource.VBoxChannel)92L;

        /// <summary>
        /// Gets a value indicating whether IsFirstPlugin
        /// </summary>
        public override bool IsFirstPlugin => true;

        /// <summary>
        /// Gets a value indicating whether IsLastPlugin
        /// </summary>
        public override bool IsLastPlugin => true;

        /// <summary>
        /// Gets a value indicating whether RequiresToReadWholeDataToProcess
        /// </summary>
        public override bool RequiresToReadWholeDataToProcess => true;

        /// <summary>
        /// Gets the FileTypesSupported
        /// </summary>
        public override List<string> FileTypesSupported => new List<string>() { "vbc" };

        /// <summary>
        /// Gets or sets a value indicating whether AtStart
        /// </summary>
        public bool AtStart
        {
            get => this.atStart;
            set
            {
                // The event is only raised on a real change, so setting the same value causes no
                // rebinding.
                if (this.atStart != value)
                {
                    this.atStart = value;

                    this.RaisePropertyChanged(nameof(this.AtStart));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AtMiddle
        /// </summary>
        public bool AtMiddle
        {
            get => this.atMiddle;
            set
            {
                if (this.atMiddle != value)
                {
                    // Setting one position flag does not clear the others; VbcReferencePosition
                    // decides which takes effect.
                    this.atMiddle = value;

                    this.RaisePropertyChanged(nameof(this.AtMiddle));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AtEnd
        /// </summary>
        public bool AtEnd
        {
            get => this.atEnd;
            set
            {
                if (this.atEnd != value)
                {
                    this.atEnd = value;

                    this.RaisePropertyChanged(nameof(this.AtEnd));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether NoSmoothing
        /// </summary>
        public bool NoSmoothing
        {
            get => this.noSmoothing;
            set
            {
                if (this.noSmoothing != value)
                {
                    // Only this flag is stored; the output reads it through VbcNoSmoothing.
                    this.noSmoothing = value;

                    this.RaisePropertyChanged(nameof(this.NoSmoothing));
                }
            }
        }

        /// <summary>
        /// Gets the LoadFileCommand
        /// </summary>
        public Melmevo.Core.MelmevoCommand LoadFileCommand
        {
            get
            {
                if (this.loadFileCommand == null)
                {
                    // Created once on first use and then reused, so bindings always get the same
                    // command.
                    this.loadFileCommand = new Melmevo.Core.Win.MelmevoCommand(OnLoadFile, CanLoadFile);
                }

                return this.loadFileCommand;
            }
        }

        /// <summary>
        /// The CanLoadFile
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanLoadFile(object parameter)
        {
            // Loading is always allowed, and a new file replaces the previous secondary data.
            return true;
        }

        /// <summary>
        /// The OnLoadFile
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void OnLoadFile(object parameter)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            StringBuilder filter = new StringBuilder();
            filter.Append(FileRoutines.Properties.Resources.VboFilter);

            dialog.Filter = filter.ToString();

            // ShowDialog returns a nullable bool; a closed or cancelled dialog gives false, so no
            // reader is made.
            if ((bool)dialog.ShowDialog())
            {
                // The reader is only held by the event handler, which disposes it once loading
                // completes.
                FileRoutines.VBOReader reader = new FileRoutines.VBOReader(dialog.FileName, true);
                reader.LoadComplete += this.reader_LoadComplete;
                // The file name and samples are only filled in by reader_LoadComplete, not by this
                // call returning.
                reader.Load();
            }
        }

        /// <summary>
        /// The reader_LoadComplete
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="FileRoutines.MelmevoDataFile.LoadCompleteEventArgs"/></param>
        private void reader_LoadComplete(object sender, FileRoutines.MelmevoDataFile.LoadCompleteEventArgs e)
        {
            // Set through the property so the view updates with the loaded file name.
            this.LoadedVboFile = e.ParsedData.Details.TheFile.Name;
            // A copy of the samples is taken into a list so they stay readable after the reader is
            // disposed below.
            this.secondaryFileData = e.ParsedData.Samples.ToList<FileRoutines.Sample>();

            ((FileRoutines.VBOReader)sender).Dispose();
        }

        /// <summary>
        /// Gets or sets the LoadedVboFile
        /// </summary>
        public string LoadedVboFile
        {
            get => this.loadedVboFile;
            set
            {
                if (this.loadedVboFile != value)
                {
                    this.loadedVboFile = value;
                    this.RaisePropertyChanged(nameof(this.LoadedVboFile));
                }
            }
        }

        /// <summary>
        /// Gets the SecondaryFileDataForOutput
        /// </summary>
        public override List<FileRoutines.Sample> SecondaryFileDataForOutput => this.secondaryFileData;

        /// <summary>
        /// Gets the VbcReferencePosition
        /// </summary>
        public override ReferencePosition VbcReferencePosition
        {
            get
            {
                // Checks run in the order start, end, middle, so if more than one flag is set the
                // first match wins; with none set the result falls back to StartOfLine.
                if (this.atStart)
                {
                    return ReferencePosition.StartOfLine;
                }
                else if (this.AtEnd)
                {
                    return ReferencePosition.EndOfLine;
                }
                else if (this.AtMiddle)
                {
                    return ReferencePosition.MiddleOfLine;
                }

                return ReferencePosition.StartOfLine;
            }
        }

        /// <summary>
        /// Gets a value indicating whether VbcNoSmoothing
        /// </summary>
        public override bool VbcNoSmoothing => this.NoSmoothing;

        /// <summary>
        /// The OnDeserialized
        /// </summary>
        /// <param name="context">The context<see cref="StreamingContext"/></param>
        protected override void OnDeserialized(StreamingContext context)
        {
            // The base handler runs first so its restored state is in place before the position
            // flags are repaired.
            base.OnDeserialized(context);
            // Saved settings can arrive with all three position flags false, and this restores the
            // start default so the user sees one option picked.
            if (!this.atStart && !this.atEnd && !this.atMiddle)
            {
                this.atStart = true;
            }
        }

        /// <summary>
        /// The DoWork
        /// </summary>
        /// <param name="details">The details<see cref="FileRoutines.MelmevoDataFile.File.Details"/></param>
        /// <param name="data">The data<see cref="IEnumerable{FileRoutines.Sample}"/></param>
        /// <param name="additionalFilesUsed">The additionalFilesUsed<see cref="AdditionalFileInformations"/></param>
        /// <returns>The <see cref="IEnumerable{FileRoutines.Sample}"/></returns>
        public override IEnumerable<FileRoutines.Sample> DoWork(FileRoutines.MelmevoDataFile.File.Details details, IEnumerable<FileRoutines.Sample> data,
          AdditionalFileInformations additionalFilesUsed)
        {
            // Samples pass through unchanged; the lane settings reach output through
            // VbcReferencePosition, VbcNoSmoothing and SecondaryFileDataForOutput.
            return data;
        }

        /// <summary>
        /// The Validate
        /// </summary>
        /// <param name="propertyName">The propertyName<see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        public override string Validate(string propertyName)
        {
            // No property is ever reported as invalid.
            return String.Empty;
        }

        /// <summary>
        /// The UpdateOutgoingData
        /// </summary>
        /// <param name="incomingData">The incomingData<see cref="FileRoutines.MelmevoDataFile.File.Details"/></param>
        /// <param name="changedBySelf">The changedBySelf<see cref="bool"/></param>
        /// <returns>The <see cref="FileRoutines.MelmevoDataFile.File.Details"/></returns>
        protected override FileRoutines.MelmevoDataFile.File.Details UpdateOutgoingData(FileRoutines.MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            // Outgoing file details are passed on as received.
            return incomingData;
        }
    }
}
