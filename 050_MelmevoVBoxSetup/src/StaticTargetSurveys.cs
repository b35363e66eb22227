/*
 * Sets up a local coordinate frame from a datum and a second reference point.
 * LocalCoordinatesSurvey captures both points from the live position or loads and saves them in a
 * configuration file. On OK it sends both points through Messenger, tagged with
 * typeof(LocalCoordinateSettings). LocalCoordinateSettings receives that message, keeps the two
 * points and derives a heading from them.
 */
using Melmevo.Comms.Serial;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Receives the surveyed datum and reference point and exposes the heading between them.
    /// </summary>
    public class LocalCoordinateSettings : Melmevo.Utilities.Win.BasePropertyChanged
    {
        private VBoxModule VBox;
        private Eeprom.RobotConfig_t RobotConfig;
        private Geodetic? datum = null, referenceHeading = null;

        internal LocalCoordinateSettings(VBoxModule vbox, Eeprom.RobotConfig_t robotConfig)
        {
            VBox = vbox;
            RobotConfig = robotConfig;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<(Geodetic datum, Geodetic referenceHeading, System.Type type)>(this, OnDatumSet);
        }

        /// <summary>
        /// Acts only on messages tagged with this exact type, so senders using the same tuple shape
        /// for other settings are ignored. Datum is set before ReferenceHeading, so the Heading
        /// change raised by the second setter sees both points.
        /// </summary>
        private void OnDatumSet((Geodetic datum, Geodetic referenceHeading, System.Type type) obj)
        {
            if (GetType() == obj.type)
            {
                Datum = new Geodetic(obj.datum.Latitude, obj.datum.Longitude, obj.datum.Altitude);
                ReferenceHeading = new Geodetic(obj.referenceHeading.Latitude, obj.referenceHeading.Longitude, obj.referenceHeading.Altitude);
            }
        }

        public Geodetic? Datum
        {
            get => datum;
            set
            {
                datum = value;
                RaisePropertyChanged(nameof(Datum));
            }
        }

        /// <summary>
        /// Only this setter raises the Heading change. A new Datum alone does not refresh Heading
        /// until ReferenceHeading is set.
        /// </summary>
        public Geodetic? ReferenceHeading
        {
            get => referenceHeading;
            set
            {
                referenceHeading = value;
                RaisePropertyChanged(nameof(ReferenceHeading));
                RaisePropertyChanged(nameof(Heading));
            }
        }

        /// <summary>
        /// Stays null until both points are set. Otherwise it converts the double returned by
        /// GetReferenceHeading to a float.
        /// </summary>
        public float? Heading
        {
            get
            {
                if (datum != null && referenceHeading != null)
                    return System.Convert.ToSingle(StaticTargetSurvey.GetReferenceHeading(Datum.Value, ReferenceHeading.Value, 180d));
                else
                    return null;
            }
        }

    }

    public class LocalCoordinatesSurvey : SurveyBase
    {
        /// <summary>
        /// IMU integration is reported as unsupported, so the IMU status check in CanSetDatum and
        /// CanSetHeading is skipped. Comms start only after the commands are created.
        /// </summary>
        public LocalCoordinatesSurvey(string title, System.Action cancelSurveyMode, ComPort port, IVBoxApi api, bool isImuIntegrationEnabled)
            : base(title, cancelSurveyMode, port, api, null)
        {
            SetDatum = new MelmevoCommand(ExecuteSetDatum, CanSetDatum);
            SetHeading = new MelmevoCommand(ExecuteSetHeading, CanSetHeading);
            IsRtkSupported = true;
            IsLoadSupported = true;
            IsSaveSupported = true;
            IsImuIntegrationSupported = false;
            StartCommsRunning();
        }

        /// <summary>
        /// Both overrides notify SetHeadingHelpRequired, which always returns false.
        /// </summary>
        public override Geodetic? Datum
        {
            get => base.Datum;
            protected set
            {
                base.Datum = value;
                RaisePropertyChanged(nameof(SetHeadingHelpRequired));
            }
        }

        public override Geodetic? ReferenceHeading
        {
            get => base.ReferenceHeading;
            protected set
            {
                base.ReferenceHeading = value;
                RaisePropertyChanged(nameof(SetHeadingHelpRequired));
            }
        }

        public ICommand SetDatum { get; private set; }
        public ICommand SetHeading { get; private set; }
        public bool SetHeadingHelpRequired => false;

        #region Can Methods.

        /// <summary>
        /// OK, and therefore save, are possible only when both Datum and Heading are set.
        /// </summary>
        protected override bool CanExecuteOk(object param) => Datum != null && Heading != null;

        protected override bool CanLoadSettings(object param) => true;

        protected override bool CanSaveSettings(object param) => CanExecuteOk(param);

        #endregion

        #region Execute Methods.

        /// <summary>
        /// Clears Datum before the base class handles the cancel.
        /// </summary>
        protected override void ExecuteCancel(object param)
        {
            Datum = null;
            base.ExecuteCancel(param);
        }

        /// <summary>
        /// A missing file does nothing. The file must have at least one lane, and its first
        /// LocalCoordinates lane must hold exactly one raw point. That lane's reference becomes the
        /// datum and the raw point becomes the reference heading. After that, command enablement is
        /// requeried. Any other content reports that no valid data was found.
        /// </summary>
        protected override void ExecuteLoadSettings(object param)
        {
            if (!CanLoadSettings(param))
            {
                return;
            }

            Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(args =>
            {
                if (File.Exists(args.TheFile?.FullName))
                {
                    if (args.Lanes != null && args.Lanes.Length > 0)
                    {
                        var rawFinishLane = args.Lanes.FirstOrDefault(lane => lane.StructureID == Melmevo.FileRoutines.VBoxConfigurationFiles.VbcStructureType.LocalCoordinates);
                        if (rawFinishLane?.RawPoints?.Count == 1)
                        {
                            Datum = new Geodetic(rawFinishLane.Reference.Latitude, rawFinishLane.Reference.Longitude, rawFinishLane.Reference.Altitude);
                            ReferenceHeading = new Geodetic(rawFinishLane.RawPoints[0].Latitude, rawFinishLane.RawPoints[0].Longitude, rawFinishLane.RawPoints[0].Altitude);
                            CommandManager.InvalidateRequerySuggested();
                        }
                        else
                        {
                            FileDidNotContainAnyValidData();
                        }
                    }
                    else
                    {
                        FileDidNotContainAnyValidData();
                    }
                }
            }, null);
        }

        /// <summary>
        /// Sends the datum and reference point first. It then reuses the cancel path, which clears
        /// Datum afterwards.
        /// </summary>
        protected override void ExecuteOk(object param)
        {
            if (CanExecuteOk(param))
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((Datum.Value, ReferenceHeading.Value, typeof(LocalCoordinateSettings)));
                ExecuteCancel(param);
            }
        }

        /// <summary>
        /// An empty or whitespace file name writes nothing.
        /// </summary>
        protected override void ExecuteSaveSettings(object param)
        {
            if (!CanSaveSettings(param))
            {
                return;
            }

            var filenameToSaveTo = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Properties.Resources.VbcFilter);
            if (!string.IsNullOrWhiteSpace(filenameToSaveTo))
            {
                Melmevo.FileRoutines.VBoxConfigurationFiles.SaveReferenceHeading(filenameToSaveTo, Datum.Value, ReferenceHeading.Value);
            }
        }

        #endregion

        private bool CanSetDatum(object param) => IsSatellitesCountOk && (!IsImuIntegrationSupported || IsImuKfStatusOk);

        private bool CanSetHeading(object param) => IsSatellitesCountOk && Datum != null && (!IsImuIntegrationSupported || IsImuKfStatusOk);

        #region Execute Methods.

        /// <summary>
        /// Captures the current position as the datum and clears ReferenceHeading, so the heading
        /// point has to be taken again from the new datum.
        /// </summary>
        private void ExecuteSetDatum(object param)
        {
            if (CanSetDatum(param))
            {
                Datum = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
                ReferenceHeading = null;
            }
        }

        /// <summary>
        /// CanSetHeading requires a datum, so this point is always captured after the datum.
        /// </summary>
        private void ExecuteSetHeading(object param)
        {
            if (CanSetHeading(param))
            {
                ReferenceHeading = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
            }
        }

        #endregion
    }
}
