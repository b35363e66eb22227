namespace Melmevo.VBox.Setup
{
    using Melmevo.Comms.Serial;
    using Melmevo.Core.Win;
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using Melmevo.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// Performs the communications and dialog handling for the VBox signposts survey mode.
    /// </summary>
    public class SignPostSurvey : SurveyBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SignPostSurvey"/> class.
        /// </summary>
        /// <param name="title">The title used in the dialog box.</param>
        /// <param name="maximumSignPostsAllowed">The maximum number of VBox signposts allowed.</param>
        /// <param name="signPosts">The current collection of signposts.</param>
        /// <param name="setSignPostData">Delegate to set the signpost data at the parent level.</param>
        /// <param name="cancelSurveyMode">Delegate to cancel the survey mode dialog.</param>
        /// <param name="port">The port being used by the VBox.</param>
        /// <param name="api">The VBox api instance.</param>
        /// <param name="isImuIntegrationEnabled">Indicates whether IMU integration is enabled.</param>
        public SignPostSurvey(
           string title,
           int maximumSignPostsAllowed,
           IList<VBoxGeodeticWithHeading> signPosts,
           Action<IList<VBoxGeodeticWithHeading>, StaticPointSettings> setSignPostData,
           Action cancelSurveyMode,
           ComPort port,
           IVBoxApi api,
           bool isImuIntegrationEnabled)
            : base(title, cancelSurveyMode, port, api, isImuIntegrationEnabled)
        {
            // This limit governs adding and loading signposts; CanLoadSettings compares against
            // SignPostSettings.MaximumSignPostsAllowed instead.
            this.MaximumSignPostsAllowed = maximumSignPostsAllowed;

            this.SurveyedSignPosts = new ObservableCollection<VBoxGeodeticWithHeading>();
            if (signPosts != null)
            {
                foreach (VBoxGeodeticWithHeading sp in signPosts)
                {
                    // Copies are made so edits in the dialog do not touch the caller's list until
                    // Ok; headings are not carried over.
                    this.SurveyedSignPosts.Add(new VBoxGeodeticWithHeading(sp.AltitudeMetres, sp.LatitudeRadians, sp.LongitudeRadians));
                }
            }

            this.AddSurveyedSignPost = new MelmevoCommand(this.ExecuteAddSurveyedSignPost, this.CanAddSurveyedSignPost);
            this.ClearSurveyedSignPosts = new MelmevoCommand(this.ExecuteClearSurveyedSignPost, this.CanClearSurveyedSignPosts);

            this.RemoveSurveyedSignPost = new MelmevoCommand(this.ExecuteRemoveSurveyedSignPost, this.CanRemoveSurveyedSignPost);

            // These flags enable the RTK, load and save features in the base dialog.
            this.IsRtkSupported = true;
            this.IsLoadSupported = true;
            this.IsSaveSupported = true;
            this.SetSignPostData = setSignPostData;
            // Communications start last, after commands and collections exist, so position updates
            // can reach a fully built object.
            this.StartCommsRunning();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the add surveyed signpost command.
        /// </summary>
        public ICommand AddSurveyedSignPost { get; private set; }

        /// <summary>
        /// Gets the clear surveyed signposts command.
        /// </summary>
        public ICommand ClearSurveyedSignPosts { get; private set; }

        /// <summary>
        /// Gets the maximum number of vbox signposts allowed.
        /// </summary>
        public int MaximumSignPostsAllowed { get; private set; }

        /// <summary>
        /// Gets the remove surveyed signpost command.
        /// </summary>
        public ICommand RemoveSurveyedSignPost { get; private set; }

        /// <summary>
        /// Gets the current collection of VBox signposts.
        /// </summary>
        public ObservableCollection<VBoxGeodeticWithHeading> SurveyedSignPosts { get; private set; }

        private StaticPointSettings SensorSettings { get; set; }

        private Action<IList<VBoxGeodeticWithHeading>, StaticPointSettings> SetSignPostData { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Indicates whether the load settings command can be executed.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        /// <returns><c>true</c> if the operation can be performed, <c>false</c> if not.</returns>
        protected internal override bool CanLoadSettings(object param)
        {
            // Loading is offered against the static SignPostSettings limit, which may differ from
            // the per-instance MaximumSignPostsAllowed used when adding.
            return SurveyedSignPosts.Count < SignPostSettings.MaximumSignPostsAllowed;
        }

        /// <summary>
        /// Indicates whether the save settings command can be executed.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        /// <returns><c>true</c> if the operation can be performed, <c>false</c> if not.</returns>
        protected internal override bool CanSaveSettings(object param)
        {
            return SurveyedSignPosts.Count > 0;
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
        /// Performs a save of the configuration settings.
        /// </summary>
        /// <param name="param">An ICommand parameter.</param>
        protected internal override void ExecuteSaveSettings(object param)
        {
            // The save prompt is shown even with an empty list; CanSaveSettings guards only the
            // command binding.
            var savePath = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Resources.VbcFilter);
            if (!string.IsNullOrWhiteSpace(savePath))
            {
                // The first signpost is the reference, and every signpost, including the first, is
                // stored as a local offset from it, so the first is always at the origin.
                VBoxConfigurationFiles.SaveSignPosts(
                    savePath,
                    this.SurveyedSignPosts[0].AsGeodetic,
                    this.SurveyedSignPosts.Select(sp => new LocalTangentPlane(sp.AsGeodetic, this.SurveyedSignPosts[0].AsGeodetic)).ToList(),
                    this.SensorSettings);
            }
        }

        /// <summary>
        /// Determines whether the add surveyed signpost command can be executed.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>True if the command can be executed, false if not.</returns>
        private bool CanAddSurveyedSignPost(object param)
        {
            // A signpost can be added only with a satellite count accepted by the base and while
            // under the instance limit.
            return this.IsSatellitesCountOk && this.SurveyedSignPosts.Count < this.MaximumSignPostsAllowed;
        }

        /// <summary>
        /// Determines whether the clear command can be executed.
        /// </summary>
        /// <param name="param">The ICommand parameter.</param>
        /// <returns>True if the command can be executed.</returns>
        private bool CanClearSurveyedSignPosts(object param)
        {
            return this.SurveyedSignPosts.Count > 0;
        }

        /// <summary>
        /// Indicates whether the Ok command can be executed, which depends on whether
        /// there is a delegate to receive the signpost data.
        /// </summary>
        /// <param name="param">ICommand parameter.</param>
        /// <returns><c>true</c> if the operation can be performed, <c>false</c> if not.</returns>
        protected internal override bool CanExecuteOk(object param)
        {
            return this.SetSignPostData != null;
        }

        /// <summary>
        /// Returns true if the remove surveyed target command can be executed, false otherwise.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        /// <returns>True if the command can be executed, false if not.</returns>
        private bool CanRemoveSurveyedSignPost(object param)
        {
            // Removal accepts any VBoxGeodetic that the collection contains; the later cast
            // assumes it is a VBoxGeodeticWithHeading.
            return param is VBoxGeodetic surveyedTarget && this.SurveyedSignPosts.Contains(surveyedTarget);
        }

        /// <summary>
        /// Adds a new surveyed signpost.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        private void ExecuteAddSurveyedSignPost(object param)
        {
            if (this.CanAddSurveyedSignPost(param))
            {
                // The new signpost takes the current receiver position without a heading.
                this.SurveyedSignPosts.Add(new VBoxGeodeticWithHeading(this.CurrentPosition.Altitude, this.CurrentPosition.Latitude, this.CurrentPosition.Longitude));
                this.RaisePropertyChanged(nameof(this.SurveyedSignPosts));
                // Command states depend on the count, so WPF is asked to query CanExecute again.
                CommandManager.InvalidateRequerySuggested();

                // Other listeners learn of the new signpost through the MVVM Light messenger,
                // tagged by survey mode.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((SurveyModeType.SignPost, this.SurveyedSignPosts.Last()));
            }
        }

        /// <summary>
        /// The execute method for the clear survey signpost command.
        /// </summary>
        /// <param name="param">Not used.</param>
        private void ExecuteClearSurveyedSignPost(object param)
        {
            if (this.CanClearSurveyedSignPosts(param))
            {
                this.SurveyedSignPosts.Clear();

                this.RaisePropertyChanged(nameof(this.SurveyedSignPosts));
                CommandManager.InvalidateRequerySuggested();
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
                // The live collection and the sensor settings from the last load (null if none)
                // are handed to the parent before the dialog closes.
                this.SetSignPostData?.Invoke(this.SurveyedSignPosts, this.SensorSettings);
                // Closing goes through the base cancel path so Ok and Cancel close the dialog the
                // same way.
                base.ExecuteCancel(param);
            }
        }

        /// <summary>
        /// Attempts to remove a surveyed target.
        /// </summary>
        /// <param name="param">The command parameter from the ICommand interface.</param>
        private void ExecuteRemoveSurveyedSignPost(object param)
        {
            if (this.CanRemoveSurveyedSignPost(param))
            {
                this.SurveyedSignPosts.Remove((VBoxGeodeticWithHeading)param);

                this.RaisePropertyChanged(nameof(this.SurveyedSignPosts));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Event handler for the completion of a background load of a survey.
        /// </summary>
        /// <param name="args">Event data.</param>
        private void localLoadComplete(VBoxConfigurationFiles.LoadCompleteEventArgs args)
        {
            // A null file reference becomes a null path and File.Exists returns false, so a
            // cancelled load does nothing.
            if (System.IO.File.Exists(args.TheFile?.FullName))
            {
                // The count before loading shows whether anything was added; loaded signposts are
                // appended to any already surveyed.
                int numberOfTargets = this.SurveyedSignPosts.Count;

                if (args.Lanes != null && args.Lanes.Length > 0)
                {
                    LaneDefinition[] signPostsToLoad = args.Lanes.Where(lane => lane.StructureID == VBoxConfigurationFiles.VbcStructureType.StaticPoints).ToArray();
                    if (signPostsToLoad != null && signPostsToLoad.Length > 0)
                    {
                        //// there should only be one lane definition.
                        this.SensorSettings = new StaticPointSettings(signPostsToLoad[0].SignPostSensorSettings);

                        // Lanes with null or empty StaticPoints are skipped.
                        foreach (LaneDefinition laneDef in signPostsToLoad.Where(sp => sp.StaticPoints?.Length > 0))
                        {
                            foreach (StaticPoint sp in laneDef.StaticPoints)
                            {
                                // Loading stops at the instance limit; points beyond it are
                                // dropped without notice.
                                if (this.SurveyedSignPosts.Count >= this.MaximumSignPostsAllowed)
                                {
                                    break;
                                }

                                LocalTangentPlane ned = new LocalTangentPlane(sp.Northing1, sp.Easting1, sp.Up1);
                                Geodetic geodeticReference = new Geodetic(laneDef.Reference.Latitude, laneDef.Reference.Longitude, laneDef.Reference.Altitude);
                                // Stored points are north, east, up offsets from the lane
                                // reference, turned back into latitude, longitude and altitude
                                // through ECEF.
                                Geodetic result = ned.ToEcef(ref geodeticReference).ToGeodetic();

                                this.SurveyedSignPosts.Add(new VBoxGeodeticWithHeading(result.Altitude, result.Latitude, result.Longitude));
                            }

                            // The inner break leaves only the point loop, so the lane loop also
                            // has to stop.
                            if (this.SurveyedSignPosts.Count >= this.MaximumSignPostsAllowed)
                            {
                                break;
                            }
                        }
                    }

                    this.RaisePropertyChanged(nameof(this.SurveyedSignPosts));
                    CommandManager.InvalidateRequerySuggested();
                }

                // Adding nothing, including when the limit was already reached, is reported as a
                // file without valid data.
                if (numberOfTargets == this.SurveyedSignPosts.Count)
                {
                    base.FileDidNotContainAnyValidData();
                }
            }
        }
        #endregion
    }
}
