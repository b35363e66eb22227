/*
 * Walks the user through a two-point local datum survey: a datum point and a second point that
 * sets the track direction. Both are taken from the live position, loaded from a configuration
 * file, or, for the second point, derived from a fixed angle. Mode moves through Heading,
 * DatumExited, TrackDirectionExited and Finished as points are set. Commands check their own
 * CanExecute before acting. OK sends the finished pair through the default messenger, then cancels
 * the survey mode.
 */
namespace Melmevo.VBox.Setup
{
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Comms.Serial;
    using Melmevo.Core.Win;
    using Melmevo.Geodetics;
    using Melmevo.FileRoutines;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    public class LocalDatumSurvey : SurveyBase
    {
        private LocalDatumSurveyMode mode;

        private bool usingEarlyCompletionHeading;

        /// <summary>
        /// This is the angle used to build a reference point when the user presses OK without
        /// capturing a track direction.
        /// </summary>
        private readonly double EarlyCompletionHeading;

        public LocalDatumSurvey(string title, Action cancelSurveyMode, ComPort port, IVBoxApi api, bool isImuIntegrationSupported, LocalDatumSurveyType surveyType, double earlyCompletionHeading, bool isImuIntegrationEnabled, bool isRtkSupported)
            : base(title, cancelSurveyMode, port, api, isImuIntegrationEnabled)
        {
            this.SurveyType = surveyType;
            this.SetDatum = new MelmevoCommand(this.ExecuteSetDatum, this.CanSetDatum);
            this.SetMode = new MelmevoCommand(this.ExecuteSetMode, this.CanSetMode);
            this.SetTrackDirection = new MelmevoCommand(this.ExecuteSetTrackDirection, this.CanSetTrackDirection);
            this.BackToSetTrackDirection = new MelmevoCommand(this.ExecuteGoBackToSetTrackDirection, this.CanGoBackToSetTrackDirection);

            this.EarlyCompletionHeading = earlyCompletionHeading;
            this.IsRtkSupported = isRtkSupported;

            this.IsLoadSupported = true;
            this.IsSaveSupported = true;

            this.IsImuIntegrationSupported = isImuIntegrationSupported;
            // This runs last, so the commands and flags above are already set before comms start.
            this.StartCommsRunning();
        }

        public ICommand BackToSetTrackDirection { get; private set; }

        /// <summary>
        /// Sets the Datum value and notifies if property has changed
        /// </summary>
        public override Geodetic? Datum
        {
            get => base.Datum;
            protected set
            {
                base.Datum = value;
                // SetHeadingHelpRequired depends on Datum, so its change notice is raised here as
                // well.
                this.RaisePropertyChanged("SetHeadingHelpRequired");
            }
        }

        public override float? Heading
        {
            get
            {
                if (this.SurveyType == LocalDatumSurveyType.Vehicle)
                {
                    return base.Heading;
                }

                // For any survey type other than Vehicle, the heading is turned around by 180
                // degrees and wrapped into 0 to 360. For example, 90 becomes 270, and 10 becomes
                // -170 and then 190.
                float? newHeading = base.Heading;
                if (newHeading.HasValue)
                {
                    newHeading -= 180;
                    if (newHeading < 0)
                    {
                        newHeading += 360;
                    }
                }

                return newHeading;
            }
        }

        /// <summary>
        /// Sets the ReferenceHeading value and notifies if property has changed
        /// </summary>
        public override Geodetic? ReferenceHeading
        {
            get => base.ReferenceHeading;
            protected set
            {
                base.ReferenceHeading = value;
                this.RaisePropertyChanged("SetHeadingHelpRequired");
            }
        }

        public LocalDatumSurveyMode Mode
        {
            get => this.mode;
            set
            {
                this.mode = value;
                this.RaisePropertyChanged("Mode");
            }
        }

        public bool UsingEarlyCompletionHeading
        {
            get => this.usingEarlyCompletionHeading;

            private set
            {
                this.usingEarlyCompletionHeading = value;
                this.RaisePropertyChanged("UsingEarlyCompletionHeading");
            }
        }

        public ICommand SetDatum { get; private set; }

        public ICommand SetMode { get; private set; }

        public ICommand SetTrackDirection { get; private set; }

        /// <summary>
        /// Help is shown once a datum exists but no heading is available yet.
        /// </summary>
        public bool SetHeadingHelpRequired => this.Datum.HasValue && !this.Heading.HasValue;

        public LocalDatumSurveyType SurveyType { get; set; }

        /// <summary>
        /// Saving needs both points, because ExecuteSaveSettings reads both values with .Value.
        /// </summary>
        protected override bool CanSaveSettings(object param) => this.Datum.HasValue && this.ReferenceHeading.HasValue;

        protected override bool CanExecuteOk(object param) => this.Datum.HasValue;

        protected override bool CanLoadSettings(object param) => true;

        protected override void ExecuteLoadSettings(object param)
        {
            if (this.CanLoadSettings(param))
            {
                // A file counts as valid only if it exists and its first ReferenceHeading lane has
                // exactly one raw point and a NewReference. NewReference becomes the datum and the
                // raw point becomes the reference heading. If the file does not exist, nothing is
                // reported.
                Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(args =>
                    {
                        if (File.Exists(args.TheFile?.FullName))
                        {
                            if (args.Lanes != null && args.Lanes.Length > 0)
                            {
                                LaneDefinition heading = args.Lanes.FirstOrDefault(lane => lane.StructureID == VBoxConfigurationFiles.VbcStructureType.ReferenceHeading);
                                if (heading?.RawPoints?.Count == 1)
                                {
                                    if (heading.NewReference.HasValue)
                                    {
                                        this.Datum = new Geodetic(heading.NewReference.Value.Latitude, heading.NewReference.Value.Longitude, heading.NewReference.Value.Altitude);
                                        this.ReferenceHeading = new Geodetic(heading.RawPoints[0].Latitude, heading.RawPoints[0].Longitude, heading.RawPoints[0].Altitude);
                                        this.Mode = LocalDatumSurveyMode.Finished;
                                        // This makes WPF re-query CanExecute, so commands such as
                                        // save and back become available at once after a load done
                                        // in a callback.
                                        CommandManager.InvalidateRequerySuggested();
                                        return;
                                    }
                                }

                                // Lanes were present, but there is no usable reference-heading
                                // lane.
                                this.FileDidNotContainAnyValidData();
                                return;
                            }

                            // The file exists but has no lanes.
                            this.FileDidNotContainAnyValidData();
                        }
                    });
            }
        }

        protected override void ExecuteOk(object param)
        {
            if (this.CanExecuteOk(param))
            {
                // OK takes two presses when no reference heading is set. The first press sets
                // TrackDirectionExited and derives a reference. The second press passes this check
                // and sends the result.
                if (this.ReferenceHeading.HasValue || this.Mode == LocalDatumSurveyMode.TrackDirectionExited)
                {
                    /* User has set both points or exits track direction with a */
                    /* calculated reference location - reset back to start mode */
                    Messenger.Default.Send((this.Datum.Value, this.ReferenceHeading, this.GetType()));
                    // Finished is set before ExecuteCancel is called, so anything reading Mode
                    // during cancellation sees the completed state.
                    this.Mode = LocalDatumSurveyMode.Finished;
                    this.ExecuteCancel(param);
                    return;
                }

                this.Mode = LocalDatumSurveyMode.TrackDirectionExited;

                if (this.ReferenceHeading is null)
                {
                    // The reference is derived from the datum and the configured angle.
                    // UsingEarlyCompletionHeading marks that it did not come from a captured
                    // position.
                    this.ReferenceHeading = ViewModel.GetLocalDatumHeadingReferenceFromAngle(this.Datum.Value, this.EarlyCompletionHeading);
                    this.UsingEarlyCompletionHeading = true;
                }
            }
        }

        protected override void ExecuteSaveSettings(object param)
        {
            if (this.CanSaveSettings(param))
            {
                string fileName = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Properties.Resources.VbcFilter);

                // A blank or whitespace name from the save dialog means nothing is written.
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    Melmevo.FileRoutines.VBoxConfigurationFiles.SaveReferenceHeading(fileName, this.Datum.Value, this.ReferenceHeading.Value);
                }
            }
        }

        /// <summary>
        /// Going back is offered only after a track direction exists, whether it was captured,
        /// loaded or derived.
        /// </summary>
        private bool CanGoBackToSetTrackDirection(object parm) => this.Mode == LocalDatumSurveyMode.Finished || this.Mode == LocalDatumSurveyMode.TrackDirectionExited;

        private bool CanSetDatum(object param) => this.IsSatellitesCountOk;

        /// <summary>
        /// The command is disabled for any parameter that is not a LocalDatumSurveyMode, and for
        /// the mode already in use.
        /// </summary>
        private bool CanSetMode(object param) => param is LocalDatumSurveyMode && (LocalDatumSurveyMode) param != this.Mode;

        private bool CanSetTrackDirection(object param) => this.IsSatellitesCountOk;

        private void ExecuteGoBackToSetTrackDirection(object parm)
        {
            if (this.CanGoBackToSetTrackDirection(parm))
            {
                this.GoBackToSetTrackDirection();
            }
        }

        private void GoBackToSetTrackDirection()
        {
            // The datum is kept. Only the second point and the derived-angle flag are cleared, so
            // the user captures the track direction again.
            this.ReferenceHeading = null;
            this.UsingEarlyCompletionHeading = false;
            this.Mode = LocalDatumSurveyMode.Heading;
        }

        /// <summary>
        /// Sets the current positions latitude and longitude position from the current GPS values
        /// </summary>
        /// <param name="param"> The parameter is always ignored. </param>
        private void ExecuteSetDatum(object param)
        {
            if (this.CanSetDatum(param))
            {
                this.Datum = new Geodetic(this.CurrentPosition.Latitude, this.CurrentPosition.Longitude, this.CurrentPosition.Altitude);
                // If the track direction was captured first, setting the datum completes the
                // survey. Otherwise the next step is capturing the heading.
                this.Mode = this.ReferenceHeading.HasValue ? LocalDatumSurveyMode.Finished : LocalDatumSurveyMode.Heading;
            }
        }

        /// <summary>
        /// Sets <see cref="Mode"/> based on the given parameter.
        /// </summary>
        /// <param name="param"> The desired value for <see cref="Mode"/>. </param>
        private void ExecuteSetMode(object param)
        {
            // This does not call CanSetMode. A parameter that is not a LocalDatumSurveyMode leaves
            // the mode as it is, and it still raises a Mode change.
            this.Mode = param is LocalDatumSurveyMode mode ? mode : this.Mode;
        }

        /// <summary>
        /// Sets reference location to current position if lat/lon/alt is valid.
        /// </summary>
        /// <param name="param">   The parameter is always ignored.</param>
        private void ExecuteSetTrackDirection(object param)
        {
            if (this.CanSetTrackDirection(param))
            {
                this.ReferenceHeading = new Geodetic(this.CurrentPosition.Latitude, this.CurrentPosition.Longitude, this.CurrentPosition.Altitude);
                // This mirrors ExecuteSetDatum. Either point may be captured first, and the survey
                // becomes Finished once both exist.
                this.Mode = this.Datum.HasValue ? LocalDatumSurveyMode.Finished : LocalDatumSurveyMode.DatumExited;
            }
        }
    }
}
