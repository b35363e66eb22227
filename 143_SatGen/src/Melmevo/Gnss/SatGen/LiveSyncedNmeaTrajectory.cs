using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource.Nmea;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A source for a live trajectory that is currently live in scenario generation. This sample source is syncronized with a live NMEA stream from a comport.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Available data from NMEA is used to compute a trajectory. Position comes from GGA, and speed from either RMC or VTG.
    /// </para>
    /// <para>
    /// Velocity is computed by differentiating a spline of the positions acquired from GGA.
    /// </para>
    /// </remarks>
    public class LiveSyncedNmeaTrajectory : Trajectory, ILiveTrajectory
    {
        /// <summary>
        /// The minimum <see cref="SampleRate"/> measurement that is detected before the first published sample.
        /// </summary>
        private const int minSampleRateDetection = 11;

        /// <summary>
        /// The maximum <see cref="SampleRate"/> measurement that is detected before the first published sample.
        /// </summary>
        private const int maxSampleRateDetection = 100;

        /// <summary>
        /// The <see cref="ComPort"/> of this <see cref="LiveSyncedNmeaTrajectory"/>.
        /// </summary>
        private readonly ComPort comPort;

        /// <summary>
        /// A value that determines if this <see cref="LiveSyncedNmeaTrajectory"/> keeps a separate backlog of velocity samples.
        /// </summary>
        private readonly bool approxVelocity;

        /// <summary>
        /// The backlog of samples from NMEA. This list accumulates until the sample rate detection stage is exited. Then, this list is
        /// used as data in the differentiation of pseudorange.
        /// </summary>
        private readonly FixedSizeStack<Pvt> nmeaBacklog;

        /// <summary>
        /// The backlog of velocity samples. When <see cref="approxVelocity"/> is false, this is the same list as <see cref="nmeaBacklog"/>.
        /// </summary>
        private readonly FixedSizeStack<Pvt> velocityBacklog;

        /// <summary>
        /// The speeds taken from NMEA, by the time of their measurement.
        /// </summary>
        private readonly FixedSizeDictionary<GnssTime, double> pseudorangeDifferencesAtTime;

        /// <summary>
        /// An array of velocities computed from differentating the spline of position, indexed by nmea sample.
        /// </summary>
        private readonly Vector3D[] noRateVelocityDifferences;

        /// <summary>
        /// An internal array of seconds per NMEA sample, used as xData in position for use in the differentaited spline of position.
        /// </summary>
        private readonly double[] gnssTimes;

        /// <summary>
        /// An internal array of ECEF x positions, used as yData in position for use in the differentaited spline of position.
        /// </summary>
        private readonly double[] positionX;

        /// <summary>
        /// An internal array of ECEF y positions, used as yData in position for use in the differentaited spline of position.
        /// </summary>
        private readonly double[] positionY;

        /// <summary>
        /// An internal array of ECEF z positions, used as yData in position for use in the differentaited spline of position.
        /// </summary>
        private readonly double[] positionZ;

        /// <summary>
        /// The state of this <see cref="LiveSyncedNmeaTrajectory"/>. This starts in the <see cref="SyncState.Unsynced"/> state, and
        /// undergoes a state transition once the source of speed or the sample rate of the NMEA stream has been detected.
        /// </summary>
        private SyncState state;

        /// <summary>
        /// A <see cref="GnssTime"/> that locks the current time of the system as a reference point for samples from NMEA that are
        /// processed as time of day. This makes the trajectory keep a consistent clock across leap seconds.
        /// </summary>
        private GnssTime millisecondsSinceMidnightReference;

        /// <summary>
        /// A <see cref="GnssTime"/> that locks the current time of the system as a reference point for samples from NMEA that are
        /// processed as speed over ground. This makes the trajectory keep a consistent clock across leap seconds.
        /// </summary>
        private GnssTime speedTimeReference;

        /// <summary>
        /// A <see cref="GnssTime"/> that locks the current time of the system as a reference point for speed samples from NMEA that are
        /// taken from VTG messages. This makes the trajectory keep a consistent clock across leap seconds.
        /// </summary>
        private GnssTime speedSpeedVtgTimeReference;

        /// <summary>
        /// A value containing the last converted time of day in milliseconds as given by NMEA.
        /// If the GGA messages are available, this value is used update <see cref="millisecondsSinceMidnightReference"/>.
        /// </summary>
        private double lastMillisecondsSinceMidnight;

        /// <summary>
        /// A value containing the last converted time of day in milliseconds as given by NMEA.
        /// If the RMC messages are available, this value is used update <see cref="speedTimeReference"/>.
        /// </summary>
        private double lastSpeedMillisecondsSinceMidnight;

        /// <summary>
        /// A value containing the last converted time of day in milliseconds as given by NMEA.
        /// If the VTG messages are available, this value is used update <see cref="speedSpeedVtgTimeReference"/>.
        /// </summary>
        private double lastSpeedVtgMillisecondsSinceMidnight;

        /// <summary>
        /// The <see cref="GravitationalModel"/> used to convert NMEA sample geodetics positions to ECEF.
        /// </summary>
        private readonly GravitationalModel gravitationalModel;

        /// <summary>
        /// The <see cref="GnssTime"/> of the latest sample processed from the backlog.
        /// </summary>
        private GnssTime latestPseudorangeDifferenceTime;

        /// <summary>
        /// A <see cref="GnssTime"/> of the last sample that will be published to anything subscribed to the <see cref="NewSample"/> event.
        /// </summary>
        private GnssTime lastSamplePublishTime;

        /// <summary>
        /// A <see cref="Timer"/> used to publish the <see cref="TrajectoryEnded"/> event after the
        /// last published sample exceeds the <see cref="timeoutTimerAge"/> span.
        /// </summary>
        private readonly Timer timeoutTimer;

        /// <summary>
        /// The current <see cref="TimeSpan"/> after reciving a sample which determines when the publication marks a disconnected source.
        /// </summary>
        private TimeSpan timeoutTimerAge;

        /// <summary>
        /// A flag that determines if the trajectory source is in a disconnected state.
        /// </summary>
        private bool disconnected;

        /// <summary>
        /// The initial time span of the <see cref="timeoutTimer"/>, before any samples are received.
        /// </summary>
        private const int initialTimeoutSeconds = 10 * 1000;

        /// <summary>
        /// A syncrhonization lock to ensure thread safety over member variables acting as result data of the parallel implementation.
        /// </summary>
        private readonly SyncLock syncLock;

        /// <summary>
        /// A <see cref="EventHandler"/> to publish every time the source publishes a sample.
        /// </summary>
        private EventHandler<EventArgs<GnssTime>> newSample;

        /// <summary>
        /// A <see cref="EventHandler"/> to publish after the <see cref="timeoutTimer"/> deays before the last sample, and the source has been disconnected.
        /// </summary>
        private EventHandler trajectoryEnded;

        /// <summary>
        /// A guard around the <see cref="Dispose(bool)"/> method to ensure the method may only be called once.
        /// </summary>
        private readonly SingleCallGuard disposingGuard;

        /// <summary>
        /// An event which occurs when a measurement for the trajectory is ready
        /// </summary>
        public event EventHandler<EventArgs<GnssTime>> NewSample
        {
            add
            {
                EventHandler<EventArgs<GnssTime>> previous = newSample, current;
                do
                {
                    current = previous;
                    EventHandler<EventArgs<GnssTime>> combined = (EventHandler<EventArgs<GnssTime>>)Delegate.Combine(current, value);
                    previous = Interlocked.CompareExchange(ref newSample, combined, current);
                } while (previous != current);
            }

            remove
            {
                EventHandler<EventArgs<GnssTime>> previous = newSample, current;
                do
                {
                    current = previous;
                    EventHandler<EventArgs<GnssTime>> combined = (EventHandler<EventArgs<GnssTime>>)Delegate.Remove(current, value);
                    previous = Interlocked.CompareExchange(ref newSample, combined, current);
                } while (previous != current);
            }
        }

        /// <summary>
        /// An event that occurs once this <see cref="LiveSyncedNmeaTrajectory"/> can no longer longer be subscribed to.
        /// </summary>
        public event EventHandler TrajectoryEnded
        {
            add
            {
                EventHandler previous = trajectoryEnded, current;
                do
                {
                    current = previous;
                    EventHandler combined = (EventHandler)Delegate.Combine(current, value);
                    previous = Interlocked.CompareExchange(ref trajectoryEnded, combined, current);
                } while (previous != current);
            }

            remove
            {
                EventHandler previous = trajectoryEnded, current;
                do
                {
                    current = previous;
                    EventHandler combined = (EventHandler)Delegate.Remove(current, value);
                    previous = Interlocked.CompareExchange(ref trajectoryEnded, combined, current);
                } while (previous != current);
            }
        }

        /// <summary>
        /// Constructs a new <see cref="LiveSyncedNmeaTrajectory"/> using the given <paramref name="startDate"/>, communicating over the given <paramref name="portName"/>.
        /// </summary>
        /// <param name="startDate">The start date of the sync'd trajectory</param>
        /// <param name="portName">The COM port to use to communicate the NMEA stream with</param>
        /// <param name="baudRate">The baud rate for the <see cref="ComPort"/> used to communiate with NMEA</param>
        /// <param name="gravitationalModel">The gravitational model to use, when producing an <see cref="Ecef"/> from NMEA's geodetics position</param>
        /// <param name="approxVelocity">Determines whether a separate backlog of velocity samples is kept.</param>
        public LiveSyncedNmeaTrajectory(in GnssTime startDate, string portName, SerialBaudRate baudRate, GravitationalModel gravitationalModel = GravitationalModel.Egm2008, in bool approxVelocity = false)
        {
            nmeaBacklog = new FixedSizeStack<Pvt>(sampleRateDetectionNumberOfSamplesNeeded + maxSampleRateDetection);
            pseudorangeDifferencesAtTime = new FixedSizeDictionary<GnssTime, double>(adjDiffSplineNeeded);
            noRateVelocityDifferences = new Vector3D[3];
            gnssTimes = new double[adjDiffSplineNeeded];
            positionX = new double[adjDiffSplineNeeded];
            positionY = new double[adjDiffSplineNeeded];
            positionZ = new double[adjDiffSplineNeeded];
            timeoutTimerAge = TimeSpan.FromSeconds(initialTimeoutSeconds);
            syncLock = new SyncLock("The Live Nmea Trajectory's data results are not thread safe over these members", 6);
            disposingGuard = new SingleCallGuard();
            this.gravitationalModel = gravitationalModel;
            this.approxVelocity = approxVelocity == true;
            velocityBacklog = this.approxVelocity ? new FixedSizeStack<Pvt>(nmeaBacklog.Capacity) : nmeaBacklog;
            millisecondsSinceMidnightReference = GnssTime.FromUtc(startDate.UtcTime().Date);
            speedTimeReference = millisecondsSinceMidnightReference;
            speedSpeedVtgTimeReference = millisecondsSinceMidnightReference;
            Interval = new Range<GnssTime, GnssTimeSpan>(millisecondsSinceMidnightReference, GnssTime.MaxValue);

            timeoutTimer = new Timer(TimeoutTimerCallback);
            comPort = new ComPort(portName) { BaudRate = baudRate };

            if (comPort.Open())
            {
                comPort.PropertyChanged += ComPortPropertyChanged;
            }
            else
            {
                ErrorMessage = $"Could not open comport {portName} with baud {(int)baudRate}";
            }
        }

        /// <summary>
        /// The property changed handler for the <see cref="ComPort"/> when it receives
        /// new <see cref="NmeaData"/>.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">The name of the changed property</param>
        private void ComPortPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ComPort.NmeaData))
            {
                PushNmeaDataTo(comPort.NmeaData);
            }
        }

        /// <summary>
        /// Pushes a <see cref="NmeaData"/> to the appropriate day time conter. If the <see cref="NmeaData.GPS"/> contains valid
        /// speed data, or valid GGA data, then update the latest published Pvt even if a current Pvt has not been reached.
        /// </summary>
        /// <param name="data">The most recent received data from NMEA</param>
        private void PushNmeaDataTo(NmeaData data)
        {
            if (disconnected)
            {
                return;
            }

            Pvt? latest;
            (GnssTime, double)? latestVelocityData;

            if (state != SyncState.Synchronising)
            {
                latestVelocityData = default;
                if (state == SyncState.Unsynced
                    || state == SyncState.RmcSynchronised)
                {
                    latestVelocityData = TryGetRmcNmeaData(data);
                    if (state == SyncState.Unsynced && latestVelocityData.HasValue)
                    {
                        state = SyncState.RmcSynchronised;
                    }
                }

                if (!latestVelocityData.HasValue
                    && (state == SyncState.Unsynced
                        || state == SyncState.Synchronised))
                {
                    latestVelocityData = TryGetVtgNmeaData(data);
                    if (state == SyncState.Unsynced && latestVelocityData.HasValue)
                    {
                        state = SyncState.Synchronised;
                    }
                }

                if (latestVelocityData.HasValue)
                {
                    bool published = false;
                    using (LockToken simpleLock = syncLock.Lock())
                    {
                        if (latestVelocityData.Value.Item1 > latestPseudorangeDifferenceTime)
                        {
                            pseudorangeDifferencesAtTime.Add(latestVelocityData.Value.Item1, latestVelocityData.Value.Item2);

                            if (nmeaBacklog.Count > 0 && latestVelocityData.Value.Item1 == nmeaBacklog[0].Time)
                            {
                                published = TryTakePseudorangeDifferenceFromBacklog();
                            }
                        }
                    }

                    if (published)
                    {
                        FireNewSample(this, new EventArgs<GnssTime>(lastSamplePublishTime));
                    }

                    return;
                }
            }

            latest = TryGetPvtNmeaData(data);
            if (latest.HasValue)
            {
                bool published = false;
                using (LockToken simpleLock = syncLock.Lock())
                {
                    if (latest.Value.Time > latestPseudorangeDifferenceTime)
                    {
                        nmeaBacklog.Push(latest.Value);

                        if (state == SyncState.Unsynced || state == SyncState.Synchronising || pseudorangeDifferencesAtTime.ContainsKey(latest.Value.Time))
                        {
                            published = TryTakePseudorangeDifferenceFromBacklog();
                        }
                    }
                }

                if (published)
                {
                    FireNewSample(this, new EventArgs<GnssTime>(lastSamplePublishTime));
                }

                return;
            }
        }

        /// <summary>
        /// Try taking a difference of pseudorange from the nmea backlog.
        /// Once the backlog holds enough samples and the sample rate has been detected, the backlog
        /// is processed into velocities.
        /// </summary>
        /// <returns><c>true</c> if a velocity data could be computed from the backlog of Pvts. <c>false</c> otherwise.</returns>
        private bool TryTakePseudorangeDifferenceFromBacklog()
        {
            if (nmeaBacklog.Count < sampleRateDetectionNumberOfSamplesNeeded)
            {
                return false;
            }

            if (SampleRate == 0)
            {
                int measuredSampleRate = GetSampleRateWithAccuracy();
                if (measuredSampleRate == 0 || nmeaBacklog.Count < measuredSampleRate + sampleRateDetectionNumberOfSamplesNeeded)
                {
                    return false;
                }

                SampleRate = measuredSampleRate;
                timeoutTimerAge = samplesBehindIntervalTimeAllowance * SampleSpan.TimeSpan;
                if (timeoutTimerAge > TimeSpan.FromSeconds(initialTimeoutSeconds))
                {
                    timeoutTimerAge = TimeSpan.FromSeconds(initialTimeoutSeconds);
                }

                if (state == SyncState.Unsynced)
                {
                    state = SyncState.Synchronising;
                }
            }

            CalculateSplinedPositionsAndPvtValues();

            if (approxVelocity)
            {
                TakeSplinedVelocitiesFromBacklog();
            }

            GnssTime difference = velocityBacklog.Peek().Time;
            if (lastSamplePublishTime.IsEmpty)
            {
                GnssTime earliest = velocityBacklog.ReverseElementAt(0).Time;
                Interval = new Range<GnssTime, GnssTimeSpan>(earliest, difference);
                lastSamplePublishTime = difference - SampleSpan;
            }

            latestPseudorangeDifferenceTime = difference;
            lastSamplePublishTime += SampleSpan;
            Interval = new Range<GnssTime, GnssTimeSpan>(Interval.Start, difference);
            return true;
        }

        /// <summary>
        /// Calculates a spline of the current backlog's Ecef positions, and then using those positions in the spline
        /// differentaites with respect to time, and replaces the latest Pvts in <see cref="nmeaBacklog"/>.
        /// </summary>
        private void CalculateSplinedPositionsAndPvtValues()
        {
            GnssTime difference = nmeaBacklog[adjDiffSplineNeeded - 1].Time;
            for (int i = 0; i < adjDiffSplineNeeded; ++i)
            {
                Pvt pvt = nmeaBacklog[adjDiffSplineNeeded - 1 - i];
                gnssTimes[i] = (double)(pvt.Time - difference).Seconds;
                Vector3D position = pvt.Ecef.Position;
                positionX[i] = position.X;
                positionY[i] = position.Y;
                positionZ[i] = position.Z;
            }

            AkimaSpline positionXSpline = new AkimaSpline(gnssTimes, positionX, true);
            AkimaSpline positionYSpline = new AkimaSpline(gnssTimes, positionY, true);
            AkimaSpline positionZSpline = new AkimaSpline(gnssTimes, positionZ, true);
            for (int i = 2; i >= 0; --i)
            {
                Pvt originalPvt = nmeaBacklog[i];
                Ecef originalEcef = originalPvt.Ecef;
                GnssTime time = originalPvt.Time;

                double gnssTime = (double)(time - difference).Seconds;
                double velocityX = positionXSpline.Differentiate(gnssTime);
                double velocityY = positionYSpline.Differentiate(gnssTime);
                double velocityZ = positionZSpline.Differentiate(gnssTime);

                Vector3D differenceSpline = new Vector3D(velocityX, velocityY, velocityZ);
                if (pseudorangeDifferencesAtTime.TryGetValue(time, out double diff))
                {
                    differenceSpline = ClampVelocity(differenceSpline, in noRateVelocityDifferences[i], in originalEcef, diff, true);
                    noRateVelocityDifferences[i] = differenceSpline;
                }

                // Lets keep it simple and inclue velocity, since we have it
                Ecef combinedEcef = new Ecef(originalEcef.Position, differenceSpline);
                Pvt calculatedPvt = new Pvt(time, combinedEcef);

                nmeaBacklog.ReplaceAt(i, calculatedPvt);
            }
        }

        /// <summary>
        /// Takes a list of velocities from the <see cref="nmeaBacklog"/> and puts them in <see cref="velocityBacklog"/>, used
        /// to differentiate position in time.
        /// </summary>
        private void TakeSplinedVelocitiesFromBacklog()
        {
            GnssTime before = velocityBacklog.Count != 0 ? velocityBacklog.Peek().Time : Interval.Start;
            foreach (Pvt pvt in nmeaBacklog.Skip(2).TakeWhile(x => x.Time > before).Reverse()) // Backlog gets pushed onto -> need to reverse:
            {
                velocityBacklog.Push(pvt);
            }
        }

        /// <summary>
        /// Try to take geodetic position from <paramref name="data"/>, and return it as  a <see cref="Pvt"/>.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A <see cref="Pvt"/> containing valid position, but no velocity, if the <paramref name="data"/> contains valid position. <c>null</c> otherwise.</returns>
        private Pvt? TryGetPvtNmeaData(NmeaData data)
        {
            GgaData gga = data.GPS.GGA;
            if (gga.FixQuality == NmeaFixQuality.Invalid
                || gga.FixQuality == NmeaFixQuality.Manual)
            {
                return default;
            }

            double milliseconds = (double)gga.UtcFixTime;
            if (milliseconds == lastMillisecondsSinceMidnight)
            {
                return default;
            }
            else if (milliseconds <= 1 && lastMillisecondsSinceMidnight >= 23)
            {
                millisecondsSinceMidnightReference += GnssTimeSpan.OneDay;
            }

            lastMillisecondsSinceMidnight = milliseconds;
            GnssTime fixTime = millisecondsSinceMidnightReference + GnssTimeSpan.FromMilliSeconds((int)Math.Round(milliseconds * 1000));

            double latitude = (double)gga.LatitudeMinutes * (1 / 60.0);
            double longitude = (double)gga.LongitudeMinutes * (1 / 60.0);
            double altitudeMsl = (double)gga.AltitudeAboveMeanSeaLevel;
            double geoidSeparation = (double)gga.HeightOfGeoidAboveWGS84Eellipsoid;
            Ecef ecef = Ecef.FromCoordinates(latitude, longitude, altitudeMsl, geoidSeparation, gravitationalModel);

            return new Pvt(fixTime, ecef);
        }

        /// <summary>
        /// Tries to take velocity data from the given <paramref name="data"/>, as found in a RMC messages.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A <see cref="GnssTime"/> with the speed in meters per second if the given <paramref name="data"/> contains valid RMC messages. <c>null</c> otherwise.</returns>
        private (GnssTime, double)? TryGetRmcNmeaData(NmeaData data)
        {
            RmcData rmc = data.GPS.RMC;
            if (rmc.Status != 'A')
            {
                return default;
            }

            double milliseconds = (double)rmc.UtcFixTime;
            if (milliseconds == lastSpeedMillisecondsSinceMidnight)
            {
                return default;
            }
            else if (milliseconds <= 1 && lastSpeedMillisecondsSinceMidnight >= 23)
            {
                speedTimeReference += GnssTimeSpan.OneDay;
            }

            lastSpeedMillisecondsSinceMidnight = milliseconds;
            GnssTime timeTaken = speedTimeReference + GnssTimeSpan.FromMilliSeconds((int)Math.Round(milliseconds * 1000));
            double velocity = rmc.SpeedOverGroundKnots * 0.514444444; // Knots to m/s

            return (timeTaken, velocity);
        }

        /// <summary>
        /// Tries to take velocity data from the given <paramref name="data"/>, as found in a VTG messages.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A <see cref="GnssTime"/> with the speed in meters per second if the given <paramref name="data"/> contains valid VTG messages. <c>null</c> otherwise.</returns>
        private (GnssTime, double)? TryGetVtgNmeaData(NmeaData data)
        {
            VtgData vtg = data.GPS.VTG;
            if (vtg.ModeIndicator == NmeaModeIndicator.Invalid
                || vtg.ModeIndicator == NmeaModeIndicator.Manual)
            {
                return default;
            }

            double milliseconds = lastMillisecondsSinceMidnight;
            if (milliseconds == lastSpeedVtgMillisecondsSinceMidnight)
            {
                return default;
            }
            else if (milliseconds <= 1 && lastSpeedVtgMillisecondsSinceMidnight >= 23)
            {
                speedSpeedVtgTimeReference += GnssTimeSpan.OneDay;
            }

            lastSpeedVtgMillisecondsSinceMidnight = milliseconds;
            GnssTime timeTaken = speedSpeedVtgTimeReference + GnssTimeSpan.FromMilliSeconds((int)Math.Round(milliseconds * 1000));
            double groundSpeedKmh = (double)vtg.GroundSpeedKilometresPerHour;
            double velocity = groundSpeedKmh != 0 ? groundSpeedKmh * (1 / 3.6) : vtg.GroundSpeedKnots * 0.514444444; // Kmh to m/s and knots to m/s

            return (timeTaken, velocity);
        }

        /// <summary>
        /// Detect the sample rate of this NMEA stream by examing the times of the backlog, if the messages
        /// are of valid rate.
        /// </summary>
        /// <returns>0 if the data does not yet give information. Otherwise, the sample rate.</returns>
        private int GetSampleRateWithAccuracy()
        {

            GnssTimeSpan sampleSpan = CalculateSampleSpan(nmeaBacklog.Select(x => x.Time).ToArray(nmeaBacklog.Count));
            double seconds = sampleSpan.Seconds;

            // Precision only allows a few sample rates:
            int sampleRate = (int)Math.Round(easySampleRateDetectionNumber / seconds);
            double inverse = easySampleRateDetectionNumber / sampleRate;

            if (FastMath.AlmostEquals(seconds, inverse) && StandardSampleRates.Contains(sampleRate))
            {
                return sampleRate;
            }

            return 0;
        }

        /// <summary>
        /// Calculates sample span from input times array. The change in time between each adjacent
        /// pair of times must be the same.
        /// </summary>
        /// <param name="gnssTimes"></param>
        /// <returns>The sample span of the times, if all of them are evenly spaced.
        /// Otherwise, <see cref="GnssTimeSpan.Zero"/> is returned.
        /// </returns>
        private static GnssTimeSpan CalculateSampleSpan(GnssTime[] gnssTimes)
        {
            if (gnssTimes.Length < 2)
            {
                return GnssTimeSpan.Zero;
            }

            GnssTime earlier = gnssTimes[gnssTimes.Length - 2];
            GnssTimeSpan spanBetweenEarlierLater = earlier - gnssTimes[gnssTimes.Length - 1];
            if (spanBetweenEarlierLater <= GnssTimeSpan.Zero)
            {
                return GnssTimeSpan.Zero;
            }

            for (int i = gnssTimes.Length - 3; i >= 0; --i)
            {
                GnssTime later = gnssTimes[i];
                if (later - earlier != spanBetweenEarlierLater)
                {
                    return GnssTimeSpan.Zero;
                }

                earlier = later;
            }

            return spanBetweenEarlierLater;
        }

        /// <summary>
        /// Ends the trajectory once the <see cref="timeoutTimer"/> elapses.
        /// </summary>
        /// <param name="o"></param>
        private void TimeoutTimerCallback(object? o)
        {
            FireTrajectoryEnded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires the <see cref="newSample"/> handlers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FireNewSample(object? sender, EventArgs<GnssTime> e)
        {
            using (LockToken simpleLock = syncLock.Lock())
            {
                timeoutTimer.Change(timeoutTimerAge, Timeout.InfiniteTimeSpan);
            }

            newSample?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires the <see cref="trajectoryEnded"/> handlers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FireTrajectoryEnded(object? sender, EventArgs e)
        {
            using (LockToken simpleLock = syncLock.Lock())
            {
                disconnected = true;
                timeoutTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }

            trajectoryEnded?.Invoke(sender, e);
        }

        /// <summary>
        /// Reset all member values of this <see cref="LiveSyncedNmeaTrajectory"/> to their initial values.
        /// </summary>
        /// <param name="startDate"></param>
        public void Reset(GnssTime startDate)
        {
            using (LockToken simpleLock = syncLock.Lock())
            {
                timeoutTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

                timeoutTimerAge = TimeSpan.FromSeconds(30);
                SampleRate = 0;

                nmeaBacklog.Clear();
                velocityBacklog.Clear();
                pseudorangeDifferencesAtTime.Clear();

                state = SyncState.Unsynced;
                lastMillisecondsSinceMidnight = 0;
                lastSpeedMillisecondsSinceMidnight = 0;
                lastSpeedVtgMillisecondsSinceMidnight = 0;

                DateTime startDay = startDate.UtcTime().Date;
                millisecondsSinceMidnightReference = GnssTime.FromUtc(startDay);
                speedTimeReference = millisecondsSinceMidnightReference;
                speedSpeedVtgTimeReference = millisecondsSinceMidnightReference;
                Interval = new Range<GnssTime, GnssTimeSpan>(millisecondsSinceMidnightReference, GnssTime.MaxValue);

                latestPseudorangeDifferenceTime = default;
                lastSamplePublishTime = default;
                disconnected = false;
                ErrorMessage = null;
            }
        }

        /// <summary>
        /// This method calculates the number of samples behind the time given by <paramref name="interval"/>.
        /// If the backlog falls short of <paramref name="interval"/>, then the backlog
        /// position is propagated on an interpolated assumption until it intersects <paramref name="interval"/>.
        /// </summary>
        /// <param name="interval"></param>
        /// <returns>The samples given by interval, taking from a mix of interpolated <see cref="Pvt"/>s, and from actual <see cref="Pvt"/>s computed from the nmea backlog.</returns>
        public override IReadOnlyList<Pvt> GetSamples(in Range<GnssTime, GnssTimeSpan> interval)
        {
            using (LockToken simpleLock = syncLock.Lock())
            {
                if (velocityBacklog.Count == 0)
                {
                    return null;
                }

                GnssTime lastTime = velocityBacklog.ReverseElementAt(0).Time;
                int samplesBehind = FastMath.SafeFloorToInt((interval.End - lastTime).Seconds * SampleRate);

                int samplesBehindAges = samplesBehind - velocityBacklog.Count + 1;
                if (samplesBehindAges > 0)
                {
                    if (samplesBehindAges > 86)
                    {
                        return null;
                    }

                    int numberOfSamplesAged = 0;
                    for (int i = 0; i < samplesBehindAges; ++i)
                    {
                        Pvt first = nmeaBacklog.ElementAt(0);
                        if (first.Time <= latestPseudorangeDifferenceTime)
                        {
                            Pvt second = nmeaBacklog.ElementAt(1);
                            int unity = 1;
                            Pvt interpolated = InterpolateSample(second, first, unity);
                            nmeaBacklog.Push(interpolated);

                            ++numberOfSamplesAged;
                        }

                        TryTakePseudorangeDifferenceFromBacklog();
                    }

                    if (numberOfSamplesAged > 0)
                    {
                        RLLogger.GetLogger().LogMessage($"Warning: {numberOfSamplesAged} samples were projected onto the end of the trajectory generation, it is no longer real.");
                    }

                    samplesBehind = FastMath.SafeFloorToInt((interval.End - lastTime).Seconds * SampleRate);
                }

                int firstSampleToPass = FastMath.SafeCeilingToInt((interval.Start - lastTime).Seconds * SampleRate);
                Pvt[] samples = new Pvt[samplesBehind - firstSampleToPass + 1];
                int n;
                int i0;
                if (firstSampleToPass >= 0)
                {
                    i0 = firstSampleToPass;
                    n = 0;
                }
                else
                {
                    i0 = 0;
                    n = -firstSampleToPass;
                }

                for (int i = i0; i <= samplesBehind; ++i)
                {
                    samples[n++] = velocityBacklog.ReverseElementAt(i);
                }

                if (firstSampleToPass < 0)
                {
                    Pvt e0 = velocityBacklog.ReverseElementAt(0);
                    Pvt e1 = velocityBacklog.ReverseElementAt(1);

                    int iStart;
                    int iLimit;
                    if (samplesBehind >= 0)
                    {
                        iStart = -firstSampleToPass - 1;
                        iLimit = -1;
                    }
                    else
                    {
                        iStart = -firstSampleToPass + samplesBehind;
                        iLimit = samplesBehind;
                    }

                    for (int i = iStart; i >= 0; --i)
                    {
                        samples[i] = InterpolateSample(e0, e1, iLimit--);
                    }
                }

                return samples;
            }
        }

        /// <summary>
        /// Whether or not this <see cref="LiveSyncedNmeaTrajectory"/> has been disposed.
        /// </summary>
        public bool IsDisposed { get => disposingGuard.AlreadyCalled; }

        /// <summary>
        /// Disposes of this <see cref="LiveSyncedNmeaTrajectory"/> by closing the <see cref="ComPort"/>.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposingGuard.CheckAlreadyCalled())
            {
                return;
            }

            if (disposing)
            {
                comPort.PropertyChanged -= ComPortPropertyChanged;
                comPort.ClosePortAndCleanup();
                timeoutTimer.Dispose();
            }
        }

        /// <summary>
        /// The synchronisation state of this trajectory with the NMEA stream.
        /// </summary>
        private enum SyncState
        {
            /// <summary>
            /// Neither the source of speed nor the sample rate of the NMEA stream has been detected yet.
            /// </summary>
            Unsynced,

            /// <summary>
            /// The sample rate has been detected from position samples only.
            /// </summary>
            Synchronising,

            /// <summary>
            /// Speed is taken from RMC messages.
            /// </summary>
            RmcSynchronised,

            /// <summary>
            /// Speed is taken from VTG messages.
            /// </summary>
            Synchronised,
        }
    }
}
