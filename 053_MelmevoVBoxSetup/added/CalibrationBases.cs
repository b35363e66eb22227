using System;
using System.Collections.Generic;
using System.Diagnostics;
using Melmevo.Utilities;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base of the dual antenna calibrations (true heading alignment, pitch and roll level). A
    /// calibration runs for its test time on the unit's live data, taken while the vehicle's speed
    /// is within the calibration's range; each live data update is handed to the calibration,
    /// which gathers its samples, and at the end it reports the result (complete) or its initial
    /// value (cancelled).
    /// </summary>
    public abstract partial class DualAntennaCalibrationBase : BasePropertyChanged, IDualAntennaCalibration
    {
        private readonly Stopwatch runTime = new Stopwatch();
        private CalibrationStatusType calibrationStatus = CalibrationStatusType.Ready;
        private float currentSpeed;

        protected DualAntennaCalibrationBase(ComPort port, CalibrationType calibrationMode, float initialValue, float minSpeedKmh, float maxSpeedKmh, float testTimeSeconds)
        {
            Port = port;
            CalibrationMode = calibrationMode;
            InitialValue = initialValue;
            CalibrationMinSpeedKmh = minSpeedKmh;
            CalibrationMaxSpeedKmh = maxSpeedKmh;
            CalibrationTestTime = testTimeSeconds;
        }

        protected ComPort Port { get; }

        /// <summary>The value in use before the calibration, reported when it is cancelled.</summary>
        protected float InitialValue { get; }

        /// <summary>The records of the last live data update: record id and channel values.</summary>
        protected IEnumerable<(RecordId, float[])> LiveData { get; private set; } = new List<(RecordId, float[])>();

        public string CalibrationDescription { get; protected set; }

        public CalibrationType CalibrationMode { get; }

        public float CalibrationMinSpeedKmh { get; }

        public float CalibrationMaxSpeedKmh { get; }

        public float CalibrationTestTime { get; }

        public float CurrentSpeed
        {
            get => currentSpeed;
            private set
            {
                currentSpeed = value;
                RaisePropertyChanged();
            }
        }

        public CalibrationStatusType CalibrationStatus
        {
            get => calibrationStatus;
            private set
            {
                calibrationStatus = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(CalibrationHasFinished));
            }
        }

        public float CalibrationTimeRemaining => Math.Max(0, CalibrationTestTime - (float)runTime.Elapsed.TotalSeconds);

        public bool CalibrationHasFinished => CalibrationStatus == CalibrationStatusType.Complete || CalibrationStatus == CalibrationStatusType.Cancelled;

        public void CalibrationStart()
        {
            Reset();
            CalibrationStatus = CalibrationStatusType.Running;
        }

        public void CalibrationStop()
        {
            if (CalibrationStatus == CalibrationStatusType.Running)
            {
                runTime.Reset();
                CalibrationStatus = CalibrationStatusType.Cancelled;
                OnCalibrationEnd(CalibrationStatusType.Cancelled);
            }
        }

        /// <summary>
        /// Takes a live data update from the unit at the vehicle's speed. Outside the speed range
        /// the samples gathered so far are dropped; the calibration ends once it has run for its
        /// test time within the range.
        /// </summary>
        public void UpdateLiveData(IEnumerable<(RecordId, float[])> liveData, float speedKmh)
        {
            CurrentSpeed = speedKmh;
            if (CalibrationStatus != CalibrationStatusType.Running)
            {
                return;
            }

            if (speedKmh < CalibrationMinSpeedKmh || speedKmh > CalibrationMaxSpeedKmh)
            {
                Reset();
                return;
            }

            runTime.Start();
            LiveData = liveData;
            OnLiveDataUpdated();
            RaisePropertyChanged(nameof(CalibrationTimeRemaining));
            if (CalibrationTimeRemaining <= 0)
            {
                runTime.Stop();
                CalibrationStatus = CalibrationStatusType.Complete;
                OnCalibrationEnd(CalibrationStatusType.Complete);
            }
        }

        /// <summary>Starts the test time again and drops the samples gathered.</summary>
        protected void Reset()
        {
            runTime.Reset();
            OnCalibrationReset();
            RaisePropertyChanged(nameof(CalibrationTimeRemaining));
        }

        protected abstract void OnLiveDataUpdated();

        protected abstract void OnCalibrationReset();

        protected abstract void OnCalibrationEnd(CalibrationStatusType status);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// The dual antenna settings of a unit.
    /// </summary>
    public abstract partial class DualAntennaSettingsBase : BasePropertyChanged
    {
        protected bool isEnabled;

        /// <summary>Whether the unit works in dual antenna mode.</summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// The calibration of the unit's internal analogue inputs.
    /// </summary>
    public abstract partial class InternalAnalogueToDigitalCalibrationBase : BasePropertyChanged
    {
    }
}
