/*
 * Holds the inputs every scenario converter shares: source and destination formats, the source
 * file, the destination path, and the BackgroundWorker with its DoWorkEventArgs. The constructor
 * fills all of them in once, and subclasses implement Convert on top of them.
 */
namespace Melmevo.LabSatScenarioConverter.Models
{
    using System.ComponentModel;
    using ViewModels;

    public abstract class ConverterBase : IConverter
    {
        #region Properties
        public BackgroundWorker BackgroundWorker { get; set; }

        public string SourcePath { get; set; }

        public ScenarioType SourceType { get; set; }

        public string DestinationPath { get; set; }

        public ScenarioType DestinationType { get; set; }

        public DoWorkEventArgs DoWorkEventArgs { get; set; }
        #endregion

        #region Constructors and Destructor

        protected ConverterBase(ScenarioType sourceType, string sourcePath, ScenarioType destinationType, string destinationPath, 
                                BackgroundWorker backgroundWorker, DoWorkEventArgs doWorkEventArgs)
        {
            SourceType = sourceType;
            SourcePath = sourcePath;
            DestinationType = destinationType;
            DestinationPath = destinationPath;
            this.BackgroundWorker = backgroundWorker;
            this.DoWorkEventArgs = doWorkEventArgs;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Runs one file's conversion synchronously. ShellViewModel creates a converter for each
        /// selected file and calls this once on it. BackgroundWorker is null when the conversion
        /// runs in blocking mode.
        /// </summary>
        public abstract void Convert();
        #endregion
    }
}
