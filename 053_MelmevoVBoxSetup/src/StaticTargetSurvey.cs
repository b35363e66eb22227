namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Melmevo.Comms.Serial;
    using Melmevo.Core.Win;
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using Melmevo.Libraries.Adas;
    using Melmevo.Utilities;
    using VBox.Setup.Properties;
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Performs the communications and dialog handling for the VBox static target survey mode.
    /// </summary>
    public class StaticTargetSurvey : SurveyBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticTargetSurvey"/> class.
        /// </summary>
        /// <param name="title">The title used in the dialog box.</param>
        /// <param name="numberOfVboxTargetsInUse">The number of vbox targets which are currently in use.</param>
        /// <param name="staticTargets">The current collection of targets.</param>
        /// <param name="cancelSurveyMode">Delegate to cancel the survey mode dialog.</param>
        /// <param name="port">The port being used by the VBox.</param>
        /// <param name="api">The VBox api instance.</param>
        /// <param name="isImuIntegrationEnabled">Indicates whether IMU integration is enabled.</param>
        public StaticTargetSurvey(
          string title,
          int numberOfVboxTargetsInUse,
          IList<VBoxGeodeticWithHeading> staticTargets,
          Action cancelSurveyMode,
          ComPort port,
          IVBoxApi api,
          bool isImuIntegrationEnabled)
            : base(title, cancelSurveyMode, port, api, isImuIntegrationEnabled)
        {
            this.NumberOfVboxTargetsInUse = numberOfVboxTargetsInUse;
            // The caller's list is kept so Ok can write the result back into it in place.
            this.StaticTargets = staticTargets;
            this.SurveyedTargets = new ObservableCollection<VBoxGeodeticWithHeading>();

            if (staticTargets != null)
            {
                foreach (VBoxGeodeticWithHeading st in staticTargets)
                {
                    // Targets are copied with their heading so cancelling leaves the caller's list
                    // untouched.
                    this.SurveyedTargets.Add(new VBoxGeodeticWithHeading(st.AltitudeMetres, st.LatitudeRadians, st.LongitudeRadians, st.HeadingReference));
                }
            }

            this.AddSurveyedTarget = new MelmevoCommand(this.ExecuteAddSurveyedTarget, this.CanAddSurveyedTarget);
            this.SetSurveyedTargetHeading = new MelmevoCommand(this.ExecuteSetSurveyedTargetHeading, this.CanSetSurveyedTargetHeading);
            this.ClearSurveyedTargets = new MelmevoCommand(this.ExecuteClearSurveyedTargets, this.CanClearSurveyedTargets);

            this.RemoveSurveyedTarget = new MelmevoCommand(this.ExecuteRemoveSurveyedTarget, this.CanRemoveSurveyedTarget);

            this.IsRtkSupported = true;
            this.IsLoadSupported = true;
            this.IsSaveSupported = true;
            // Communications start after all commands and collections are set up.
            this.StartCommsRunning();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Channel Name Prefix from the static target settings.
        /// </summary>
        public string ChannelNamePrefix => StaticTargetSettings.ChannelNamePrefix;

        /// <summary>
        /// Gets the add surveyed target command.
        /// </summary>
        public ICommand AddSurveyedTarget { get; private set; }

        /// <summary>
        /// Gets the set surveyed target heading command.
        /// </summary>
        public ICommand SetSurveyedTargetHeading { get; private set; }

        /// <summary>
        /// Gets the clear surveyed targets command.
        /// </summary>
        public ICommand ClearSurveyedTargets { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the set heading tool tip help needs to be displayed.
        /// </summary>
        public bool SetHeadingHelpRequired => this.SurveyedTargets.Any(t => !t.HeadingSet);

        /// <summary>
        /// Gets the maximum number of static targets allowed as defined by the minimum of
        /// the total number of vbox targets allowed and the number of targets allowed by the firmware.
        /// </summary>
        public int MaximumTargetsAllowed => Math.Min(Adas.TotalNumberOfVboxAndStaticTargetsAllowed - this.NumberOfVboxTargetsInUse, StaticTargetSettings.TotalNumberOfStaticTargetsAllowed);

        /// <summary>
        /// Gets the number of vbox targets in use.
        /// </summary>
        public int NumberOfVboxTargetsInUse { get; private set; }

        /// <summary>
        /// Gets the remove surveyed target command.
        /// </summary>
        public ICommand RemoveSurveyedTarget { get; private set; }

        /// <summary>
        /// Gets the current collection of VBox targets.
        /// </summary>
        public ObservableCollection<VBoxGeodeticWithHeading> SurveyedTargets { get; private set; }

        /// <summary>
        /// Gets the current collection of VBox targets.
        /// </summary>
        private IList<VBoxGeodeticWithHeading> StaticTargets { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Provides the defalt heading angle calculated between two geodetic positions.
        /// </summary>
        /// <param name="reference">The referecne point.</param>
        /// <param name="point">The other point.</param>
        /// <param name="offset">An optional offset angle in degrees added post creation of the angle.</param>
        /// <returns>A heading angle which defaults to the heading pointing from Point to Reference.</returns>
        public static double GetReferenceHeading(Geodetic reference, Geodetic point, double offset = 180)
        {
            // SurfaceDistance returns the bearing from reference to point through angle; the
            // distance it returns is discarded.
            double angle = 0d;
            _ = reference.SurfaceDistance(ref point, ref angle);
            // The default offset of 180 reverses the bearing, so the heading points from the point
            // back to the reference; a bearing of 30 degrees gives 210.
            angle = angle.ToDegrees() + offset;

            // A single subtraction wraps results of 360 or more; a bearing of 270 plus 180 gives
            // 90.
            return angle >= 360 ? angle - 360 : angle;
        }

        /// <summary>
        /// Indicates whether the Ok command can be executed, which depends on whether
        /// there is a current static configuration.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        /// <returns><c>true</c> if the operation can be performed, <c>false</c> if not.</returns>
        protected internal override bool CanExecuteOk(object param)
        {
            // Ok needs the count within the limit and the last target's heading set; an empty list
            // is allowed and clears the caller's targets.
            return this.SurveyedTargets.Count <= this.MaximumTargetsAllowed && (this.SurveyedTargets.Count == 0 || this.SurveyedTargets[this.SurveyedTargets.Count - 1].HeadingSet);
        }

        /// <summary>
        /// Indicates whether the load settings command can be executed.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        /// <returns><c>true</c> if the operation can be performed, <c>false</c> if not.</returns>
        protected internal override bool CanLoadSettings(object param)
        {
            // The limit shrinks as more VBox targets are in use, since both kinds share one total.
            return this.SurveyedTargets.Count < this.MaximumTargetsAllowed;
        }

        /// <summary>
        /// Indicates whether the save settings command can be executed.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        /// <returns><c>true</c> if the operation can be performed, <c>false</c> if not.</returns>
        protected internal override bool CanSaveSettings(object param)
        {
            // Only the last target's heading is checked, because a target can be added only after
            // the one before it has a heading.
            return this.SurveyedTargets.Count > 0 && this.SurveyedTargets[this.SurveyedTargets.Count - 1].HeadingSet;
        }

        /// <summary>
        /// Performs a load of the configuration settings.
        /// </summary>
        /// <param name="param">An ICommand parameter.</param>
        protected internal override void ExecuteLoadSettings(object param)
        {
            if (this.CanLoadSettings(param))
            {
                Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(localLoadComplete, null);
            }
        }

        /// <summary>
        /// Executes the Ok command to perform an update of the VBox settings and then close the dialog.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        protected internal override void ExecuteOk(object param)
        {
            if (this.CanExecuteOk(param))
            {
                if (this.StaticTargets != null)
                {
                    this.StaticTargets.Clear();
                    foreach (VBoxGeodeticWithHeading st in this.SurveyedTargets)
                    {
                        this.StaticTargets.Add(new VBoxGeodeticWithHeading(st.AltitudeMetres, st.LatitudeRadians, st.LongitudeRadians, st.HeadingReference));
                    }
                }

                base.ExecuteCancel(param);
            }
        }

        /// <summary>
        /// Performs a save of the configuration settings.
        /// </summary>
        /// <param name="param">An ICommand parameter.</param>
        protected internal override void ExecuteSaveSettings(object param)
        {
            if (this.CanSaveSettings(param))
            {
                string savePath = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Resources.VbcFilter);
                if (!string.IsNullOrWhiteSpace(savePath))
                {
                    VBoxConfigurationFiles.SaveStaticTargets(
                        savePath,
                        this.SurveyedTargets[0].AsGeodetic,
                        this.SurveyedTargets.Select(st => (new LocalTangentPlane(st.AsGeodetic, this.SurveyedTargets[0].AsGeodetic), (double)st.HeadingReference)).ToList());
                }
            }
        }

        /// <summary>
        /// Determines whether the add surveyed target command can be executed.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>True if the command can be executed, false if not.</returns>
        private bool CanAddSurveyedTarget(object param)
        {
            // Adding needs enough satellites, room under the limit and a heading on the last
            // target, so targets are completed one at a time.
            return this.IsSatellitesCountOk && this.SurveyedTargets.Count < this.MaximumTargetsAllowed && (this.SurveyedTargets.Count == 0 || this.SurveyedTargets[this.SurveyedTargets.Count - 1].HeadingSet);
        }

        /// <summary>
        /// Determines whether the clear command can be executed.
        /// </summary>
        /// <param name="param">The ICommand parameter.</param>
        /// <returns>True if the command can be executed.</returns>
        private bool CanClearSurveyedTargets(object param)
        {
            return this.SurveyedTargets.Count > 0;
        }

        /// <summary>
        /// Returns true if the remove surveyed target command can be executed, false otherwise.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        /// <returns>True if the command can be executed, false if not.</returns>
        private bool CanRemoveSurveyedTarget(object param)
        {
            return param is VBoxGeodeticWithHeading surveyedTarget && this.SurveyedTargets.Contains(surveyedTarget);
        }

        /// <summary>
        /// Determine if the set surveyed target heading command can be executed.
        /// </summary>
        /// <param name="param">The command parameters from the ICommand interface.</param>
        /// <returns>True if the surveyed target heading can be set, false if not.</returns>
        private bool CanSetSurveyedTargetHeading(object param)
        {
            // A heading can be set once, on a target whose position is set and whose heading is
            // not.
            return param is VBoxGeodeticWithHeading vboxTargetWithHeading && vboxTargetWithHeading.PositionSet && !vboxTargetWithHeading.HeadingSet;
        }

        /// <summary>
        /// Adds a new surveyed target.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        private void ExecuteAddSurveyedTarget(object param)
        {
            if (this.CanAddSurveyedTarget(param))
            {
                // Origin is set from the current position before the target is made so the new
                // target and the bound Origin value agree.
                this.Origin = new Geodetic(this.CurrentPosition.Latitude, this.CurrentPosition.Longitude, this.CurrentPosition.Altitude);
                this.RaisePropertyChanged(nameof(this.Origin));

                //// Already in the correct xyz reference frame so just add it
                this.SurveyedTargets.Add(new VBoxGeodeticWithHeading(this.Origin.Altitude, this.Origin.Latitude, this.Origin.Longitude));
                this.RaisePropertyChanged(nameof(this.SurveyedTargets));
                // A new target has no heading, so the help flag can change.
                this.RaisePropertyChanged(nameof(this.SetHeadingHelpRequired));

                CommandManager.InvalidateRequerySuggested();
                Messenger.Default.Send((SurveyModeType.StaticTarget, this.SurveyedTargets.Last()));
            }
        }

        /// <summary>
        /// Execute method for the set surveyed target heading command.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        private void ExecuteSetSurveyedTargetHeading(object param)
        {
            if (param is VBoxGeodeticWithHeading vboxTargetWithHeading && this.CanSetSurveyedTargetHeading(param))
            {
                // The heading is the bearing from the current position back to the target, so the
                // user stands where the heading should point from.
                vboxTargetWithHeading.SetHeading(GetReferenceHeading((Geodetic)vboxTargetWithHeading, this.CurrentPosition));
                this.RaisePropertyChanged(nameof(this.SetHeadingHelpRequired));
            }
        }

        /// <summary>
        /// The execute method for the clear surveyed targets command.
        /// </summary>
        /// <param name="param">Not used.</param>
        private void ExecuteClearSurveyedTargets(object param)
        {
            if (this.CanClearSurveyedTargets(param))
            {
                this.SurveyedTargets.Clear();

                this.RaisePropertyChanged(nameof(this.SurveyedTargets));
                this.RaisePropertyChanged(nameof(this.SetHeadingHelpRequired));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Attempts to remove a surveyed target.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        private void ExecuteRemoveSurveyedTarget(object param)
        {
            if (this.CanRemoveSurveyedTarget(param))
            {
                _ = this.SurveyedTargets.Remove((VBoxGeodeticWithHeading)param);

                this.RaisePropertyChanged(nameof(this.SurveyedTargets));
                this.RaisePropertyChanged(nameof(this.SetHeadingHelpRequired));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Event handler for the completion of a background load of a survey.
        /// </summary>
        /// <param name="args">Event data.</param>
        private void localLoadComplete(VBoxConfigurationFiles.LoadCompleteEventArgs args)
        {
            if (System.IO.File.Exists(args.TheFile?.FullName))
            {
                int numberOfTargets = this.SurveyedTargets.Count;

                if (args.Lanes != null && args.Lanes.Length > 0)
                {
                    LaneDefinition[] staticTargetsToLoad = args.Lanes.Where(lane => lane.StructureID == VBoxConfigurationFiles.VbcStructureType.StaticPoints).ToArray();
                    if (staticTargetsToLoad != null && staticTargetsToLoad.Length > 0)
                    {
                        foreach (LaneDefinition laneDef in staticTargetsToLoad.Where(st => st.StaticPoints?.Length > 0))
                        {
                            // Points with an angle of -1 are skipped.
                            foreach (Melmevo.FileRoutines.StaticPoint staticTarget in laneDef.StaticPoints.Where(s => s.Angle != -1f))
                            {
                                // This check uses greater than, so loading can go one past the
                                // limit; the overflow is reported after the loop.
                                if (this.SurveyedTargets.Count > this.MaximumTargetsAllowed)
                                {
                                    break;
                                }

                                //// the survey points are relative to the reference so we need to convert to geodetic
                                LocalTangentPlane ned = new LocalTangentPlane(staticTarget.Northing1, staticTarget.Easting1, staticTarget.Up1);
                                Geodetic geodeticReference = new Geodetic(laneDef.Reference.Latitude, laneDef.Reference.Longitude, laneDef.Reference.Altitude);
                                // The stored north, east, up offsets are converted back to
                                // geodetic coordinates via ECEF from the lane reference.
                                Geodetic result = ned.ToEcef(ref geodeticReference).ToGeodetic();

                                // The stored angle becomes the target heading.
                                this.SurveyedTargets.Add(new VBoxGeodeticWithHeading(result.Altitude, result.Latitude, result.Longitude, staticTarget.Angle));
                            }
                        }

                        this.RaisePropertyChanged(nameof(this.SurveyedTargets));
                        CommandManager.InvalidateRequerySuggested();
                    }
                }

                // Nothing added, even from a file with only skipped points, is reported as a file
                // without valid data.
                if (numberOfTargets == this.SurveyedTargets.Count)
                {
                    base.FileDidNotContainAnyValidData();
                }
                else if (this.SurveyedTargets.Count > this.MaximumTargetsAllowed)
                {
                    // somehow we have managed to load up more MaximumTargetsAllowed which is wrong.
                    this.IsBusy = false;
                    // IsBusy is cleared before the modal message so the dialog is not left busy
                    // behind it.
                    _ = System.Windows.MessageBox.Show(BaseModulesResources.TooManyTargetsDefined, BaseModulesResources.Information);
                }
            }
        }
        #endregion
    }
}
