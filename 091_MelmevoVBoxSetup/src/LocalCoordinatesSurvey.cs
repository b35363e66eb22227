namespace Melmevo.VBox.Setup
{
    using Melmevo.Core.Win;
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// Defines the <see cref="LocalCoordinatesSurvey" />
    /// </summary>
    public class LocalCoordinatesSurvey : SurveyBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalCoordinatesSurvey"/> class.
        /// </summary>
        /// <param name="title">The title<see cref="string"/></param>
        /// <param name="cancelSurveyMode">The cancelSurveyMode<see cref="Action"/></param>
        /// <param name="port">The port<see cref="Comms.Serial.ComPort"/></param>
        /// <param name="api">The api<see cref="IVBoxApi"/></param>
        /// <param name="isImuIntegrationEnabled">The isImuIntegrationEnabled<see cref="bool"/></param>
        /// <param name="isRtkSupported">The isRtkSupported<see cref="bool"/></param>
        public LocalCoordinatesSurvey(string title, Action cancelSurveyMode, ComPort port, IVBoxApi api, bool isImuIntegrationEnabled, bool isRtkSupported)
            : base(title, cancelSurveyMode, port, api, isImuIntegrationEnabled, null)
        {
            // The survey always supports load and save, and IMU integration is turned off here
            // whatever the constructor argument says.
            this.SetDatum = new MelmevoCommand(this.ExecuteSetDatum, this.CanSetDatum);
            this.SetHeading = new MelmevoCommand(this.ExecuteSetHeading, this.CanSetHeading);
            this.IsRtkSupported = isRtkSupported;
            this.IsLoadSupported = true;
            this.IsSaveSupported = true;
            this.IsImuIntegrationSupported = false;

            // Communication is started last, after the commands and flags it may rely on have been
            // set.
            this.StartCommsRunning();
        }

        /// <summary>
        /// Gets the Datum
        /// </summary>
        public override Geodetic? Datum
        {
            get => base.Datum;
            protected set
            {
                base.Datum = value;
                this.RaisePropertyChanged(nameof(this.SetHeadingHelpRequired));
            }
        }

        /// <summary>
        /// Gets the ReferenceHeading
        /// </summary>
        public override Geodetic? ReferenceHeading
        {
            get => base.ReferenceHeading;
            protected set
            {
                base.ReferenceHeading = value;
                this.RaisePropertyChanged(nameof(this.SetHeadingHelpRequired));
            }
        }

        /// <summary>
        /// Gets the SetDatum
        /// </summary>
        public ICommand SetDatum { get; private set; }

        /// <summary>
        /// Gets the SetHeading
        /// </summary>
        public ICommand SetHeading { get; private set; }

        /// <summary>
        /// Gets a value indicating whether SetHeadingHelpRequired
        /// </summary>
        public bool SetHeadingHelpRequired
        {
            [ExcludeFromCodeCoverage]
            get
            {
                // Always false; the overridden setters still raise change notifications for it.
                return false;
            }
        }

        /// <summary>
        /// The CanExecuteOk
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool CanExecuteOk(object param)
        {
            // Heading comes from the base class; OK needs both a datum and a heading, and the same
            // check gates saving.
            return this.Datum.HasValue && this.Heading.HasValue;
        }

        /// <summary>
        /// The CanLoadSettings
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool CanLoadSettings(object param)
        {
            return true;
        }

        /// <summary>
        /// The CanSaveSettings
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool CanSaveSettings(object param)
        {
            return this.CanExecuteOk(param);
        }

        /// <summary>
        /// The ExecuteCancel
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        protected override void ExecuteCancel(object param)
        {
            // The datum is cleared before the base cancel runs, so a later survey starts without
            // an origin.
            this.Datum = null;

            base.ExecuteCancel(param);
        }

        /// <summary>
        /// The ExecuteLoadSettings
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        protected override void ExecuteLoadSettings(object param)
        {
            if (this.CanLoadSettings(param))
            {
                Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(args =>
                {
                    // A cancelled or missing file does nothing; an existing file without a usable
                    // survey lane reports that it contains no valid data.
                    if (File.Exists(args.TheFile?.FullName))
                    {
                        if (args.Lanes?.Length > 0)
                        {
                            // Cannot contain more than one line / lane (setting new reference points).
                            // Checks to ensure the structure type being loaded is for Local Co-ordinate survey.
                            var configurationLane = args.Lanes.FirstOrDefault(lane =>
                                lane.StructureID == VBoxConfigurationFiles.VbcStructureType.LocalCoOrdinateSurvey);

                            // A valid lane has exactly one raw point, which becomes the heading
                            // reference, plus a new reference that becomes the datum.
                            if (configurationLane?.RawPoints?.Count == 1 && configurationLane.NewReference.HasValue)
                            {
                                this.Datum = new Geodetic(configurationLane.NewReference.Value.Latitude,
                                    configurationLane.NewReference.Value.Longitude,
                                    configurationLane.NewReference.Value.Altitude);

                                this.ReferenceHeading = new Geodetic(configurationLane.RawPoints[0].Latitude,
                                    configurationLane.RawPoints[0].Longitude,
                                    configurationLane.RawPoints[0].Altitude);

                                // Command availability depends on the newly loaded points, so WPF
                                // is asked to re-query CanExecute.
                                CommandManager.InvalidateRequerySuggested();
                                return;
                            }
                        }

                        this.FileDidNotContainAnyValidData();
                    }
                }, null);
            }
        }

        /// <summary>
        /// The ExecuteOk
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        protected override void ExecuteOk(object param)
        {
            if (this.CanExecuteOk(param))
            {
                // The tuple is sent as (datum, heading, target type) to the
                // LocalCoordinateSettings receiver; the cancel that follows then clears this
                // survey's datum.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((this.Datum.Value, this.ReferenceHeading.Value, typeof(LocalCoordinateSettings)));
                this.ExecuteCancel(param);
            }
        }

        /// <summary>
        /// The ExecuteSaveSettings
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        protected override void ExecuteSaveSettings(object param)
        {
            if (this.CanSaveSettings(param))
            {
                var saveFileName = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Properties.Resources.VbcFilter);

                if (!string.IsNullOrWhiteSpace(saveFileName))
                {
                    // CanSaveSettings has already checked that the datum and a heading exist
                    // before Value is read.
                    VBoxConfigurationFiles.SaveReferenceHeading(saveFileName, this.Datum.Value, this.ReferenceHeading.Value);
                }
            }
        }

        /// <summary>
        /// The CanSetDatum
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanSetDatum(object param)
        {
            return this.IsSatellitesCountOk && (!this.IsImuIntegrationSupported || this.IsImuKfStatusOk);
        }

        /// <summary>
        /// The CanSetHeading
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanSetHeading(object param)
        {
            // A heading point can only be taken after a datum exists.
            return this.IsSatellitesCountOk && this.Datum.HasValue && (!this.IsImuIntegrationSupported || this.IsImuKfStatusOk);
        }

        /// <summary>
        /// The ExecuteSetDatum
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private void ExecuteSetDatum(object param)
        {
            if (this.CanSetDatum(param))
            {
                this.Datum = new Geodetic(this.CurrentPosition.Latitude, this.CurrentPosition.Longitude, this.CurrentPosition.Altitude);
                // Setting a new datum drops the old heading reference, because that heading was
                // measured from the previous origin.
                this.ReferenceHeading = null;
            }
        }

        /// <summary>
        /// The ExecuteSetHeading
        /// </summary>
        /// <param name="param">The param<see cref="object"/></param>
        private void ExecuteSetHeading(object param)
        {
            if (this.CanSetHeading(param))
            {
                this.ReferenceHeading = new Geodetic(this.CurrentPosition.Latitude, this.CurrentPosition.Longitude, this.CurrentPosition.Altitude);
            }
        }
    }
}
