using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base of the ADAS surveys (lines, static targets, sign posts, vehicle points, pedestrian
    /// subject): the survey window's title and commands (OK, cancel, save and load of the
    /// surveyed settings), the datum and reference heading surveyed, and the unit the positions
    /// come from. Each survey says which commands it supports and when they may run.
    /// </summary>
    public abstract partial class SurveyBase : BasePropertyChanged, IDisposable
    {
        private Geodetic? datum;
        private Geodetic? referenceHeading;
        private bool isBusy;
        private string okButtonText;
        private bool isSatellitesCountOk;

        /// <summary>The fewest satellites a surveyed position may be taken with (a 3D fix).</summary>
        public const byte MinimumSatellites = 4;

        /// <summary>Set once the survey has been disposed.</summary>
        protected bool disposed;

        protected SurveyBase(string title, Action cancelSurveyMode, ComPort port, IVBoxApi api, bool isImuIntegrationEnabled = false, string okText = null)
        {
            Title = title;
            CancelSurveyMode = cancelSurveyMode;
            Port = port;
            Api = api;
            IsImuIntegrationEnabled = isImuIntegrationEnabled;
            okButtonText = okText;
            Messenger.Default.Register<(byte Satellites, double Speed, SolutionType Solution, double SpeedIxsFix, double Latitude, double Longitude, double Altitude)>(this, OnLiveDataUpdated);
            Ok = new MelmevoCommand(ExecuteOk, CanExecuteOk);
            Cancel = new MelmevoCommand(ExecuteCancel);
            SaveSettings = new MelmevoCommand(ExecuteSaveSettings, CanSaveSettings);
            LoadSettings = new MelmevoCommand(ExecuteLoadSettings, CanLoadSettings);
        }

        public string Title { get; }

        /// <summary>The text of the OK button (null for the default text).</summary>
        public string OkButtonText
        {
            get => okButtonText;
            protected set
            {
                okButtonText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>Whether settings can be loaded from a file in this survey.</summary>
        public bool IsLoadSupported { get; protected set; }

        /// <summary>True once the origin has been surveyed.</summary>
        public bool IsOriginSet { get; protected set; }

        /// <summary>The origin the surveyed points are measured from.</summary>
        public Geodetic Origin { get; protected set; }

        /// <summary>The unit's GPS engine and where its GNSS optimisation setting is kept.</summary>
        protected GpsEngine Gps { get; private set; }

        protected int GnssOptimisationAddress { get; private set; }

        /// <summary>The last live survey data from the unit.</summary>
        public (byte Satellites, double Speed, SolutionType Solution, double SpeedIxsFix, double Latitude, double Longitude, double Altitude) CurrentLiveData { get; private set; }

        /// <summary>True while the unit sees enough satellites for a position to be surveyed.</summary>
        public bool IsSatellitesCountOk
        {
            get => isSatellitesCountOk;
            private set
            {
                isSatellitesCountOk = value;
                RaisePropertyChanged();
            }
        }

        protected void InitializeGpsInformation(GpsEngine gps, int gnssOptimisationAddress)
        {
            Gps = gps;
            GnssOptimisationAddress = gnssOptimisationAddress;
        }

        /// <summary>Lets the unit send its data again, so that the live survey data flow.</summary>
        protected void StartCommsRunning()
        {
            Port?.SetQuiet_StandardProtocol(false, false);
        }

        private void OnLiveDataUpdated((byte Satellites, double Speed, SolutionType Solution, double SpeedIxsFix, double Latitude, double Longitude, double Altitude) data)
        {
            CurrentLiveData = data;
            IsSatellitesCountOk = data.Satellites >= MinimumSatellites;
            CurrentPosition = new Geodetic(data.Latitude, data.Longitude, data.Altitude);
        }

        public ComPort Port { get; }

        public IVBoxApi Api { get; }

        public bool IsImuIntegrationEnabled { get; }

        /// <summary>Leaves survey mode (called when the survey is cancelled).</summary>
        protected Action CancelSurveyMode { get; }

        public ICommand Ok { get; }

        public ICommand Cancel { get; }

        public ICommand SaveSettings { get; }

        public ICommand LoadSettings { get; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                RaisePropertyChanged();
            }
        }

        public virtual Geodetic? Datum
        {
            get => datum;
            protected set
            {
                datum = value;
                RaisePropertyChanged();
            }
        }

        public virtual Geodetic? ReferenceHeading
        {
            get => referenceHeading;
            protected set
            {
                referenceHeading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The unit's current position.</summary>
        public virtual Geodetic CurrentPosition { get; protected internal set; }

        public virtual bool IsOkSupported => true;

        public virtual bool IsSaveSupported { get; protected set; } = true;

        /// <summary>Whether the survey can use the IMU's integration (the view offers it).</summary>
        public bool IsImuIntegrationSupported { get; protected set; }

        public virtual bool IsRtkSupported { get; protected internal set; }

        protected internal virtual bool CanExecuteOk(object param) => true;

        protected internal virtual void ExecuteOk(object param)
        {
        }

        /// <summary>Leaves the survey without keeping what was surveyed.</summary>
        protected internal virtual void ExecuteCancel(object param)
        {
            CancelSurveyMode?.Invoke();
        }

        protected internal virtual bool CanSaveSettings(object param) => false;

        protected internal virtual void ExecuteSaveSettings(object param)
        {
        }

        protected internal virtual bool CanLoadSettings(object param) => false;

        protected internal virtual void ExecuteLoadSettings(object param)
        {
        }

        /// <summary>A loaded file held nothing usable: the survey stops being busy.</summary>
        protected internal virtual void FileDidNotContainAnyValidData()
        {
            IsBusy = false;
        }

        /// <summary>Releases what the survey holds (subscriptions, the unit's live data).</summary>
        protected virtual void DisposeOfThis()
        {
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
            DisposeOfThis();
            disposed = true;
        }
    }
}
