using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Utilities;
using Melmevo.DataSource;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Base for survey view models
    /// </summary>
    /// <typeparam name="TestRunResultClass">Class describing a test run result</typeparam>
    /// <typeparam name="TestRunLineResultClass">Class describing a line result for a test run result</typeparam>
    [DataContract]
    public abstract class SurveyViewModelBase<TestRunResultClass, TestRunLineResultClass> : MultipleRunsTestViewModel<TestRunResultClass, TestRunLineResultClass>
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        /// <summary>
        /// Public field, so unlike the properties it is not part of any change notification.
        /// </summary>
        public SessionBase onlineSessionInfo;

        /// <summary>
        /// All four command fields are created lazily by their properties, so each property always
        /// returns the same instance.
        /// </summary>
        protected MelmevoCommand startCaptureCommand;
        /// <summary>
        /// Add point command to take a single online sample 
        /// </summary>
        protected MelmevoCommand addPointCommand;

        /// <summary>
        /// Save command to save the online sample taken to a vbo file 
        /// </summary>
        protected MelmevoCommand saveSurveyCommand;

        /// <summary>
        /// Abort command to abort the survey 
        /// </summary>
        protected MelmevoCommand abortSurveyCommand;

        /// <summary>
        /// Collection references together a corner defined in the settings versus its online equivalent
        /// but breaks the testpresenter cloning by copying / serializing the online point as well which affects the Lanes to side by side test presenter
        /// </summary>
        public IList<VehiclePoint> Corners { get; set; }

        /// <summary>
        /// Collection references together a corner defined in the settings versus its online equivalent
        /// </summary>
        public IList<VehiclePoint> OnlineCorners { get; set; }

        /// <summary>
        /// Command to allow taking a single sample online
        /// to record a digital event such as indexing
        /// through to indexing in a traffic-island 
        /// </summary>
        public MelmevoCommand AddPointCommand
        {
            // Built on first access; later reads reuse the same command.
            get { return addPointCommand ?? (addPointCommand = new MelmevoCommand(AddPointOnExecute, AddPointCanExecute)); }
        }

        /// <summary>
        /// Command to allow for multiple samples to be taken online
        /// to record a digital event such as indexing
        /// through to indexing in a traffic-island  
        /// </summary>
        public MelmevoCommand StartCaptureCommand
        {
            get { return startCaptureCommand ?? (startCaptureCommand = new MelmevoCommand(StartCaptureOnExecute, StartCaptureCanExecute)); }
        }

        /// <summary>
        /// Command to save the samples recording a digital event such as indexing
        /// through to indexing in a traffic-island as a lane .vbo file
        /// </summary>
        public MelmevoCommand SaveSurveyCommand
        {
            get { return saveSurveyCommand ?? (saveSurveyCommand = new MelmevoCommand(SaveSurveyOnExecute, SaveSurveyCanExecute)); }
        }

        /// <summary>
        /// Abort command to abort the survey 
        /// </summary>
        public MelmevoCommand CancelSurveyCommand
        {
            get { return abortSurveyCommand ?? (abortSurveyCommand = new MelmevoCommand(CancelSurveyCommandExecute, CancelSurveyCommandCanExecute)); }
        }

        /// <summary>
        /// Storage for samples taken while surveying
        /// </summary>
        public List<Sample> AcquiredSamples
        {
            // Created on first read, so AcquiredSamples never returns null.
            get { return acquiredSamples ?? (acquiredSamples = new List<Sample>()); }
        }
        protected List<Sample> acquiredSamples;

        /// <summary>
        /// Current acquisition mode
        /// </summary>
        private AcquisitionMode acquisitionMode;

        /// <summary>
        /// Reference to session created while surveying
        /// </summary>
        public SessionBase AcquiredSession { get; set; }

        /// <summary>
        /// Flag to indicate whether capturing of multiple samples is required 
        /// </summary>
        public bool AcquireSamples { get; set; }

        /// <summary>
        /// Flag to indicate whether capturing of single sample is required 
        /// </summary>
        public bool AcquireSample { get; set; }

        /// <summary>
        /// Can execute function for the cancel survey command 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CancelSurveyCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Perform abort command / reset
        /// </summary>
        /// <param name="parameter"></param>
        private void CancelSurveyCommandExecute(object parameter)
        {
            // The settings captions are reset only when MySetting is survey settings. The survey
            // state is reset in every case.
            if (MySetting is SurveySettingsBase settingsBase)
            {
                settingsBase.SurveyInstructions = Resources.SurveyInstructions_1;
                settingsBase.StartStopCaptureCaption = Resources.StartSurvey;
            }

            // Clears the samples too, so the data of an aborted survey cannot be saved afterwards.
            ResetSurveying();
        }

        /// <summary>
        /// Execute Save Survey Command
        /// </summary>
        /// <param name="parameter"></param>
        private void SaveSurveyOnExecute(object parameter)
        {
            SaveSurveyedSamplesAsVbo(AcquiredSamples);
        }

        /// <summary>
        /// Can execute function for Save Survey Command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool SaveSurveyCanExecute(object parameter)
        {
            // At least two samples are required, so a lane file is never saved from zero or one
            // point. Saving is also blocked while any capture is pending.
            return AcquiredSamples.Count > 1
                && !AcquireSample
                && !AcquireSamples;
        }

        /// <summary>
        /// Execute Add Point Command
        /// </summary>
        /// <param name="parameter"></param>
        private void AddPointOnExecute(object parameter)
        {
            // This only requests a sample; the flag is expected to be cleared elsewhere once the
            // sample is taken.
            AcquireSample = true;
            acquisitionMode = AcquisitionMode.Single;
        }

        /// <summary>
        /// Can execute function for Add Point Command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool AddPointCanExecute(object parameter)
        {
            // A single point cannot be added while any capture is pending or after continuous
            // capture has been used. Only ResetSurveying puts the mode back to None.
            return !AcquireSample && !AcquireSamples && acquisitionMode != AcquisitionMode.Multiple;
        }

        /// <summary>
        /// Execute Start Capture Command
        /// </summary>
        /// <param name="parameter"></param>
        private void StartCaptureOnExecute(object parameter)
        {
            // The same command both starts and stops capture. The mode stays Multiple after
            // stopping, which keeps Add Point disabled until a reset.
            AcquireSamples = !AcquireSamples;
            acquisitionMode = AcquisitionMode.Multiple;

            // The captions update only when the command parameter is survey settings. The capture
            // flag toggles either way.
            if (parameter is SurveySettingsBase surveySettings)
            {
                surveySettings.AcquiringSamples = AcquireSamples;
                surveySettings.StartStopCaptureCaption = AcquireSamples ? Resources.StopSurvey : Resources.StartSurvey;
                surveySettings.SurveyInstructions = AcquireSamples ? Resources.SurveyInstructions_3 : Resources.SurveyInstructions_4;
            }
        }

        /// <summary>
        /// Can execute function for Start Capture Command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool StartCaptureCanExecute(object parameter)
        {
            // Blocked once single-point mode has been used, until a reset.
            return !AcquireSample && acquisitionMode != AcquisitionMode.Single;
        }

        /// <summary>
        /// Reset internal flags
        /// Clear acquired samples and session
        /// </summary>
        private void ResetSurveying()
        {
            // Puts everything back to the initial state, and with it the enabled state of all four
            // commands.
            AcquireSamples = false;
            AcquireSample = false;
            AcquiredSamples.Clear();
            AcquiredSession = null;
            acquisitionMode = AcquisitionMode.None;
        }

        /// <summary>
        /// Save online samples as a vbo file
        /// </summary>
        /// <param name="samplesToSave">Samples to save</param>
        private void SaveSurveyedSamplesAsVbo(List<Sample> samplesToSave)
        {
            // Does nothing unless the settings are survey settings.
            if (MySetting is not SurveySettingsBase settings)
                return;

            string targetFilename = Resources.DefaultNewLaneName + VBOFileExtension;
            // Marked unsaved before the dialog opens, so a cancelled or failed save never leaves
            // the flag set.
            settings.SurveySaved = false;

            SaveFileDialog fileDialog = new()
            {
                Filter = "VBO Files (*.vbo)|*.vbo|All Files (*.*)|*.*",
                DefaultExt = "vbo",
                FileName = targetFilename
            };

            // On cancel, the samples are kept so the user can try again.
            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                settings.SurveySaved = false;
                return;
            }

            targetFilename = fileDialog.FileName;
            // The save runs asynchronously. The callback shows the message, records the file and
            // resets, so the samples are cleared only after this callback.
            MelmevoDataFile.MelmevoDataFile.SaveToVboAsync(new MelmevoDataFile.ParsedData(), samplesToSave, targetFilename, success =>
            {
                DialogService.MyInstance.ShowMessageBox(this, Resources.LaneSavedMessage, Resources.LaneSavedTitle,
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // The full path chosen in the dialog is stored, not just the default name.
                settings.SurveyName = targetFilename;
                settings.SurveySaved = true;
                ResetSurveying();
            });
        }

        /// <summary>
        /// Store for the lane departures, organised by each test configuration
        /// </summary>
        public List<List<LaneDeparture>> LaneDepartures { get; internal set; } = new();

        /// <summary>
        /// Acqusition mode to allow capturing of multiple or single samples
        /// </summary>
        private enum AcquisitionMode
        {
            /// <summary>
            /// Initial state for Capture mode
            /// </summary>
            None,

            /// <summary>
            /// Single sample will be acquired
            /// </summary>
            Single,

            /// <summary>
            /// Mulitple samples will be acquired
            /// </summary>
            Multiple
        }
    }
}
