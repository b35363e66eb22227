/*
 * Runs a survey screen that captures a local datum and a reference heading point from the live
 * CurrentPosition, and moves Mode through SetDatum, SetHeading, SetTrackDirection, Done and
 * EarlyCompletion as points are taken. The datum and heading can be captured in either order, and
 * Mode becomes Done once both exist. Ok publishes the pair through the MvvmLight messenger. If no
 * heading exists yet, Ok first switches to EarlyCompletion and builds a heading from a fixed
 * angle. The pair can also be loaded from or saved to a .vbc configuration file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Geodetics;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
    public class LocalDatumSurvey : SurveyBase
    {
        /// <summary>
        /// Angle passed to ViewModel.GetLocalDatumHeadingReferenceFromAngle to build a reference
        /// heading when Ok is pressed before any heading has been captured.
        /// </summary>
        private readonly double EarlyCompletionHeading;

        /// <summary>
        /// Backing field for <see cref="UsingEarlyCompletionHeading"/>.
        /// </summary>
        private bool usingEarlyCompletionHeading = false;

        /// <summary>
        /// Backing field for <see cref="Mode"/>.
        /// </summary>
        private LocalDatumSurveyMode mode = LocalDatumSurveyMode.NotSet;

        /// <summary>
        /// The commands and the RTK, load, save and IMU support flags are all assigned before
        /// StartCommsRunning, so they already exist once communication starts.
        /// </summary>
        public LocalDatumSurvey(string title, Action cancelSurveyMode, ComPort port, IVBoxApi api, bool isImuIntegrationSupported, LocalDatumSurveyType surveyType, double earlyCompletionHeading)
            : base(title, cancelSurveyMode, port, api, null)
        {
            SurveyType = surveyType;

            SetDatum = new MelmevoCommand(ExecuteSetDatum, CanSetDatum);
            SetMode = new MelmevoCommand(ExecuteSetMode, CanSetMode);
            SetTrackDirection = new MelmevoCommand(ExecuteSetTrackDirection, CanSetTrackDirection);
            BackToSetTrackDirection = new MelmevoCommand(ExecuteGoBackToSetTrackDirection, CanGoBackToSetTrackDirection);
            EarlyCompletionHeading = earlyCompletionHeading;

            IsRtkSupported = true;
            IsLoadSupported = true;
            IsSaveSupported = true;

            IsImuIntegrationSupported = isImuIntegrationSupported;

            StartCommsRunning();
        }

        public ICommand BackToSetTrackDirection { get; private set; }

        public override Geodetic? Datum
        {
            get
            {
                return base.Datum;
            }

            protected set
            {
                base.Datum = value;
                // SetHeadingHelpRequired reads Datum, so the view is told to re-read it whenever
                // the datum changes.
                RaisePropertyChanged(nameof(SetHeadingHelpRequired));
            }
        }

        public override Geodetic? ReferenceHeading
        {
            get
            {
                return base.ReferenceHeading;
            }

            protected set
            {
                base.ReferenceHeading = value;
                // Also raised here, so the help prompt is re-evaluated whenever the reference
                // heading is set or cleared.
                RaisePropertyChanged(nameof(SetHeadingHelpRequired));
            }
        }

        public LocalDatumSurveyMode Mode
        {
            get
            {
                return mode;
            }

            set
            {
                mode = value;
                RaisePropertyChanged(nameof(Mode));
            }
        }

        public bool UsingEarlyCompletionHeading
        {
            get
            {
                return usingEarlyCompletionHeading;
            }

            private set
            {
                usingEarlyCompletionHeading = value;
                RaisePropertyChanged(nameof(UsingEarlyCompletionHeading));
            }
        }

        public ICommand SetDatum { get; private set; }

        public ICommand SetMode { get; private set; }

        public ICommand SetTrackDirection { get; private set; }

        public bool SetHeadingHelpRequired
        {
            // True only after a datum is captured while Heading has no value; Heading is a base
            // member separate from ReferenceHeading.
            get { return Datum.HasValue && !Heading.HasValue; }
        }

        public LocalDatumSurveyType SurveyType { get; set; }

        protected override bool CanSaveSettings(object param)
        {
            // Saving writes both points, so both must be present.
            return Datum.HasValue && ReferenceHeading.HasValue;
        }

        protected override bool CanExecuteOk(object param)
        {
            // Only a datum is needed, because ExecuteOk can build a missing heading itself.
            return Datum.HasValue;
        }

        protected override bool CanLoadSettings(object param)
        {
            return true;
        }

        /// <summary>
        /// Provide a handler for loading Local Datum and Heading reference information from a .vbc file.
        /// </summary>
        protected override void ExecuteLoadSettings(object param)
        {
            // The callback does nothing if the chosen file does not exist. Otherwise it takes the
            // first lane whose structure is LocalDatumHeading and accepts it only if it has
            // exactly one raw point. The lane reference becomes Datum and that point becomes
            // ReferenceHeading. Any other shape reports invalid data.
            if (CanLoadSettings(param))
            {
                Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(args =>
                {
                    if (File.Exists(args.TheFile?.FullName))
                    {
                        if (args.Lanes?.Length > 0)
                        {
                            var localDatumLane = args.Lanes.FirstOrDefault(lane => lane.StructureID == Melmevo.FileRoutines.VBoxConfigurationFiles.VbcStructureType.LocalDatumHeading);

                            if (localDatumLane?.RawPoints?.Count == 1)
                            {
                                Datum = new Geodetic(localDatumLane.Reference.Latitude, localDatumLane.Reference.Longitude, localDatumLane.Reference.Altitude);
                                ReferenceHeading = new Geodetic(localDatumLane.RawPoints[0].Latitude, localDatumLane.RawPoints[0].Longitude, localDatumLane.RawPoints[0].Altitude);
                                Mode = LocalDatumSurveyMode.Done;

                                // State changed outside a command, so WPF is asked to re-query
                                // CanExecute on every command.
                                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                            }
                            else FileDidNotContainAnyValidData();
                        }
                        else FileDidNotContainAnyValidData();
                    }
                }, null);
            }
        }

        protected override void ExecuteOk(object param)
        {
            if (CanExecuteOk(param))
            {
                // Completion takes two steps. If a heading exists, or on the second press after
                // early completion, the tuple (Datum, ReferenceHeading, survey type) is sent and
                // the survey closes through ExecuteCancel. Example: with a datum set and no
                // heading, the first Ok sets EarlyCompletion and builds a heading, and the second
                // Ok sends.
                if (ReferenceHeading.HasValue || Mode == LocalDatumSurveyMode.EarlyCompletion)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((Datum.Value, ReferenceHeading, GetType()));
                    Mode = LocalDatumSurveyMode.Done;
                    ExecuteCancel(param);
                }
                else
                {
                    Mode = LocalDatumSurveyMode.EarlyCompletion;
                    if (!ReferenceHeading.HasValue)
                    {
                        // The heading point is derived from the datum and EarlyCompletionHeading.
                        // UsingEarlyCompletionHeading records that it came from the angle rather
                        // than from a capture.
                        ReferenceHeading = ViewModel.GetLocalDatumHeadingReferenceFromAngle(Datum.Value, EarlyCompletionHeading);
                        UsingEarlyCompletionHeading = true;
                    }
                }
            }
        }

        protected override void ExecuteSaveSettings(object param)
        {
            if (CanSaveSettings(param))
            {
                var filePath = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Properties.Resources.VbcFilter);

                // A blank path returns without writing anything.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    Melmevo.FileRoutines.VBoxConfigurationFiles.SaveReferenceHeading(filePath, Datum.Value, ReferenceHeading.Value);
                }
            }
        }

        private bool CanGoBackToSetTrackDirection(object parm)
        {
            // Going back is offered only once a heading exists, either captured or loaded (Done)
            // or built from the angle (EarlyCompletion).
            return Mode == LocalDatumSurveyMode.Done || Mode == LocalDatumSurveyMode.EarlyCompletion;
        }

        private bool CanSetDatum(object param)
        {
            return IsSatellitesCountOk;
        }

        private bool CanSetMode(object param)
        {
            // Accepts only a boxed LocalDatumSurveyMode that differs from the current one, so the
            // step already active cannot be selected again.
            return param is LocalDatumSurveyMode localDatumSurveyMode && localDatumSurveyMode != Mode;
        }

        private bool CanSetTrackDirection(object param)
        {
            return IsSatellitesCountOk;
        }

        private void ExecuteGoBackToSetTrackDirection(object parm)
        {
            if (CanGoBackToSetTrackDirection(parm))
                GoBackToSetTrackDirection();
        }

        private void GoBackToSetTrackDirection()
        {
            // Clears the heading and the early-completion marker but keeps the datum, so the next
            // track-direction capture goes straight to Done.
            ReferenceHeading = null;
            UsingEarlyCompletionHeading = false;
            Mode = LocalDatumSurveyMode.SetTrackDirection;
        }

        private void ExecuteSetDatum(object param)
        {
            if (CanSetDatum(param))
            {
                // Takes the current fix as the datum. If a heading already exists the survey is
                // Done; otherwise it asks for the heading next.
                Datum = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
                Mode = ReferenceHeading.HasValue ? LocalDatumSurveyMode.Done : LocalDatumSurveyMode.SetHeading;
            }
        }

        private void ExecuteSetMode(object param)
        {
            // Runs without calling CanSetMode; a parameter that is not a LocalDatumSurveyMode
            // leaves Mode unchanged.
            Mode = param as LocalDatumSurveyMode? ?? Mode;
        }

        private void ExecuteSetTrackDirection(object param)
        {
            if (CanSetTrackDirection(param))
            {
                // Takes the current fix as the heading point. Mode becomes Done if a datum exists,
                // otherwise SetDatum, so the two captures work in either order.
                ReferenceHeading = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
                Mode = Datum.HasValue ? LocalDatumSurveyMode.Done : LocalDatumSurveyMode.SetDatum;
            }
        }
    }
}
